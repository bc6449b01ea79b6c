/*
 * Holds one log event with the JSON property names that Newtonsoft.Json uses: process name,
 * location, message, severity, exception details and event time. EventTime defaults to the local
 * time when the object is created.
 */
using Newtonsoft.Json;
using System;

namespace Integrate.SharedFunctions
{
    class LogItem
    {
        public LogItem()
        {
        }

        [JsonProperty("processName")]
        public String ProcessName { get; set; }

        [JsonProperty("location")]
        public String Location { get; set; }

        [JsonProperty("message")]
        public String Message { get; set; }

        [JsonProperty("severity")]
        public LogItemSeverity Severity { get; set; }

        [JsonProperty("exceptionDetails")]
        public Exception ExceptionDetails { get; set; }

        [JsonProperty("eventTime")]
        public DateTime EventTime { get; set; } = DateTime.Now;
    }
}
