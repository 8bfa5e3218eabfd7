/*
 * An alarm on a server event: its action and how long before the event it fires.
 */
namespace Utility
{
    public enum AlarmAction
    {
        DISPLAY,
    }

    public class M2KAlarm
    {
        public AlarmAction nAction;
        public int nBeforeMinute;
        // Unix seconds.
        public int nBeginTime;
    }
}
