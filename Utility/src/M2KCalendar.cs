/*
 * Describes a server calendar as received, builds the name its Outlook folder gets, and maps an
 * event's feed text to a calendar type.
 */
using System.Windows;

namespace Utility
{
    public enum M2KCalendarType
    {
        PERSONAL,
        PUBLIC,
        SHARED,
    }

    public enum M2KCalendarRight
    {
        READ,
        WRITE_SELF,
        WRITE,
    }

    public class M2KCalendar
    {
        public string sID;
        public string sDisplayName;
        public M2KCalendarType Type;
        public M2KCalendarRight Right;
        public int nMetadata;
        public int nModifyTime;

        // e.g. "Work (2) - <personalCalendar>"; RDOUtil.getOriginName reads it back.
        public string getNameInOutlook(int n)
        {
            string name = sDisplayName;
            // n is a counter that sets apart folders with the same name; with n 0 no counter is
            // added. For example, "Work" with n 2 gives "Work (2)".
            if (n > 0)
            {
                name += " (" + n + ")";
            }

            switch (Type)
            {
                case M2KCalendarType.PUBLIC:
                    // TryFindResource gives null for a missing resource, and appending null adds
                    // nothing, so the name then ends in " - ".
                    return name + " - " + Application.Current.TryFindResource("publicCalendar");
                case M2KCalendarType.SHARED:
                    return name + " - " + Application.Current.TryFindResource("sharedCalendar");
                default:
                    return name + " - " + Application.Current.TryFindResource("personalCalendar");
            }
        }

        public static M2KCalendarType getCalendarTypeFromFeed(string sFeeds)
        {
            // Matching is exact and case-sensitive. Any other text, null included, gives PERSONAL.
            switch (sFeeds)
            {
                case "public":
                    return M2KCalendarType.PUBLIC;
                case "shared":
                    return M2KCalendarType.SHARED;
                default:
                    return M2KCalendarType.PERSONAL;
            }
        }
    }
}
