using System;
using System.Collections.Generic;
using System.Globalization;

namespace Utility
{
    public enum RoutineType
    {
        DAILY,
        WEEKLY,
        MONTHLY,
        YEARLY,
    }

    public class M2KEvent
    {
        public int nID;
        public string sCalendarID;
        // "personal", "public" or "shared": the type of the calendar it belongs to.
        public string sFeeds;
        public string sSummary;
        public string sLocation;
        public string sDescription;
        // The organizer's address, "mailto:" allowed.
        public string sOrganizer = "";
        public bool bIsAllday;
        // All-day events: the first day and the day after the last, as yyyy-MM-dd.
        public string sDstart;
        public string sDend;
        // Unix seconds.
        public int nDtstart;
        public int nDtend;
        public int nLastModifyTime;
        // Minutes from UTC, as text; e.g. "480" is UTC+8.
        public string sOffset;
        public bool bIsRoutine;
        public M2KRoutineRule RoutineRules;
        public List<M2KAttendee> Attendees;
        public List<M2KAlarm> Alarms;
        public List<M2KExdate> Exdates;

        public DateTime getStartDay()
        {
            return DateTime.ParseExact(sDstart, "yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        public DateTime getEndDay()
        {
            return DateTime.ParseExact(sDend, "yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        // The wall-clock start at the event's own offset.
        public DateTime getStartTime()
        {
            return Util.timestamp2Datetime(nDtstart, Convert.ToInt32(sOffset));
        }

        public RoutineType getTypeofRoutine()
        {
            return (RoutineType)Enum.Parse(typeof(RoutineType), RoutineRules.sFreq, true);
        }
    }
}
