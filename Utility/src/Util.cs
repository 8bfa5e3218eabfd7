using System;

namespace Utility
{
    public class Util
    {
        private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        // A local time to Unix seconds.
        public static int datetime2Timestamp(DateTime time)
        {
            return Convert.ToInt32((time.ToUniversalTime() - epoch).TotalSeconds);
        }

        // Unix seconds to the wall-clock time at nOffset minutes from UTC.
        public static DateTime timestamp2Datetime(int nTimestamp, int nOffset)
        {
            return new DateTime(1970, 1, 1).AddSeconds(nTimestamp).AddMinutes(nOffset);
        }
    }
}
