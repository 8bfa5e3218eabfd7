// Stand-in for Redemption's appointment items and recipients in the in-memory Outlook store.
using System;
using System.Collections.Generic;

namespace Redemption
{
    public enum rdoMailRecipientType { olTo = 1, olCC = 2 }

    public class RDOAppointmentItem
    {
        readonly RDOItems items;
        // Set on an occurrence of a series, which is not in any folder.
        readonly RDORecurrencePattern series;
        readonly DateTime occurrenceDay;
        RDORecurrencePattern pattern;

        internal RDOAppointmentItem(RDOItems items)
        {
            this.items = items;
        }

        internal RDOAppointmentItem(RDORecurrencePattern series, DateTime occurrenceDay)
        {
            this.series = series;
            this.occurrenceDay = occurrenceDay;
        }

        public string EntryID { get; private set; }
        public string Subject { get; set; }
        public string Location { get; set; }
        public string Body { get; set; }
        public int BodyFormat { get; set; }
        // MAPI properties by their tag.
        public Dictionary<string, object> Fields { get; } = new Dictionary<string, object>();
        public RDORecipients Recipients { get; } = new RDORecipients();
        public bool AllDayEvent { get; set; }
        public RDOTimeZone StartTimeZone { get; set; }
        public RDOTimeZone EndTimeZone { get; set; }
        public bool ReminderOverrideDefault { get; set; }
        public bool ReminderSet { get; set; }
        public int ReminderMinutesBeforeStart { get; set; }
        public DateTime ReminderTime { get; set; }
        public DateTime LastModificationTime { get; private set; }

        public string Organizer
        {
            get
            {
                object organizer;
                Fields.TryGetValue("http://schemas.microsoft.com/mapi/proptag/0x0042001F", out organizer);
                return organizer as string;
            }
        }

        // Setting Start keeps the duration; setting End or Duration changes the other.
        public DateTime Start { get; set; } = DateTime.Today;
        public int Duration { get; set; } = 30;

        public DateTime End
        {
            get { return Start.AddMinutes(Duration); }
            set { Duration = Convert.ToInt32((value - Start).TotalMinutes); }
        }

        // The start as seen in StartTimeZone; Start is local time.
        public DateTime StartInStartTimeZone
        {
            get { return TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(Start, DateTimeKind.Unspecified), TimeZoneInfo.Local, startZone); }
            set { Start = TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(value, DateTimeKind.Unspecified), startZone, TimeZoneInfo.Local); }
        }

        TimeZoneInfo startZone { get { return StartTimeZone == null ? TimeZoneInfo.Local : StartTimeZone.info; } }

        public RDORecurrencePattern GetRecurrencePattern()
        {
            return pattern ?? (pattern = new RDORecurrencePattern(Start));
        }

        // Shares the recipients, fields and recurrence with the stored item.
        internal RDOAppointmentItem copy()
        {
            return (RDOAppointmentItem)MemberwiseClone();
        }

        // A new item enters its folder and gets its EntryID when it is first saved; a saved copy
        // takes the stored item's place.
        public void Save()
        {
            if (EntryID == null)
            {
                EntryID = RDOFolder.NewEntryID();
                items.list.Add(this);
            }
            else
            {
                items.list[items.list.FindIndex(x => x.EntryID == EntryID)] = this;
            }
            LastModificationTime = DateTime.Now;
        }

        // Deleting an occurrence takes its date out of the series.
        public void Delete()
        {
            if (series != null)
            {
                series.deleted.Add(occurrenceDay);
            }
            else
            {
                items.list.RemoveAll(x => x.EntryID == EntryID);
            }
        }
    }

    public class RDORecipients : List<RDORecipient>
    {
        public RDORecipient AddEx(string name, string address, string addressType, rdoMailRecipientType type)
        {
            RDORecipient recipient = new RDORecipient { Name = name, Address = address, Type = (int)type };
            Add(recipient);
            return recipient;
        }
    }

    public class RDORecipient
    {
        public string Name { get; set; }
        public string Address { get; set; }
        public int Type { get; set; }
    }
}
