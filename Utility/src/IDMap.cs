/*
 * Holds two static lists that map server calendars and events to Outlook EntryIDs. The static
 * constructor fills them once from IDMap.txt, and only saveIDMapToFile writes them back, so adds
 * and removes are lost unless a save follows. Each event points at its calendar's CalendarID
 * object, and the event lookups other than getEventID compare that reference rather than IDs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Utility
{
    // The map between the server's calendars and events and Outlook's EntryIDs. It is read back
    // from the settings folder the first time it is used, so a restarted sync keeps it.
    public class IDMap
    {
        /// <summary>
        /// Read from and written to the first line of the file; nothing in this class changes it.
        /// </summary>
        public static int nMaxEventModifyTime = 0;
        private static List<CalendarID> calendars = new List<CalendarID>();
        private static List<EventID> events = new List<EventID>();

        /// <summary>
        /// Without the file the lists stay empty and nMaxEventModifyTime stays 0.
        /// </summary>
        static IDMap()
        {
            string path = getIDMapPath();
            if (!File.Exists(path))
            {
                return;
            }

            // A bad line, or an empty file, throws and ends the read there: entries read before it
            // stay in the lists, and the error is only logged.
            try
            {
                // The first line holds nMaxEventModifyTime; each calendar line ("C") is followed by
                // the lines of its events ("E"), their fields separated by tabs.
                string[] lines = File.ReadAllLines(path);
                nMaxEventModifyTime = Convert.ToInt32(lines[0]);
                // Stays null until the first calendar line, so event lines ahead of it get no
                // parent.
                CalendarID parent = null;
                // Skip(1) passes over the nMaxEventModifyTime line; any line whose first field is
                // not "C" is read as an event.
                foreach (string[] f in lines.Skip(1).Select(x => x.Split('\t')))
                {
                    if (f[0] == "C")
                    {
                        // The enums and the bool are parsed from the names saveIDMapToFile writes,
                        // e.g. "SHARED" and "False".
                        parent = new CalendarID
                        {
                            sRDOEntryID = f[1],
                            sM2KCalendarID = f[2],
                            nType = (M2KCalendarType)Enum.Parse(typeof(M2KCalendarType), f[3]),
                            nRight = (M2KCalendarRight)Enum.Parse(typeof(M2KCalendarRight), f[4]),
                            nMetadata = Convert.ToInt32(f[5]),
                            nLastModifyTime = Convert.ToInt32(f[6]),
                            bFullSynced = Convert.ToBoolean(f[7]),
                            sDisplayNameAtOutlook = f[8],
                        };
                        calendars.Add(parent);
                    }
                    else
                    {
                        events.Add(new EventID
                        {
                            sRDOEntryID = f[1],
                            nID = Convert.ToInt32(f[2]),
                            nLastModifyTime = Convert.ToInt32(f[3]),
                            nLastSyncTime = Convert.ToInt32(f[4]),
                            stParent = parent,
                        });
                    }
                }
            }
            catch (Exception e)
            {
                Log.Write(LogLevel.ERROR, "Read ID map fail: " + e.Message);
            }
        }

        private static string getIDMapPath()
        {
            return M2KUtil.getSettingPath() + @"\IDMap.txt";
        }

        /// <summary>
        /// Rewrites the whole file from the lists. Events whose parent is not in calendars, such as
        /// those left by removeCalendar without bWithEvents, are not written and are gone after the
        /// next load.
        /// </summary>
        public static void saveIDMapToFile()
        {
            List<string> lines = new List<string> { nMaxEventModifyTime.ToString() };
            foreach (CalendarID c in calendars)
            {
                lines.Add(String.Join("\t", "C", c.sRDOEntryID, c.sM2KCalendarID, c.nType, c.nRight, c.nMetadata, c.nLastModifyTime, c.bFullSynced, c.sDisplayNameAtOutlook));
                foreach (EventID e in events.Where(x => x.stParent == c))
                {
                    lines.Add(String.Join("\t", "E", e.sRDOEntryID, e.nID, e.nLastModifyTime, e.nLastSyncTime));
                }
            }

            try
            {
                // Creating the folder does nothing when it exists. A failure here is only logged,
                // so the caller cannot tell that nothing was saved.
                Directory.CreateDirectory(M2KUtil.getSettingPath());
                File.WriteAllLines(getIDMapPath(), lines);
            }
            catch (Exception e)
            {
                Log.Write(LogLevel.ERROR, "Save ID map fail: " + e.Message);
            }
        }

        // Returns null when that EntryID is mapped already.
        public static CalendarID addCalendar(string sEntryID, string sNameAtOutlook, M2KCalendar calendar)
        {
            // Only the EntryID is checked, so the same server calendar can be added again under
            // another EntryID.
            if (calendars.Exists(x => x.sRDOEntryID == sEntryID))
            {
                return null;
            }

            // Copies the calendar's values as they are now; bFullSynced starts false.
            CalendarID c = new CalendarID
            {
                sRDOEntryID = sEntryID,
                sM2KCalendarID = calendar.sID,
                nType = calendar.Type,
                nRight = calendar.Right,
                nMetadata = calendar.nMetadata,
                nLastModifyTime = calendar.nModifyTime,
                sDisplayNameAtOutlook = sNameAtOutlook,
            };
            calendars.Add(c);
            return c;
        }

        public static CalendarID getCalendarID(string sM2KCalendarID, M2KCalendarType type)
        {
            // Gives the first match in list order; the same server ID with another type is a
            // separate entry.
            return calendars.Find(x => x.sM2KCalendarID == sM2KCalendarID && x.nType == type);
        }

        public static string M2KCalendarIDToEntryID(string sM2KCalendarID, M2KCalendarType type)
        {
            CalendarID c = getCalendarID(sM2KCalendarID, type);
            return c == null ? null : c.sRDOEntryID;
        }

        public static void removeCalendar(string sEntryID, bool bWithEvents)
        {
            CalendarID c = calendars.Find(x => x.sRDOEntryID == sEntryID);
            calendars.Remove(c);
            // Without bWithEvents the events keep pointing at the removed calendar, and
            // M2KEventIDToEntryID still finds them by that reference.
            if (bWithEvents)
            {
                events.RemoveAll(x => x.stParent == c);
            }
        }

        // Replaces an earlier entry of the same event in the same calendar.
        public static EventID addEvent(string sEntryID, int nID, string sM2KCalendarID, M2KCalendarType type, int nLastModifyTime, int nLastSyncTime, CalendarID parent)
        {
            if (parent == null)
            {
                // If the calendar is not mapped either, the event is stored with a null parent.
                parent = getCalendarID(sM2KCalendarID, type);
            }

            // An event is identified by nID together with its parent, so the same nID in another
            // calendar is kept.
            events.RemoveAll(x => x.nID == nID && x.stParent == parent);
            EventID e = new EventID
            {
                sRDOEntryID = sEntryID,
                nID = nID,
                nLastModifyTime = nLastModifyTime,
                nLastSyncTime = nLastSyncTime,
                stParent = parent,
            };
            events.Add(e);
            return e;
        }

        public static EventID getEventID(int nID, string sM2KCalendarID, M2KCalendarType type)
        {
            // Unlike M2KEventIDToEntryID, this matches the parent by server ID and type, not by
            // reference.
            return events.Find(x => x.nID == nID && x.stParent.sM2KCalendarID == sM2KCalendarID && x.stParent.nType == type);
        }

        public static string M2KEventIDToEntryID(int nID, CalendarID parent)
        {
            EventID e = events.Find(x => x.nID == nID && x.stParent == parent);
            return e == null ? null : e.sRDOEntryID;
        }

        public static void removeEvent(EventID eventID)
        {
            events.Remove(eventID);
        }
    }
}
