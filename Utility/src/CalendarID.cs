namespace Utility
{
    // A server calendar mapped to an Outlook folder.
    public class CalendarID
    {
        public string sRDOEntryID;
        public string sM2KCalendarID;
        public M2KCalendarType nType;
        public M2KCalendarRight nRight;
        public int nMetadata;
        public int nLastModifyTime;
        public string sDisplayNameAtOutlook;
        public bool bFullSynced;
    }
}
