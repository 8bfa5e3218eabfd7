namespace Utility
{
    // A server event mapped to an Outlook appointment.
    public class EventID
    {
        public string sRDOEntryID;
        public int nID;
        public int nLastModifyTime;
        public int nLastSyncTime;
        public CalendarID stParent;
    }
}
