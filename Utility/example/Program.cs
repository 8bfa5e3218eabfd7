/*
 * Walks the Utility API end to end: it picks a profile, imports a calendar and then its events
 * into it, lists the calendar's appointments, and removes one event. IDMap turns the server IDs
 * "1" and 2 into the Outlook entry IDs that the listing and the removal take.
 */
using System;
using System.Collections.Generic;
using Utility;
using Outlook = Redemption;

namespace Example
{
    // Imports the personal calendar and two events into the Outlook profile named by the argument.
    class Program
    {
        static int Main(string[] args)
        {
            // With no argument, the profile named "Outlook" is used.
            RDOUtil.Profile = args.Length > 0 ? args[0] : "Outlook";
            if (RDOUtil.Profile == null)
            {
                Console.WriteLine("No such Outlook profile ({0})", RDOUtil.errorNum);
                return 1;
            }

            M2KCalendar calendar = new M2KCalendar { sID = "1", sDisplayName = "Personal", Type = M2KCalendarType.PERSONAL, Right = M2KCalendarRight.WRITE };
            RDOUtil.importM2KCalendar(calendar, true);

            int now = Util.datetime2Timestamp(DateTime.Now);
            // Team meeting starts one day after now (86400 s) and ends 3600 s later, so it lasts
            // one hour. Holiday's sDend is the day after its last day, so it covers only the day
            // after tomorrow.
            List<M2KEvent> events = new List<M2KEvent>
            {
                new M2KEvent { nID = 1, sCalendarID = "1", sFeeds = "personal", sSummary = "Team meeting", sOffset = "480", nDtstart = now + 86400, nDtend = now + 90000, nLastModifyTime = now },
                new M2KEvent { nID = 2, sCalendarID = "1", sFeeds = "personal", sSummary = "Holiday", bIsAllday = true, sDstart = DateTime.Today.AddDays(2).ToString("yyyy-MM-dd"), sDend = DateTime.Today.AddDays(3).ToString("yyyy-MM-dd"), nLastModifyTime = now },
            };
            RDOUtil.importM2KEvents(events, calendar);

            // Both the appointment listing and the removal below take this calendar entry ID.
            string entryID = IDMap.M2KCalendarIDToEntryID("1", M2KCalendarType.PERSONAL);
            foreach (Outlook.RDOAppointmentItem item in RDOUtil.getAppointmentsInCalendar(entryID))
            {
                Console.WriteLine("{0}: {1} - {2}", item.Subject, item.Start, item.End);
            }

            // Event 2 is Holiday. Its entry ID is looked up under the mapped ID of calendar "1".
            string removed = IDMap.M2KEventIDToEntryID(2, IDMap.getCalendarID("1", M2KCalendarType.PERSONAL));
            Console.WriteLine("Removed 'Holiday': {0}", RDOUtil.removeM2KEvent(entryID, removed));
            RDOUtil.Clear();
            return 0;
        }
    }
}
