using System;
using System.Collections.ObjectModel;

namespace Utility
{
    public class FormatConvert
    {
        private static readonly string[] days = { "SU", "MO", "TU", "WE", "TH", "FR", "SA" };

        // The 1-based index, among the session's time zones (the system's, in their order), of a
        // zone that is nOffset minutes from UTC all year; else of one that is so in part of it.
        public static int getTimezoneIdxFromOffset(int nOffset)
        {
            TimeSpan offset = TimeSpan.FromMinutes(nOffset);
            DateTime january = new DateTime(DateTime.Now.Year, 1, 15);
            DateTime july = new DateTime(DateTime.Now.Year, 7, 15);
            ReadOnlyCollection<TimeZoneInfo> zones = TimeZoneInfo.GetSystemTimeZones();
            int idx = 0;

            for (int i = 1; i <= zones.Count; i++)
            {
                bool bJanuary = zones[i - 1].GetUtcOffset(january) == offset;
                bool bJuly = zones[i - 1].GetUtcOffset(july) == offset;
                if (bJanuary && bJuly)
                {
                    return i;
                }
                if (idx == 0 && (bJanuary || bJuly))
                {
                    idx = i;
                }
            }

            return idx;
        }

        // "MO,WE" to the mask of DayOfWeekMask: Sunday 1, Monday 2 ... Saturday 64.
        public static int convertDayStringToWeekMask(string sDays)
        {
            int mask = 0;
            foreach (string day in (sDays ?? "").Split(','))
            {
                int i = Array.IndexOf(days, day.Trim().ToUpper());
                if (i >= 0)
                {
                    mask |= 1 << i;
                }
            }
            return mask;
        }
    }
}
