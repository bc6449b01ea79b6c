/*
 * Carries a UDP message's type, port and site ids under fixed lowercase JSON names.
 */
using Newtonsoft.Json;

namespace Integrate.SharedSchemas.Udp
{
    public class UdpMessage
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("port")]
        public int Port { get; set; }

        [JsonProperty("sites")]
        public string[] Sites { get; set; }
    }
}
