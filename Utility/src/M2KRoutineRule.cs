namespace Utility
{
    public class M2KRoutineRule
    {
        // DAILY, WEEKLY, MONTHLY or YEARLY.
        public string sFreq;
        public int nInterval;
        // 0: no count.
        public int nCount;
        // Unix seconds; -1: no end date.
        public int nUntil = -1;
        // e.g. "MO,WE,FR".
        public string sByDay;
        // e.g. "-1" (the last) or "2".
        public string sBySetpos;
        public string sByMonthday;
        public string sByMonth;
    }
}
