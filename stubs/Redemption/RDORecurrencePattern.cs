// Stand-in for Redemption's recurrence pattern: works out the occurrences of a series.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Redemption
{
    public enum rdoRecurrenceType { olRecursDaily, olRecursWeekly, olRecursMonthly, olRecursMonthNth, olRecursYearly = 5, olRecursYearNth }

    public enum rdoRecurrenceEndKind { rekEndByDate, rekEndAfterOccurrences }

    public class RDORecurrencePattern
    {
        internal readonly HashSet<DateTime> deleted = new HashSet<DateTime>();

        internal RDORecurrencePattern(DateTime start)
        {
            StartTime = start;
        }

        public rdoRecurrenceType RecurrenceType { get; set; }
        public int Interval { get; set; } = 1;
        // Sunday 1, Monday 2 ... Saturday 64.
        public int DayOfWeekMask { get; set; }
        public int DayOfMonth { get; set; }
        public int MonthOfYear { get; set; }
        // The n-th weekday of the month; 5 is the last.
        public int Instance { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public bool NoEndDate { get; set; } = true;
        public rdoRecurrenceEndKind PatternEndKind { get; set; }
        public int Occurrences { get; set; }
        public int Duration { get; set; }

        public RDOAppointmentItem GetOccurence(DateTime date)
        {
            DateTime day = date.Date;
            int n = 0;
            for (DateTime d = StartTime.Date; d <= day; d = d.AddDays(1))
            {
                if (!occurs(d))
                {
                    continue;
                }
                n++;
                if (!NoEndDate && (PatternEndKind == rdoRecurrenceEndKind.rekEndAfterOccurrences ? n > Occurrences : d > EndTime.Date))
                {
                    break;
                }
                if (d == day && !deleted.Contains(day))
                {
                    return new RDOAppointmentItem(this, day);
                }
            }
            throw new COMException("The series has no occurrence on " + day.ToShortDateString(), unchecked((int)0x80004005));
        }

        bool occurs(DateTime d)
        {
            DateTime first = StartTime.Date;
            int mask = DayOfWeekMask != 0 ? DayOfWeekMask : 1 << (int)first.DayOfWeek;
            bool onWeekday = (mask & (1 << (int)d.DayOfWeek)) != 0;
            int months = (d.Year - first.Year) * 12 + d.Month - first.Month;
            bool onDayOfMonth = d.Day == Math.Min(DayOfMonth, DateTime.DaysInMonth(d.Year, d.Month));
            bool onInstance = Instance == 5 ? d.AddDays(7).Month != d.Month : (d.Day - 1) / 7 + 1 == Instance;
            bool inYear = d.Month == MonthOfYear && (d.Year - first.Year) % Interval == 0;

            switch (RecurrenceType)
            {
                case rdoRecurrenceType.olRecursDaily:
                    return (d - first).Days % Interval == 0 && (DayOfWeekMask == 0 || onWeekday);
                case rdoRecurrenceType.olRecursWeekly:
                    return ((d - first).Days + (int)first.DayOfWeek) / 7 % Interval == 0 && onWeekday;
                case rdoRecurrenceType.olRecursMonthly:
                    return months % Interval == 0 && onDayOfMonth;
                case rdoRecurrenceType.olRecursMonthNth:
                    return months % Interval == 0 && onWeekday && onInstance;
                case rdoRecurrenceType.olRecursYearly:
                    return inYear && onDayOfMonth;
                default:
                    return inYear && onWeekday && onInstance;
            }
        }
    }
}
