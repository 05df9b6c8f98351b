/*
 * Converts epoch seconds to a local DateTime and reports the current time as epoch milliseconds.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace ObmeLia.Utilities.Services
{
    [ExcludeFromCodeCoverage]
    public class TimeService : ITimeService
    {
        public DateTime DateTimeFromEpoch(long seconds)
        {
            // ConvertTimeFromUtc treats this Unspecified-kind value as UTC before shifting it to
            // local time.
            var time = new DateTime(1970, 1, 1);
            return TimeZoneInfo.ConvertTimeFromUtc(time.AddSeconds(seconds), TimeZoneInfo.Local);
        }

        public long MillisSinceEpoch()
        {
            var time = DateTimeOffset.UtcNow;
            return time.ToUnixTimeMilliseconds();
        }
    }
}
