namespace Utility
{
    public class M2KAttendee
    {
        // The address, "mailto:" allowed.
        public string sAttendee;
        public string sAttendee_cn;
        // 1: To, 2: CC.
        public int nAttendee_role;
    }
}
