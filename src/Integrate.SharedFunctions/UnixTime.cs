/*
 * Converts between Unix timestamps and UTC DateTime values, counting from a 1970-01-01 UTC epoch.
 * For example, ConvertSeconds(86400) gives 1970-01-02 00:00 UTC.
 */
using System;

namespace Integrate.SharedFunctions
{
    public class UnixTime
    {
        private readonly DateTime _epochTime;

        public UnixTime()
        {
            _epochTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        }

        public DateTime ConvertMilliseconds(long unixTime)
        {
            return _epochTime.AddMilliseconds(unixTime);
        }

        public DateTime ConvertSeconds(long unixTime)
        {
            return _epochTime.AddSeconds(unixTime);
        }

        public long NowMilliseconds()
        {
            // The cast truncates toward zero, dropping any fraction of a millisecond; NowSeconds
            // drops fractions of a second the same way.
            return (long)(DateTime.UtcNow - _epochTime).TotalMilliseconds;
        }

        public long NowSeconds()
        {
            return (long)(DateTime.UtcNow - _epochTime).TotalSeconds;
        }
    }
}
