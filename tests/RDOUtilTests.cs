/*
 * Exercises RDOUtil, which imports M2K calendars and events into Outlook folders through a
 * Redemption session, together with IDMap, which ties M2K calendar and event ids to folder and
 * item entry IDs, and the conversions in Util and FormatConvert. RDOUtil and IDMap keep static
 * state, so every test here joins one xUnit collection, which keeps them from running in parallel,
 * and gives its calendars ids of their own. newCalendar makes and maps a subfolder, timedEvent
 * builds an event, and folderOf and itemOf find the results again through IDMap.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;
using Redemption;
using Utility;
using Xunit;

namespace Tests
{
    // RDOUtil and IDMap are static: their tests share one profile and one settings folder.
    public class UtilityFixture : IDisposable
    {
        public const string Profile = "OutlookSyncTest";
        /// <summary>
        /// The key under Outlook's profiles that the tests expect getProfiles to list.
        /// </summary>
        const string ProfileKey = @"Software\Microsoft\Office\16.0\Outlook\Profiles\" + Profile;

        public UtilityFixture()
        {
            // Set once before any test, so the settings folder, where the mail test writes
            // AccountSetting.xml, is a fresh temporary one.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
            // Close only frees the handle; the key stays for the whole run.
            Registry.CurrentUser.CreateSubKey(ProfileKey).Close();
        }

        public void Dispose()
        {
            // Clear drops the logged-on profile before its key is deleted.
            RDOUtil.Clear();
            Registry.CurrentUser.DeleteSubKey(ProfileKey);
        }
    }

    [CollectionDefinition("RDOUtil")]
    public class RDOUtilCollection : ICollectionFixture<UtilityFixture> { }

    [Collection("RDOUtil")]
    public class RDOUtilTests
    {
        // Monday 2026-12-14 06:00 UTC, 14:00 at UTC+8.
        const int Start = 1797228000;
        const int Day = 86400;

        public RDOUtilTests()
        {
            // Set again for each test because the log-on test clears it and then leaves it null by
            // naming an unknown profile.
            RDOUtil.Profile = UtilityFixture.Profile;
        }

        static RDOFolder defaultCalendar()
        {
            // Each call opens a fresh session; the look-up test still expects the very same folder
            // object from it and from RDOUtil.
            RDOSession session = new RDOSession();
            session.Logon(UtilityFixture.Profile);
            return session.GetDefaultFolder(rdoDefaultFolders.olFolderCalendar);
        }

        // A subfolder made through the stand-in and mapped, as addM2KCalendar does.
        static M2KCalendar newCalendar(string sID, M2KCalendarType type = M2KCalendarType.PERSONAL, M2KCalendarRight right = M2KCalendarRight.WRITE)
        {
            // The mail2000 description marks the folder as this product's: removeAllM2KCalendar
            // deletes such folders and keeps others.
            RDOFolder folder = defaultCalendar().Folders.Add(sID, null);
            folder.Description = "mail2000";
            M2KCalendar calendar = new M2KCalendar { sID = sID, sDisplayName = sID, Type = type, Right = right };
            IDMap.addCalendar(folder.EntryID, folder.Name, calendar);
            return calendar;
        }

        static M2KEvent timedEvent(int nID, M2KCalendar calendar)
        {
            // sOffset 480 is minutes east of UTC, so Start shows 14:00 in the event's zone; the
            // hour-long span gives a Duration of 60, and nLastModifyTime 100 is the mark later
            // tests raise to 200 or 300 to count as newer.
            return new M2KEvent
            {
                nID = nID, sCalendarID = calendar.sID, sFeeds = calendar.Type.ToString().ToLower(), sSummary = "Meeting " + nID,
                sOrganizer = "mailto:boss@example.com", sOffset = "480", nDtstart = Start, nDtend = Start + 3600, nLastModifyTime = 100,
            };
        }

        static RDOFolder folderOf(M2KCalendar calendar)
        {
            return RDOUtil.getM2KCalendarByEntryID(IDMap.M2KCalendarIDToEntryID(calendar.sID, calendar.Type));
        }

        static RDOAppointmentItem itemOf(M2KEvent e, M2KCalendar calendar)
        {
            // The calendar's ID is needed because the same nID, such as 1, is used in many
            // calendars.
            CalendarID c = IDMap.getCalendarID(calendar.sID, calendar.Type);
            return folderOf(calendar).Items.Find("SELECT * from Folder WHERE EntryID = '" + IDMap.M2KEventIDToEntryID(e.nID, c) + "'");
        }

        static DateTime local(int timestamp)
        {
            // Item times come back in local time, so expected values are built the same way from a
            // Unix timestamp.
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(timestamp).ToLocalTime();
        }

        [Fact]
        public void LogOnListsProfilesAndRefusesAnUnknownOne()
        {
            Assert.Equal(UtilityFixture.Profile, RDOUtil.Profile);
            Assert.Contains(UtilityFixture.Profile.ToLower(), RDOUtil.getProfiles().Select(x => x.ToLower()));

            RDOUtil.Clear();
            // With no profile the call fails softly, giving null and ERR_NEED_PROFILE.
            Assert.Null(RDOUtil.getAppointmentsInCalendar(defaultCalendar().EntryID));
            Assert.Equal(RDOUtilError.ERR_NEED_PROFILE, RDOUtil.errorNum);

            // An unknown name is refused: the setter leaves Profile null and sets
            // ERR_INVALID_PROFILE.
            RDOUtil.Profile = "NoSuchProfile";
            Assert.Null(RDOUtil.Profile);
            Assert.Equal(RDOUtilError.ERR_INVALID_PROFILE, RDOUtil.errorNum);
            // Listing profiles needs no logged-on profile.
            Assert.Contains(UtilityFixture.Profile.ToLower(), RDOUtil.getProfiles().Select(x => x.ToLower()));
        }

        [Fact]
        public void ThePersonalCalendarGoesOntoTheDefaultCalendarAndMetadataFlipsReminders()
        {
            // A personal calendar gets no subfolder: importing it maps its id onto the default
            // calendar and marks that with mail2000.
            M2KCalendar personal = new M2KCalendar { sID = "1", sDisplayName = "Me", Type = M2KCalendarType.PERSONAL, Right = M2KCalendarRight.WRITE, nModifyTime = 10 };
            Assert.True(RDOUtil.importM2KCalendar(personal, true));
            Assert.Equal(defaultCalendar().EntryID, IDMap.M2KCalendarIDToEntryID("1", M2KCalendarType.PERSONAL));
            Assert.Equal("mail2000", defaultCalendar().Description);

            M2KEvent e = timedEvent(1, personal);
            // nBeginTime is Start - 900, 15 minutes before the start, matching nBeforeMinute.
            e.Alarms = new List<M2KAlarm> { new M2KAlarm { nAction = AlarmAction.DISPLAY, nBeforeMinute = 15, nBeginTime = Start - 900 } };
            Assert.True(RDOUtil.importM2KEvent(e));
            Assert.True(itemOf(e, personal).ReminderSet);

            // nMetadata 1 together with a later nModifyTime makes the reimport turn reminders off
            // on the items already there.
            personal.nMetadata = 1;
            personal.nModifyTime = 20;
            Assert.True(RDOUtil.importM2KCalendar(personal, true));
            Assert.False(itemOf(e, personal).ReminderSet);

            // An unchanged personal calendar is skipped.
            personal.nMetadata = 0;
            // nModifyTime is still 20, so setting nMetadata back to 0 is not applied and reminders
            // stay off.
            Assert.True(RDOUtil.importM2KCalendar(personal, true));
            Assert.False(itemOf(e, personal).ReminderSet);
        }

        [Fact]
        public void ImportedEventsKeepTimesAttendeesAlarmsAndRecurrence()
        {
            M2KCalendar calendar = newCalendar("job3");
            M2KEvent timed = timedEvent(1, calendar);
            timed.Attendees = new List<M2KAttendee>
            {
                new M2KAttendee { sAttendee = "mailto:ann@example.com", sAttendee_cn = "Ann", nAttendee_role = 1 },
                new M2KAttendee { sAttendee = "mailto:bob@example.com", nAttendee_role = 2 },
            };
            timed.Alarms = new List<M2KAlarm> { new M2KAlarm { nAction = AlarmAction.DISPLAY, nBeforeMinute = 15, nBeginTime = Start - 900 } };
            // An all-day event is given by date strings instead of timestamps; one day gives a
            // Duration of 1440 minutes.
            M2KEvent allDay = new M2KEvent { nID = 2, sCalendarID = "job3", sFeeds = "personal", sSummary = "Holiday", bIsAllday = true, sDstart = "2026-12-24", sDend = "2026-12-25" };
            M2KEvent weekly = timedEvent(3, calendar);
            weekly.bIsRoutine = true;
            // Weekly on Monday and Wednesday for four occurrences: two in Start's week and two in
            // the next.
            weekly.RoutineRules = new M2KRoutineRule { sFreq = "WEEKLY", nInterval = 1, nCount = 4, sByDay = "MO,WE" };
            // Start + 2 * Day is the Wednesday of Start's week, so that occurrence is removed and
            // asking for it below throws.
            weekly.Exdates = new List<M2KExdate> { new M2KExdate { nExdate = Start + 2 * Day } };

            Assert.True(RDOUtil.importM2KEvent(timed));
            Assert.True(RDOUtil.importM2KEvent(allDay));
            Assert.True(RDOUtil.importM2KEvent(weekly));

            RDOAppointmentItem item = itemOf(timed, calendar);
            Assert.Equal("Meeting 1", item.Subject);
            Assert.Equal(local(Start), item.Start);
            // 06:00 UTC plus 480 minutes is 14:00 in the event's own zone.
            Assert.Equal(new DateTime(2026, 12, 14, 14, 0, 0), item.StartInStartTimeZone);
            // The zone is the very object getAllTimeZones holds at the index chosen for +480.
            Assert.Same(RDOUtil.getAllTimeZones()[FormatConvert.getTimezoneIdxFromOffset(480)], item.StartTimeZone);
            Assert.Equal(60, item.Duration);
            Assert.Equal("boss@example.com", item.Organizer);
            // mailto: is stripped, an attendee without sAttendee_cn is named by its address, and
            // Type takes nAttendee_role.
            Assert.Equal(new[] { "Ann ann@example.com 1", "bob@example.com bob@example.com 2" }, item.Recipients.Select(r => r.Name + " " + r.Address + " " + r.Type));
            Assert.True(item.ReminderSet);
            Assert.Equal(15, item.ReminderMinutesBeforeStart);

            item = itemOf(allDay, calendar);
            Assert.True(item.AllDayEvent);
            Assert.Equal(new DateTime(2026, 12, 24), item.Start);
            Assert.Equal(1440, item.Duration);

            RDORecurrencePattern pattern = itemOf(weekly, calendar).GetRecurrencePattern();
            Assert.Equal(rdoRecurrenceType.olRecursWeekly, pattern.RecurrenceType);
            // Mask bits run Sunday 1, Monday 2, Tuesday 4 and so on to Saturday 64, so Monday and
            // Wednesday give 2 + 8 = 10.
            Assert.Equal(10, pattern.DayOfWeekMask);
            Assert.Equal(rdoRecurrenceEndKind.rekEndAfterOccurrences, pattern.PatternEndKind);
            Assert.Equal(4, pattern.Occurrences);
            // Monday of the next week is still one of the four occurrences.
            Assert.NotNull(pattern.GetOccurence(new DateTime(2026, 12, 21)));
            Assert.ThrowsAny<Exception>(() => pattern.GetOccurence(new DateTime(2026, 12, 16)));
        }

        [Fact]
        public void RecurrenceRulesMapOntoThePattern()
        {
            M2KCalendar calendar = newCalendar("rules");
            // Each call imports a recurring copy of the timed event under the rule and returns the
            // item's pattern; distinct nID values keep the items apart.
            Func<int, M2KRoutineRule, RDORecurrencePattern> import = (nID, rule) =>
            {
                M2KEvent e = timedEvent(nID, calendar);
                e.bIsRoutine = true;
                e.RoutineRules = rule;
                Assert.True(RDOUtil.importM2KEvent(e));
                return itemOf(e, calendar).GetRecurrencePattern();
            };

            // BYSETPOS -1 with FR means the last Friday of each month: it becomes the month-Nth
            // type with Instance 5 and mask 32, and with no nInterval the Interval is 1.
            RDORecurrencePattern lastFriday = import(1, new M2KRoutineRule { sFreq = "MONTHLY", sBySetpos = "-1", sByDay = "FR", nUntil = Start + 60 * Day });
            Assert.Equal(rdoRecurrenceType.olRecursMonthNth, lastFriday.RecurrenceType);
            Assert.Equal(5, lastFriday.Instance);
            Assert.Equal(1, lastFriday.Interval);
            Assert.Equal(32, lastFriday.DayOfWeekMask);
            Assert.False(lastFriday.NoEndDate);
            Assert.Equal(rdoRecurrenceEndKind.rekEndByDate, lastFriday.PatternEndKind);
            // nUntil is 60 days after Start; the end keeps Start's clock time of 14:00 at +480.
            Assert.Equal(new DateTime(2027, 2, 12, 14, 0, 0), lastFriday.EndTime);

            RDORecurrencePattern monthly = import(2, new M2KRoutineRule { sFreq = "MONTHLY", nInterval = 2, sByMonthday = "14" });
            Assert.Equal(rdoRecurrenceType.olRecursMonthly, monthly.RecurrenceType);
            Assert.Equal(2, monthly.Interval);
            Assert.Equal(14, monthly.DayOfMonth);
            // Neither nCount nor nUntil is set, so the pattern has no end.
            Assert.True(monthly.NoEndDate);

            RDORecurrencePattern yearly = import(3, new M2KRoutineRule { sFreq = "YEARLY", sByMonth = "12", sByMonthday = "14" });
            Assert.Equal(rdoRecurrenceType.olRecursYearly, yearly.RecurrenceType);
            Assert.Equal(12, yearly.MonthOfYear);

            RDORecurrencePattern workdays = import(4, new M2KRoutineRule { sFreq = "DAILY", sByDay = "MO,TU,WE,TH,FR" });
            Assert.Equal(rdoRecurrenceType.olRecursDaily, workdays.RecurrenceType);
            // A daily rule limited to weekdays keeps the daily type with mask 2 + 4 + 8 + 16 + 32
            // = 62.
            Assert.Equal(62, workdays.DayOfWeekMask);
        }

        [Fact]
        public void ANewerServerCopyIsRecreatedAndAGoneAppointmentAddedAgain()
        {
            M2KCalendar calendar = newCalendar("job3b");
            M2KEvent e = timedEvent(1, calendar);
            Assert.True(RDOUtil.importM2KEvent(e));
            string first = itemOf(e, calendar).EntryID;

            // Same nLastModifyTime as the stored copy: the import succeeds but changes nothing.
            e.sSummary = "Not newer";
            Assert.True(RDOUtil.importM2KEvent(e));
            Assert.Equal("Meeting 1", itemOf(e, calendar).Subject);

            e.sSummary = "Newer";
            // A later modify time replaces the item with a new one, so its EntryID changes and
            // only one item is left.
            e.nLastModifyTime = 200;
            Assert.True(RDOUtil.importM2KEvent(e));
            Assert.NotEqual(first, itemOf(e, calendar).EntryID);
            Assert.Equal(new[] { "Newer" }, folderOf(calendar).Items.Cast<RDOAppointmentItem>().Select(x => x.Subject));

            // An item deleted in Outlook is added again on the next import even though the modify
            // time has not moved.
            itemOf(e, calendar).Delete();
            Assert.True(RDOUtil.importM2KEvent(e));
            Assert.Equal("Newer", itemOf(e, calendar).Subject);
            Assert.Equal(1, folderOf(calendar).Items.Count);

            // An event whose calendar IDMap does not know is refused.
            e.sCalendarID = "unmapped";
            Assert.False(RDOUtil.importM2KEvent(e));
            Assert.Equal(RDOUtilError.ERR_INVALID_PARENT_CALENDAR, RDOUtil.errorNum);
        }

        [Fact]
        public void ImportingACalendarsEventsIsIncrementalAfterTheFirstPass()
        {
            M2KCalendar calendar = newCalendar("job4");
            List<M2KEvent> events = new[] { 1, 2, 3 }.Select(n => timedEvent(n, calendar)).ToList();
            List<int> progress = new List<int>();
            BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true };
            worker.ProgressChanged += (s, a) => progress.Add(a.ProgressPercentage);

            // With -1 every event is imported; the three events report 16, 33 and 50, that is 50
            // split in thirds with integer division, then a last 50.
            Assert.True(RDOUtil.importM2KEvents(events, calendar, -1, worker));
            Assert.Equal(new[] { 16, 33, 50, 50 }, progress);
            Assert.Equal(3, folderOf(calendar).Items.Count);

            progress.Clear();
            events[1].nLastModifyTime = 300;
            events[1].sSummary = "Moved";
            // With 100, only event 2, whose modify time is now 300, needs updating, and IDMap's
            // nMaxEventModifyTime follows it to at least 300.
            Assert.True(RDOUtil.importM2KEvents(events, calendar, 100, worker));
            Assert.Equal(new[] { 50, 50 }, progress);
            Assert.Equal("Moved", itemOf(events[1], calendar).Subject);
            Assert.True(IDMap.nMaxEventModifyTime >= 300);

            // The overload without a time or worker checks the calendar the same way.
            Assert.False(RDOUtil.importM2KEvents(events, new M2KCalendar { sID = "unmapped" }));
            Assert.Equal(RDOUtilError.ERR_INVALID_PARENT_CALENDAR, RDOUtil.errorNum);
        }

        [Fact]
        public void ALocalDeletionInAReadOnlyCalendarIsUndoneAndMailed()
        {
            int port;
            // Binding port 0 lets the system pick a free port, which the SMTP server then takes
            // over.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string maildir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            File.WriteAllText(M2KUtil.getSettingPath() + "/AccountSetting.xml",
                "<AccountSetting><sEmail>me@example.com</sEmail><sSmtpHost>127.0.0.1</sSmtpHost><nSmtpPort>" + port + "</nSmtpPort></AccountSetting>");

            // aiosmtpd's Mailbox handler stores each received mail as a file in maildir/new.
            using (Process smtp = Process.Start(new ProcessStartInfo("/usr/bin/python3", "-m aiosmtpd -n -l 127.0.0.1:" + port + " -c aiosmtpd.handlers.Mailbox " + maildir) { UseShellExecute = false }))
            {
                try
                {
                    // A public calendar with read right only, so a local deletion cannot stand.
                    M2KCalendar calendar = newCalendar("job4ro", M2KCalendarType.PUBLIC, M2KCalendarRight.READ);
                    List<M2KEvent> events = new List<M2KEvent> { timedEvent(1, calendar) };
                    Assert.True(RDOUtil.importM2KEvents(events, calendar));
                    itemOf(events[0], calendar).Delete();
                    // The mail is sent during the next import, so the server must be listening
                    // before it.
                    waitForPort(port);

                    Assert.True(RDOUtil.importM2KEvents(events, calendar));
                    Assert.Equal("Meeting 1", itemOf(events[0], calendar).Subject);
                    Assert.Equal(1, folderOf(calendar).Items.Count);
                    // Single also asserts that exactly one mail arrived.
                    string mail = File.ReadAllText(Directory.GetFiles(maildir + "/new").Single());
                    Assert.Contains("To: me@example.com", mail);
                    Assert.Contains("The event 'Meeting 1' of calendar 'job4ro' could not be deleted", mail);
                }
                finally
                {
                    // Killed in finally so the server stops even when an assertion fails.
                    smtp.Kill();
                }
            }
        }

        static void waitForPort(int port)
        {
            // Up to 100 tries 100 ms apart, about ten seconds; if the port never opens it returns
            // anyway and the test fails later.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Close();
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        [Fact]
        public void CalendarsAreRemovedOneOrAllOfThisProducts()
        {
            M2KCalendar calendar = newCalendar("job5");
            string entryID = IDMap.M2KCalendarIDToEntryID("job5", M2KCalendarType.PERSONAL);
            // Removing deletes the folder and its IDMap entry; a second removal fails with
            // ERR_INVALID_ID.
            Assert.True(RDOUtil.removeM2KCalendar(entryID));
            Assert.False(RDOUtil.isM2KCalendarExist(entryID));
            Assert.Null(IDMap.getCalendarID("job5", M2KCalendarType.PERSONAL));
            Assert.False(RDOUtil.removeM2KCalendar(entryID));
            Assert.Equal(RDOUtilError.ERR_INVALID_ID, RDOUtil.errorNum);

            newCalendar("job5b");
            newCalendar("job5c");
            // Folders marked mail2000 go, including any left by earlier tests in the shared
            // profile, so this one with its own description is all that stays.
            defaultCalendar().Folders.Add("Mine", null).Description = "mine";
            RDOUtil.removeAllM2KCalendar();
            Assert.Equal(new[] { "mine" }, defaultCalendar().Folders.Cast<RDOFolder>().Select(x => x.Description));
        }

        [Fact]
        public void EventsAreRemovedByEntryIDOrByList()
        {
            M2KCalendar calendar = newCalendar("job6");
            M2KCalendar other = newCalendar("job6b");
            List<M2KEvent> events = new[] { 1, 2, 3, 4, 5 }.Select(n => timedEvent(n, calendar)).ToList();
            events.Add(timedEvent(6, other));
            events.ForEach(e => Assert.True(RDOUtil.importM2KEvent(e)));
            string calendarEntryID = folderOf(calendar).EntryID;
            Func<int, EventID> eventID = n => IDMap.getEventID(n, n == 6 ? "job6b" : "job6", M2KCalendarType.PERSONAL);

            // Removal by calendar and event entry IDs; a second try fails with ERR_INVALID_ID.
            Assert.True(RDOUtil.removeM2KEvent(calendarEntryID, eventID(1).sRDOEntryID));
            Assert.False(RDOUtil.removeM2KEvent(calendarEntryID, eventID(1).sRDOEntryID));
            Assert.Equal(RDOUtilError.ERR_INVALID_ID, RDOUtil.errorNum);
            // The overload taking the folder reports the same repeated removal as ERR_RDO_ERROR
            // instead.
            Assert.True(RDOUtil.removeM2KEvent(eventID(2).sRDOEntryID, folderOf(calendar)));
            Assert.False(RDOUtil.removeM2KEvent(eventID(2).sRDOEntryID, folderOf(calendar)));
            Assert.Equal(RDOUtilError.ERR_RDO_ERROR, RDOUtil.errorNum);

            // By default the IDMap entries of the removed events are dropped too.
            Assert.True(RDOUtil.removeM2KEvents(new List<EventID> { eventID(3), eventID(4) }));
            Assert.Null(eventID(3));
            // With false the items are deleted in both calendars but the mapping of event 6 is
            // kept; eventID runs before the call, so the list holds existing entries.
            Assert.True(RDOUtil.removeM2KEvents(new List<EventID> { eventID(5), eventID(6) }, false));
            Assert.NotNull(eventID(6));
            Assert.Equal(0, folderOf(calendar).Items.Count);
            Assert.Equal(0, folderOf(other).Items.Count);

            // A calendar deleted in Outlook.
            EventID gone = new EventID { sRDOEntryID = "gone", stParent = new CalendarID { sRDOEntryID = "gone" } };
            // An event whose calendar is gone fails either way, with ERR_MISSING_CALENDAR.
            Assert.False(RDOUtil.removeM2KEvents(new List<EventID> { gone }));
            Assert.False(RDOUtil.removeM2KEvents(new List<EventID> { gone }, false));
            Assert.Equal(RDOUtilError.ERR_MISSING_CALENDAR, RDOUtil.errorNum);
        }

        [Fact]
        public void LookUpsFindCalendarsAndTheirAppointments()
        {
            M2KCalendar calendar = newCalendar("job7");
            RDOUtil.importM2KEvent(timedEvent(1, calendar));
            string entryID = IDMap.M2KCalendarIDToEntryID("job7", M2KCalendarType.PERSONAL);

            Assert.Equal("job7", RDOUtil.getM2KCalendarByEntryID(entryID).Name);
            // An entry ID of the default calendar resolves too, to the same folder object.
            Assert.Same(defaultCalendar(), RDOUtil.getM2KCalendarByEntryID(defaultCalendar().EntryID));
            Assert.Null(RDOUtil.getM2KCalendarByEntryID("unknown"));
            Assert.True(RDOUtil.isM2KCalendarExist(entryID));
            Assert.False(RDOUtil.isM2KCalendarExist("unknown"));
            Assert.Equal(1, RDOUtil.getAppointmentsInCalendar(entryID).Count);
            // Unknown entry IDs give null or false here, not an exception.
            Assert.Null(RDOUtil.getAppointmentsInCalendar("unknown"));
            Assert.NotNull(RDOUtil.getAllTimeZones().CurrentTimeZone);
        }

        [Fact]
        public void AnAppointmentIsCopiedWithoutItsRecurrence()
        {
            M2KCalendar calendar = newCalendar("job8");
            M2KEvent e = timedEvent(1, calendar);
            e.Attendees = new List<M2KAttendee> { new M2KAttendee { sAttendee = "mailto:ann@example.com", sAttendee_cn = "Ann", nAttendee_role = 2 } };
            // The alarm has no nBeginTime; nBeforeMinute alone sets the 30-minute reminder.
            e.Alarms = new List<M2KAlarm> { new M2KAlarm { nAction = AlarmAction.DISPLAY, nBeforeMinute = 30 } };
            e.bIsRoutine = true;
            e.RoutineRules = new M2KRoutineRule { sFreq = "DAILY", nInterval = 2 };
            Assert.True(RDOUtil.importM2KEvent(e));
            RDOAppointmentItem source = itemOf(e, calendar);
            // A blank item in the same folder, hence two items after the copy.
            RDOAppointmentItem target = folderOf(calendar).Items.Add(null);

            Assert.True(RDOUtil.copyDataFromRDOItemToRDOItemWithoutRecur(source, target));
            Assert.Equal(2, folderOf(calendar).Items.Count);
            Assert.Equal(source.Start, target.Start);
            Assert.Equal(60, target.Duration);
            Assert.Equal("Meeting 1", target.Subject);
            Assert.Equal("boss@example.com", target.Organizer);
            Assert.Equal("Ann ann@example.com 2", target.Recipients.Select(r => r.Name + " " + r.Address + " " + r.Type).Single());
            Assert.True(target.ReminderSet);
            Assert.Equal(30, target.ReminderMinutesBeforeStart);
        }

        [Fact]
        public void TheIDMapIsReadBackAfterItIsSaved()
        {
            M2KCalendar calendar = newCalendar("map");
            Assert.True(RDOUtil.importM2KEvent(timedEvent(7, calendar)));
            // Saved before the second domain starts so its IDMap can load the mapping made here.
            IDMap.saveIDMapToFile();
            string expected = IDMap.getEventID(7, "map", M2KCalendarType.PERSONAL).sRDOEntryID;

            // A new application domain has its own statics: its IDMap reads the file.
            AppDomain domain = AppDomain.CreateDomain("restart", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // readBack runs inside the new domain; environment variables are per process, so
                // it reads the same settings folder, and it hands its string back through SetData.
                domain.DoCallBack(readBack);
                Assert.Equal(expected, domain.GetData("entryID"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// Static, so no test instance has to cross into the other domain.
        /// </summary>
        static void readBack()
        {
            CalendarID c = IDMap.getCalendarID("map", M2KCalendarType.PERSONAL);
            AppDomain.CurrentDomain.SetData("entryID", IDMap.M2KEventIDToEntryID(7, c));
        }

        [Fact]
        public void TimesOffsetsAndWeekMasksConvert()
        {
            // 06:00 UTC plus 480 minutes gives 14:00.
            Assert.Equal(new DateTime(2026, 12, 14, 14, 0, 0), Util.timestamp2Datetime(Start, 480));
            // The reverse reads the local DateTime back to the same timestamp.
            Assert.Equal(Start, Util.datetime2Timestamp(local(Start)));

            // Checking January and July makes sure the zone picked for +480 has no daylight saving
            // shift.
            DateTime january = new DateTime(DateTime.Now.Year, 1, 15), july = new DateTime(DateTime.Now.Year, 7, 15);
            // getTimezoneIdxFromOffset returns a 1-based index, hence the - 1 on the system list.
            TimeZoneInfo zone = TimeZoneInfo.GetSystemTimeZones()[FormatConvert.getTimezoneIdxFromOffset(480) - 1];
            Assert.Equal(TimeSpan.FromHours(8), zone.GetUtcOffset(january));
            Assert.Equal(TimeSpan.FromHours(8), zone.GetUtcOffset(july));
            // No zone is at -2:30 all year: one that is so in summer is taken.
            zone = TimeZoneInfo.GetSystemTimeZones()[FormatConvert.getTimezoneIdxFromOffset(-150) - 1];
            Assert.Equal(TimeSpan.FromMinutes(-150), zone.GetUtcOffset(july));

            // MO is 2 and WE 8; SU is 1 and SA 64; an empty list sets no bits.
            Assert.Equal(2 | 8, FormatConvert.convertDayStringToWeekMask("MO,WE"));
            Assert.Equal(1 | 64, FormatConvert.convertDayStringToWeekMask("SU,SA"));
            Assert.Equal(0, FormatConvert.convertDayStringToWeekMask(""));
        }
    }
}
