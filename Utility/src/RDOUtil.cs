/*
 * Mirrors M2K calendars and events into the Outlook store of one logged-on profile, through a
 * single static Redemption RDO session. Setting Profile logs that session on. The import, modify
 * and remove methods then check the session and use IDMap to turn M2K IDs into Outlook EntryIDs
 * and to compare modify times. Imports add an item when IDMap has no EntryID for it and modify it
 * otherwise; a modified event is deleted and created again. Methods return a bool and leave the
 * reason in the shared static errorNum, which most public entry points reset to SUCCESS, so
 * callers must read it right after the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Outlook = Redemption;
using System.Windows;
using System.ComponentModel;

namespace Utility
{
    /// <summary>
    /// All members are static, so every caller shares one session, one profile name and one error
    /// slot; calls from different threads are not coordinated here.
    /// </summary>
    public class RDOUtil
    {
        /// <summary>
        /// Name of the profile the session is logged on to. The setter resets it to null when logon
        /// throws, so a non-null value means the last logon call returned normally.
        /// </summary>
        private static string _profile = null;
        /// <summary>
        /// Assigning a profile has side effects: any old session is logged off and a new one is
        /// logged on at once. Assigning the same name again still makes a fresh session.
        /// </summary>
        public static string Profile
        {
            get { return _profile;}
            set 
            {
                _profile = value;
                // Errors from logging off the old session are swallowed, so a broken previous
                // session never stops the switch to the new profile.
                try
                {
                    if (_session != null)
                    {
                        _session.Logoff();
                    }
                }
                catch { }

                // A new RDOSession is made on every assignment. If the constructor or Logon
                // throws, both the session and the profile are cleared and errorNum becomes
                // ERR_INVALID_PROFILE, so later calls fail their session check.
                try
                {
                    _session = new Outlook.RDOSession();
                    _session.Logon(_profile);
                }
                catch
                {
                    _session = null;
                    _profile = null;
                    errorNum = RDOUtilError.ERR_INVALID_PROFILE;
                    // The log message uses value, because _profile has already been reset to null
                    // at this point.
                    Log.Write(LogLevel.ERROR, "Create session of profile {0} fail.",value);
                }
            }
        }

        /// <summary>
        /// The one shared session. A null value is what checkSession and most lookups treat as "no
        /// profile", and they return early without touching Outlook.
        /// </summary>
        private static Outlook.RDOSession _session = null;
        /// <summary>
        /// Last result code of an RDOUtil call. Public methods return only a bool, so this is the
        /// one place that says why a call failed. A later call can overwrite it.
        /// </summary>
        public static RDOUtilError errorNum = RDOUtilError.SUCCESS;

        /// <summary>
        /// Add-or-update entry for one calendar: the calendar ID and type are looked up in IDMap;
        /// if they map to no EntryID, addM2KCalendar makes a new folder, otherwise
        /// modifyM2KCalendar updates the one already mapped. bUseDefaultCalendar is passed through
        /// to either path.
        /// </summary>
        public static bool importM2KCalendar(M2KCalendar M2Kcalendar, bool bUseDefaultCalendar = false)
        {
            errorNum = RDOUtilError.SUCCESS;

            if (M2Kcalendar == null)
            {
                errorNum = RDOUtilError.ERR_PARAM;
                return false;
            }

            // The profile name is checked before the session. Both checks report ERR_NEED_PROFILE,
            // so the caller cannot tell a missing name from a failed logon.
            if (String.IsNullOrWhiteSpace(Profile))
            {
                errorNum = RDOUtilError.ERR_NEED_PROFILE;
                return false;
            }

            if (!checkSession())
            {
                errorNum = RDOUtilError.ERR_NEED_PROFILE;
                return false;
            }

            string existEntryID = IDMap.M2KCalendarIDToEntryID(M2Kcalendar.sID, M2Kcalendar.Type);
            if (String.IsNullOrWhiteSpace(existEntryID))
            {
                return addM2KCalendar(M2Kcalendar, bUseDefaultCalendar);
            }
            else
            {
                return modifyM2KCalendar(M2Kcalendar, bUseDefaultCalendar);
            }
        }

        /// <summary>
        /// Add-or-update entry for a single event. The parent calendar comes from the event's
        /// calendar ID and the calendar type taken from its feed. An event whose calendar is not in
        /// IDMap fails with ERR_INVALID_PARENT_CALENDAR before Outlook is touched.
        /// </summary>
        public static bool importM2KEvent(M2KEvent M2Kevent)
        {
            Log.Write(LogLevel.DEBUG, "importM2KEvent: start.");
            errorNum = RDOUtilError.SUCCESS;

            if (M2Kevent == null)
            {
                errorNum = RDOUtilError.ERR_PARAM;
                return false;
            }

            if (!checkSession())
            {
                errorNum = RDOUtilError.ERR_NEED_PROFILE;
                return false;
            }

            CalendarID cal = IDMap.getCalendarID(M2Kevent.sCalendarID, M2KCalendar.getCalendarTypeFromFeed(M2Kevent.sFeeds));
            if (cal == null)
            {
                errorNum = RDOUtilError.ERR_INVALID_PARENT_CALENDAR;
                return false;
            }

            string existEntryID = IDMap.M2KEventIDToEntryID(M2Kevent.nID, cal);
            if (String.IsNullOrEmpty(existEntryID))
            {
                return addEventIntoCalendarById(M2Kevent, cal.sRDOEntryID);
            }
            else
            {
                // When the mapped Outlook item no longer exists, modify sets ERR_MISSING_ITEM, and
                // the event is added again as a new item instead of failing. Any other modify
                // failure is returned as false.
                if ( modifyM2KEventInCalendar(M2Kevent, existEntryID, cal.sRDOEntryID) )
                {
                    return true;
                }
                else
                {
                    if (errorNum == RDOUtilError.ERR_MISSING_ITEM)
                    {
                        return addEventIntoCalendarById(M2Kevent, cal.sRDOEntryID);
                    }
                    else
                    {
                        return false;
                    }
                }
            }

        }

        /// <summary>
        /// Bulk import of one calendar's events, reporting progress through an optional
        /// BackgroundWorker. The parent must be both in IDMap and present in Outlook. Each event is
        /// then added or modified just as in importM2KEvent. An event whose Outlook copy was
        /// deleted gets its own handling, which depends on the user's rights. Per-event failures
        /// are only logged; the method returns true once the loop ends.
        /// </summary>
        public static bool importM2KEvents(List<M2KEvent> M2Kevents, M2KCalendar calendar, int nNewestModifyTime = -1, BackgroundWorker worker = null)
        {
            Log.Write(LogLevel.DEBUG, "importM2KEvents: start.");
            errorNum = RDOUtilError.SUCCESS;

            if (M2Kevents == null || calendar == null)
            {
                errorNum = RDOUtilError.ERR_PARAM;
                Log.Write(LogLevel.ERROR, "m2k->O Error input in importM2KEvents");
                return false;
            }

            if (!checkSession())
            {
                errorNum = RDOUtilError.ERR_NEED_PROFILE;
                Log.Write(LogLevel.ERROR, "Should set profile");
                return false;
            }

            CalendarID c = IDMap.getCalendarID(calendar.sID, calendar.Type);
            // The null-conditional leaves entryid null when the calendar is not mapped, so both
            // "not mapped" and "mapped without an EntryID" end in the same
            // ERR_INVALID_PARENT_CALENDAR branch.
            string entryid = c?.sRDOEntryID;
            if (String.IsNullOrEmpty(entryid))
            {
                errorNum = RDOUtilError.ERR_INVALID_PARENT_CALENDAR;
                Log.Write(LogLevel.ERROR, "m2k->O Parent calendar doesn't exist in ID map ({0})",entryid);
                return false;
            }

            Outlook.RDOFolder parent = getM2KCalendarByEntryID(entryid);
            Log.Write(LogLevel.DEBUG, "importM2KEvents: getM2KCalendarByEntryID(), id={0}, obj={1}", entryid, parent);
            if (parent == null)
            {
                errorNum = RDOUtilError.ERR_MISSING_CALENDAR;
                Log.Write(LogLevel.ERROR, "m2k->O Parent calendar doesn't exist in outlook ({0})",entryid);
                return false;
            }

            int n = 0;
            int nCompleted = 0;
            // Once a calendar has been fully synced, only events changed after nNewestModifyTime
            // are processed. Example: nNewestModifyTime 1000 with events modified at 900 and 1200
            // keeps only the 1200 one. Before the first full sync the whole list is used
            // unfiltered.
            List<M2KEvent> synList = c.bFullSynced ? M2Kevents.FindAll(x => x.nLastModifyTime > nNewestModifyTime) : M2Kevents;

            foreach (M2KEvent m2kevent in synList)
            {
                Log.Write(LogLevel.DEBUG, "importM2KEvents: loop synList one.");
                // IDMap keeps the highest event modify time seen across imports. It is raised for
                // every event handled here, before that event's add or modify is known to have
                // worked.
                if (m2kevent.nLastModifyTime > IDMap.nMaxEventModifyTime)
                {
                    IDMap.nMaxEventModifyTime = m2kevent.nLastModifyTime;
                }

                // The EventID is fetched before the add/modify branch so that the missing-item
                // branch can drop the mapping before re-adding the event.
                EventID eventID = IDMap.getEventID(m2kevent.nID, c.sM2KCalendarID, c.nType);

                string existEntryID = IDMap.M2KEventIDToEntryID(m2kevent.nID, c);
                if (String.IsNullOrEmpty(existEntryID))
                {
                    Log.Write(LogLevel.DEBUG, "importM2KEvents: go addEventIntoCalendar()-1, RDO={0}", parent);
                    if (addEventIntoCalendar(m2kevent, parent))
                    {
                        nCompleted++;
                        // The ID map is written to file after every 100 successful adds (100, 200,
                        // ...). Successful modifies also raise nCompleted, so a save can also
                        // follow an add that brings the count to a multiple of 100.
                        if (nCompleted % 100 == 0)
                        {
                            IDMap.saveIDMapToFile();
                        }
                    }
                }
                else
                {
                    if (!modifyM2KEventInCalendar(m2kevent, existEntryID, parent))
                    {
                        if (errorNum == RDOUtilError.ERR_MISSING_ITEM)
                        {
                            // The Outlook copy was removed but the user may not delete it in M2K:
                            // the calendar is read-only, or write-self and the organizer lacks the
                            // account e-mail. The old mapping is then dropped, the event is added
                            // back so Outlook matches M2K again, and a delete notification is
                            // sent. In all other cases only a log line is written and the mapping
                            // stays.
                            if (calendar.Right == M2KCalendarRight.READ                                                   || 
                                (calendar.Right == M2KCalendarRight.WRITE_SELF && !m2kevent.sOrganizer.Contains(M2KUtil.getAccountSetting().sEmail)) )
                            {
                                Log.Write(LogLevel.INFO, "m2k->O User has no right to remove event '{0}' in '{1}'", m2kevent.sSummary, calendar.sDisplayName);
                                IDMap.removeEvent(eventID);
                                Log.Write(LogLevel.DEBUG, "importM2KEvents: go addEventIntoCalendar()-2");
                                addEventIntoCalendar(m2kevent, parent);

                                M2KMail.SendNotification(m2kevent, calendar, NotifyType.Delete, M2KUtil.getAccountSetting());
                            }
                            else
                            {
                                Log.Write(LogLevel.INFO, "m2k->O Cannot update a removed event in " + existEntryID + "in calendar" + calendar.sDisplayName);
                            }
                        }
                        else
                        {
                            Log.Write(LogLevel.INFO, "m2k->O Cannot modify event " + existEntryID + "in calendar" + calendar.sDisplayName);
                        }
                    }
                    else
                    {
                        nCompleted++;
                    }
                }

                n++;
                if (worker != null)
                {
                    // Event progress fills only the first half of the bar (0–50), using integer
                    // division. Example: 30 of 60 events gives 30*100/60/2 = 25. The tuple tells
                    // the listener which calendar is reporting.
                    worker.ReportProgress(n * 100 / synList.Count / 2, new Tuple<string, M2KCalendarType>(calendar.sID, calendar.Type));
                }
            }

            Log.Write(LogLevel.DEBUG, "m2k->O Try to import {0} events in {1}, and finish {2} events", synList.Count, calendar.sDisplayName, nCompleted);
            if (worker != null)
            {
                // A final 50 is reported even when synList was empty, so the first half always
                // ends at 50.
                worker.ReportProgress(50, new Tuple<string, M2KCalendarType>(calendar.sID, calendar.Type));
            }

            // The calendar is marked fully synced even if some events failed. Later calls then
            // filter by modify time and will not retry unchanged events that failed here.
            c.bFullSynced = true;
            Log.Write(LogLevel.DEBUG, "importM2KEvents: end.");
            return true;
        }

        /// <summary>
        /// Updates an existing Outlook calendar folder from the M2K calendar. Personal calendars
        /// whose modify time is not newer than the one stored in IDMap are skipped and count as
        /// success; other types are always processed. The folder name and marker are rewritten
        /// unless the default calendar is the target. The stored time and Outlook name are then
        /// refreshed.
        /// </summary>
        public static bool modifyM2KCalendar(M2KCalendar M2Kcalendar, bool bUseDefaultCalendar = false)
        {
            errorNum = RDOUtilError.SUCCESS;

            CalendarID c = IDMap.getCalendarID(M2Kcalendar.sID, M2Kcalendar.Type);

            if (M2Kcalendar.Type == M2KCalendarType.PERSONAL && M2Kcalendar.nModifyTime <= c.nLastModifyTime)
            {
                return true;
            }

            string entryid = c.sRDOEntryID;
            Outlook.RDOFolder rdoCalendar = getM2KCalendarByEntryID(entryid);
            if (rdoCalendar == null)
            {
                errorNum = RDOUtilError.ERR_MISSING_CALENDAR;
                return false;
            }

            if (!bUseDefaultCalendar)
            {
                copyDataFromM2kCalendar(M2Kcalendar, rdoCalendar);
            }

            // A metadata change turns reminders on or off for every existing item in the folder.
            // Metadata 0 turns them on; any other value turns them off. Each item is saved one by
            // one, so this costs one save per appointment.
            if (c.nMetadata != M2Kcalendar.nMetadata)
            {
                c.nMetadata = M2Kcalendar.nMetadata;

                // Each entry of the folder's items is cast to RDOAppointmentItem by the foreach.
                foreach (Outlook.RDOAppointmentItem rdoEvent in rdoCalendar.Items)
                {
                    rdoEvent.ReminderOverrideDefault = true;

                    switch (c.nMetadata)
                    {
                        case 0:
                            rdoEvent.ReminderSet = true;
                            break;

                        default:
                            rdoEvent.ReminderSet = false;
                            break;

                    }                   
                    rdoEvent.Save();
                }
            }

            rdoCalendar.Save();

            // The stored modify time and Outlook display name are only updated after the folder
            // was saved, so the skip test above compares against the last applied change.
            c.nLastModifyTime = M2Kcalendar.nModifyTime;
            c.sDisplayNameAtOutlook = rdoCalendar.Name;

            return true;
        }

        /// <summary>
        /// Overload that resolves the calendar folder from its EntryID. If the folder cannot be
        /// found, the null folder makes the item lookup fail, which is reported as
        /// ERR_MISSING_ITEM.
        /// </summary>
        public static bool modifyM2KEventInCalendar(M2KEvent M2Kevent, string eventEntryID, string calendarEntryID, bool undo = false)
        {
            errorNum = RDOUtilError.SUCCESS;

            Outlook.RDOFolder calendar = getM2KCalendarByEntryID(calendarEntryID);
            return modifyM2KEventInCalendar(M2Kevent, eventEntryID, calendar, undo);
        }

        /// <summary>
        /// Updates an event by deleting its Outlook item and adding a fresh one. This only happens
        /// when the M2K modify time is newer than the stored one, or when undo is set. It returns
        /// true even when nothing was newer or the event has no IDMap entry. If the IDMap lookup
        /// throws, it returns false with errorNum still SUCCESS.
        /// </summary>
        public static bool modifyM2KEventInCalendar(M2KEvent M2Kevent, string eventEntryID, Outlook.RDOFolder calendar, bool undo = false)
        {
            errorNum = RDOUtilError.SUCCESS;

            Outlook.RDOAppointmentItem rdoEvent = getAppointmentInCalendar(eventEntryID, calendar);
            if (rdoEvent == null)
            {
                errorNum = RDOUtilError.ERR_MISSING_ITEM;
                return false;
            }

            EventID e = null;
            try
            {
                e = IDMap.getEventID(M2Kevent.nID, M2Kevent.sCalendarID, M2KCalendar.getCalendarTypeFromFeed(M2Kevent.sFeeds));
            }
            catch
            {
                return false;
            }

            if (e != null)
            {
                if (M2Kevent.nLastModifyTime > e.nLastModifyTime || undo)
                {
                    // The new item gets a new EntryID, so the mapping below has to be rewritten.
                    // An undo passes hasAlarm false, so the recreated item always has its reminder
                    // turned off.
                    rdoEvent.Delete();
                    Outlook.RDOAppointmentItem newItem = (Outlook.RDOAppointmentItem)calendar.Items.Add(System.Reflection.Missing.Value);
                    copyDataFromEventToRDOItem(M2Kevent, newItem, !undo);

                    e.nLastModifyTime = M2Kevent.nLastModifyTime;
                    // The Outlook-side last modification time is stored as a timestamp next to the
                    // M2K time, so the two sides can later be compared for changes.
                    e.nLastSyncTime = Util.datetime2Timestamp(newItem.LastModificationTime);
                    e.sRDOEntryID = newItem.EntryID;

                    Log.Write(LogLevel.DEBUG, "m2k->O modify event '{0}' to outlook '{1}'", newItem.Subject, calendar.Name);
                }
            }

            return true;
        }

        /// <summary>
        /// Deletes a calendar folder and its IDMap entry. Only the direct subfolders of the default
        /// calendar are searched, so the default calendar itself and deeper folders give
        /// ERR_INVALID_ID.
        /// </summary>
        public static bool removeM2KCalendar(string entryID)
        {
            errorNum = RDOUtilError.SUCCESS;
            if (!checkSession())
            {
                errorNum = RDOUtilError.ERR_NEED_PROFILE;
                return false;
            }

            Outlook.RDOFolders folders = _session.GetDefaultFolder(Outlook.rdoDefaultFolders.olFolderCalendar).Folders;
            Outlook.RDOFolder target = null;
            foreach (Outlook.RDOFolder Folder in folders)
            {
                if (Folder.EntryID == entryID)
                {
                    target = Folder;
                    break;
                }
            }

            if (target != null)
            {
                target.Delete();
                IDMap.removeCalendar(entryID, true);
            }
            else
            {
                errorNum = RDOUtilError.ERR_INVALID_ID;
            }

            if (errorNum != RDOUtilError.SUCCESS)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes one appointment by scanning every item of the calendar until the EntryID
        /// matches. The cost grows with the folder size. IDMap is left unchanged here.
        /// </summary>
        public static bool removeM2KEvent(string calendar_entryID, string entryID)
        {
            errorNum = RDOUtilError.SUCCESS;
            if (!checkSession())
            {
                errorNum = RDOUtilError.ERR_NEED_PROFILE;
                return false;
            }

            Outlook.RDOFolder calendar = getM2KCalendarByEntryID(calendar_entryID);
            Outlook.RDOAppointmentItem targetItem = null;
            if (calendar == null)
            {
                errorNum = RDOUtilError.ERR_MISSING_CALENDAR;
                return false;
            }

            foreach (Outlook.RDOAppointmentItem rdoEvent in calendar.Items)
            {
                if (rdoEvent.EntryID == entryID)
                {
                    targetItem = rdoEvent;
                    break;
                }
            }

            if (targetItem != null)
            {
                targetItem.Delete();
            }
            else
            {
                errorNum = RDOUtilError.ERR_INVALID_ID;
            }

            if (errorNum != RDOUtilError.SUCCESS)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Faster overload that asks the folder to find the item with an SQL-style query. Single
        /// quotes in the ID are doubled so they stay inside the quoted literal. Any exception,
        /// including one from deleting, becomes ERR_RDO_ERROR. errorNum is not reset on success.
        /// </summary>
        public static bool removeM2KEvent(string entryID, Outlook.RDOFolder calendar)
        {
            if (String.IsNullOrEmpty(entryID) || calendar == null)
            {
                errorNum = RDOUtilError.ERR_PARAM;
                return false;
            }

            try
            {
                Outlook.RDOAppointmentItem item = (Outlook.RDOAppointmentItem)calendar.Items.Find("SELECT * from Folder WHERE EntryID = '" + entryID.Replace("'", "''") + "'");
                item.Delete();
            }
            catch
            {
                errorNum = RDOUtilError.ERR_RDO_ERROR;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes many events. A null list gives ERR_PARAM and an empty list returns true at once.
        /// The result is false if any single delete failed, and errorNum then holds the code of the
        /// last failure.
        /// </summary>
        public static bool removeM2KEvents(List<EventID> eventIDs, bool inSameCalendar = true)
        {
            bool bSuccess = true;
            int n = 0;

            if (eventIDs == null)
            {
                errorNum = RDOUtilError.ERR_PARAM;
                return false;
            }

            if (eventIDs.Count == 0)
            {
                return true;
            }

            // In this mode each event carries its own parent, so the slower scanning overload is
            // used. IDMap entries are not removed in this branch.
            if (!inSameCalendar)
            {
                foreach (EventID eventID in eventIDs)
                {
                    if (removeM2KEvent(eventID.stParent.sRDOEntryID, eventID.sRDOEntryID))
                    {
                        n++;
                    }
                    else
                    {
                        bSuccess = false;
                    }
                }

                Log.Write(LogLevel.DEBUG, String.Format("m2k->O Try to delete {0} events, and finish {1} events", eventIDs.Count, n));

                return bSuccess;

            }
            else
            {
                // In this mode every event is assumed to be in the first event's calendar. The
                // folder is looked up once, and the mapping is dropped only for events whose
                // Outlook delete worked.
                Outlook.RDOFolder calendar = getM2KCalendarByEntryID(eventIDs[0].stParent.sRDOEntryID);

                foreach (EventID eventID in eventIDs)
                {
                    if (removeM2KEvent(eventID.sRDOEntryID, calendar))
                    {
                        IDMap.removeEvent(eventID);
                        n++;
                    }
                    else
                    {
                        bSuccess = false;
                    }
                }

                Log.Write(LogLevel.DEBUG, String.Format("m2k->O Try to delete {0} events in {1}, and finish {2} events", eventIDs.Count, calendar?.Name, n));

                return bSuccess;
            }
        }

        /// <summary>
        /// Lists profile names. When no session exists, a temporary unlogged session is used,
        /// because the profile list does not need a logon.
        /// </summary>
        public static List<string> getProfiles()
        {
            errorNum = RDOUtilError.SUCCESS;

            // Profiles can be listed before any profile is logged on to.
            Outlook.RDOProfiles Profiles = (_session ?? new Outlook.RDOSession()).Profiles;
            List<string> List = new List<string>();
            // The RDO profile collection is indexed from 1 to Count, not from 0.
            for (int i = 1; i <= Profiles.Count; i++)
            {
                List.Add(Profiles[i]);
            }
            return List;
        }

        /// <summary>
        /// Returns null when no profile session exists; the time zone list comes from the logged-on
        /// session.
        /// </summary>
        public static Outlook.RDOTimeZones getAllTimeZones()
        {
            if (_session == null)
            {
                return null;
            }

            return _session.TimeZones;
        }

        /// <summary>
        /// Returns the items of the default calendar or of one of its direct subfolders with the
        /// given EntryID. An unknown ID returns null while errorNum stays SUCCESS, so callers must
        /// check for null.
        /// </summary>
        public static Outlook.RDOItems getAppointmentsInCalendar(string entryID)
        {
            errorNum = RDOUtilError.SUCCESS;
            if (!checkSession())
            {
                errorNum = RDOUtilError.ERR_NEED_PROFILE;
                return null;
            }

            Outlook.RDOFolder dCalendar = _session.GetDefaultFolder(Outlook.rdoDefaultFolders.olFolderCalendar);
            Outlook.RDOFolder targetCalendar = null;
            Outlook.RDOItems result = null;


            if (dCalendar.EntryID == entryID)
            {
                targetCalendar = dCalendar;
            }
            else
            {
                for (int i = 1; i <= dCalendar.Folders.Count; i++)
                {
                    if (dCalendar.Folders[i].EntryID == entryID)
                    {
                        targetCalendar = dCalendar.Folders[i];
                        break;
                    }
                }
            }

            if (targetCalendar != null)
            {
                // Assigns the folder's item collection to result and reads its Count.
                int nCount = (result = targetCalendar.Items).Count;
            }

            return result;
        }

        /// <summary>
        /// True only when getM2KCalendarByEntryID finds the folder, so a missing session or an
        /// empty ID both count as "does not exist".
        /// </summary>
        public static bool isM2KCalendarExist(string entryID)
        {
            Outlook.RDOFolder rdoCalendar = getM2KCalendarByEntryID(entryID);

            if (rdoCalendar != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Deletes every direct subfolder of the default calendar whose Description is the
        /// "mail2000" marker written by this class. The default calendar is not in that list, so it
        /// is never deleted. The first exception is logged and stops the rest of the sweep.
        /// </summary>
        public static void removeAllM2KCalendar()
        {
            if (_session == null)
            {
                errorNum = RDOUtilError.ERR_NEED_PROFILE;
                return;
            }

            try
            {
                Outlook.RDOFolders folders = _session.GetDefaultFolder(Outlook.rdoDefaultFolders.olFolderCalendar).Folders;
                // A copy of the list is walked, so deleting a folder skips none of the rest.
                foreach (Outlook.RDOFolder Folder in folders.Cast<Outlook.RDOFolder>().ToList())
                {
                    if (Folder.Description == "mail2000")
                    {
                        Folder.Delete();
                    }
                }
            }
            catch (Exception e)
            {
                Log.Write(LogLevel.ERROR, "Remove all m2k calendar fail: " + e.Message); return;
            }
        }

        /// <summary>
        /// Logs off and drops the session, but _profile keeps its value. If Logoff throws, the
        /// error is swallowed and the session reference is kept.
        /// </summary>
        public static void Clear()
        {
            if (_session != null)
            {
                try
                {
                    _session.Logoff();
                    _session = null;
                }
                catch{}
            }
        }
        /// <summary>
        /// Recovers the M2K name from an Outlook folder name. It removes the localized " -
        /// &lt;type&gt;" suffix for the calendar type, then a trailing counter. Example with a
        /// personal resource of "Personal": "Work - Personal (2)" becomes "Work (2)" and then
        /// "Work". Other type values skip the suffix step.
        /// </summary>
        public static string getOriginName(string nameAtOutlook, M2KCalendarType type)
        {
            string originName = nameAtOutlook;
            switch (type)
            {
                case M2KCalendarType.PERSONAL:
                    originName = nameAtOutlook.Replace(" - " + Application.Current.TryFindResource("personalCalendar"),"");
                    break;
                case M2KCalendarType.PUBLIC:
                    originName = nameAtOutlook.Replace(" - " + Application.Current.TryFindResource("publicCalendar"),"");
                    break;
                case M2KCalendarType.SHARED:
                    originName = nameAtOutlook.Replace(" - " + Application.Current.TryFindResource("sharedCalendar"),"");
                    break;
            }

            // Removes a trailing "(n)" counter added to avoid name clashes; e.g. "Work (2) "
            // becomes "Work".
            MatchCollection mc = Regex.Matches(originName, @"(\(\d+\) *)$");
            if (mc.Count == 0)
            {
                return originName.Trim();
            }

            // Replace removes every copy of the matched "(n)" text in the name, not only the
            // trailing one.
            foreach (Match m in mc)
            {
                originName = originName.Replace(m.Value, "");
            }

            return originName.Trim();
        }

        /// <summary>
        /// Finds a calendar folder by EntryID. It checks the default calendar first, then only its
        /// direct subfolders. Returns null when there is no session, the ID is null or empty, or
        /// nothing matches.
        /// </summary>
        public static Outlook.RDOFolder getM2KCalendarByEntryID(string entryID)
        {
            if (_session == null || String.IsNullOrEmpty(entryID))
            {
                return null;
            }

            if (entryID == _session.GetDefaultFolder(Outlook.rdoDefaultFolders.olFolderCalendar).EntryID)
            {
                return _session.GetDefaultFolder(Outlook.rdoDefaultFolders.olFolderCalendar);
            }

            Outlook.RDOFolders folders = _session.GetDefaultFolder(Outlook.rdoDefaultFolders.olFolderCalendar).Folders;
            Outlook.RDOFolder result = null;

            foreach (Outlook.RDOFolder Folder in folders)
            {
                if (Folder.EntryID == entryID)
                {
                    result = Folder;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Looks an appointment up with the folder's SQL-style Find. A null ID is searched as an
        /// empty string and single quotes are doubled. Any exception, including a null folder, is
        /// turned into a null result, which callers report as ERR_MISSING_ITEM.
        /// </summary>
        private static Outlook.RDOAppointmentItem getAppointmentInCalendar(string appointmentID, Outlook.RDOFolder calendar)
        {
            try
            {
                return (Outlook.RDOAppointmentItem)calendar.Items.Find("SELECT * from Folder WHERE EntryID = '" + (appointmentID ?? "").Replace("'", "''") + "'");
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Adds a new appointment to the folder with the given EntryID and records the new EntryID
        /// and both timestamps in IDMap. The parent's CalendarID comes from the event itself. A
        /// missing mapping gives ERR_MISSING_CALENDAR and a missing folder gives ERR_INVALID_ID.
        /// Reminders are only copied when the calendar's right is not READ.
        /// </summary>
        private static bool addEventIntoCalendarById(M2KEvent M2Kevent, string entryID)
        {
            errorNum = RDOUtilError.SUCCESS;

            if (M2Kevent == null)
            {
                errorNum = RDOUtilError.ERR_PARAM;
                return false;
            }

            Outlook.RDOFolder calendar = getM2KCalendarByEntryID(entryID);
            CalendarID calendarID = IDMap.getCalendarID(M2Kevent.sCalendarID, M2KCalendar.getCalendarTypeFromFeed(M2Kevent.sFeeds));

            if (calendarID == null)
            {
                errorNum = RDOUtilError.ERR_MISSING_CALENDAR;
                return false;
            }

            if (calendar == null)
            {
                errorNum = RDOUtilError.ERR_INVALID_ID;
                return false;
            }

            try
            {

                Outlook.RDOAppointmentItem newItem = (Outlook.RDOAppointmentItem)calendar.Items.Add(System.Reflection.Missing.Value);
                copyDataFromEventToRDOItem(M2Kevent, newItem, calendarID.nRight != M2KCalendarRight.READ);

                int rdoTS = Util.datetime2Timestamp(newItem.LastModificationTime);

                // The EntryID is read after copyDataFromEventToRDOItem has saved the item, so the
                // mapping is keyed by the EntryID Outlook assigned on save.
                IDMap.addEvent(newItem.EntryID, M2Kevent.nID, calendarID.sM2KCalendarID, calendarID.nType, M2Kevent.nLastModifyTime, rdoTS, null);
            }
            catch
            {
                errorNum = RDOUtilError.ERR_RDO_ERROR;
                return false;
            }

            if (errorNum != RDOUtilError.SUCCESS)
            {
                return false;
            }
            return true;
        }

        /**
         *  M2Kevent : input event object
         *  calendar : RDO calendar object
         * 
         */
        private static bool addEventIntoCalendar(M2KEvent M2Kevent, Outlook.RDOFolder calendar)
        {
            // Same as addEventIntoCalendarById, but the caller passes the folder object, so a bulk
            // import resolves it once. A null folder is not returned early: errorNum becomes
            // ERR_INVALID_ID and the final check turns that into false. Exceptions while creating
            // or filling the item are logged and reported as ERR_RDO_ERROR.
            errorNum = RDOUtilError.SUCCESS;

            Log.Write(LogLevel.DEBUG, "addEventIntoCalendar: start.");

            if (M2Kevent == null)
            {
                errorNum = RDOUtilError.ERR_PARAM;
                Log.Write(LogLevel.ERROR, "param error");
                Log.Write(LogLevel.DEBUG, "addEventIntoCalendar: error-1.");
                return false;
            }

            Log.Write(LogLevel.DEBUG, "addEventIntoCalendar: ss-1");
            CalendarID calendarID = IDMap.getCalendarID(M2Kevent.sCalendarID, M2KCalendar.getCalendarTypeFromFeed(M2Kevent.sFeeds));
            Log.Write(LogLevel.DEBUG, "addEventIntoCalendar: ss-2");

            if (calendarID == null)
            {
                errorNum = RDOUtilError.ERR_MISSING_CALENDAR;
                Log.Write(LogLevel.DEBUG, "addEventIntoCalendar: error-2.");
                return false;
            }

            Log.Write(LogLevel.DEBUG, "addEventIntoCalendar: ss-3");
            if (calendar == null)
            {
                Log.Write(LogLevel.DEBUG, "addEventIntoCalendar: ss-4");
                errorNum = RDOUtilError.ERR_INVALID_ID;
                Log.Write(LogLevel.ERROR, "calendar null");
                Log.Write(LogLevel.DEBUG, "addEventIntoCalendar: error-3.");
            }
            else
            {
                try
                {
                    Log.Write(LogLevel.DEBUG, "addEventIntoCalendar: ss-5, cal={0}", calendar);
                    Log.Write(LogLevel.DEBUG, "addEventIntoCalendar: ss-5-2, cal-id={0}", calendar.EntryID);
                    Log.Write(LogLevel.DEBUG, "addEventIntoCalendar: ss-5-1, item-cnt={0}", calendar.Items.Count);
                    // Items.Add gets Missing.Value as its argument, so the collection creates an
                    // item of its default kind, which is then cast to an appointment.
                    Outlook.RDOAppointmentItem newItem = (Outlook.RDOAppointmentItem)calendar.Items.Add(System.Reflection.Missing.Value);
                    Log.Write(LogLevel.DEBUG, "addEventIntoCalendar: ss-6, item={0}", newItem);
                    copyDataFromEventToRDOItem(M2Kevent, newItem, calendarID.nRight != M2KCalendarRight.READ);
                    Log.Write(LogLevel.DEBUG, "addEventIntoCalendar: ss-7");
                    int rdoTS = Util.datetime2Timestamp(newItem.LastModificationTime);
                    Log.Write(LogLevel.DEBUG, "addEventIntoCalendar: ss-8, ts={0}", rdoTS);
                    IDMap.addEvent(newItem.EntryID, M2Kevent.nID, calendarID.sM2KCalendarID, calendarID.nType, M2Kevent.nLastModifyTime, rdoTS, null);
                    Log.Write(LogLevel.DEBUG, "addEventIntoCalendar: ss-9");

                    Log.Write(LogLevel.DEBUG, "Add event '{0}' to outlook '{1}'", newItem.Subject, calendar.Name);

                }
                catch(Exception e)
                {
                    Log.Write(LogLevel.DEBUG, "addEventIntoCalendar: ss-error: " + e.Message);
                    Log.Write(LogLevel.ERROR, "Exception in add event message:" + e.Message);
                    errorNum = RDOUtilError.ERR_RDO_ERROR;
                }
            }

            Log.Write(LogLevel.DEBUG, "addEventIntoCalendar: end, code={0}", errorNum);

            if (errorNum != RDOUtilError.SUCCESS)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fills an Outlook appointment from an M2K event and saves it. The steps are: times and
        /// time zones, then the recurrence pattern, then subject, body and organizer, then
        /// attendees, reminders and finally excluded dates. Exdates come after the pattern because
        /// they delete occurrences of that pattern. Returns false only for null input; exceptions
        /// from conversions or RDO reach the caller.
        /// </summary>
        private static bool copyDataFromEventToRDOItem(M2KEvent M2KEvent, Outlook.RDOAppointmentItem item, bool hasAlarm = true)
        {
            if (item == null || M2KEvent == null)
            {
                return false;
            }

            if (M2KEvent.bIsAllday)
            {
                item.AllDayEvent = true;
                item.Start = M2KEvent.getStartDay();
                item.End = M2KEvent.getEndDay();
                // Duration is in whole minutes. A one-day all-day event, for example, gives 1440.
                item.Duration = Convert.ToInt32((item.End - item.Start).TotalMinutes);
                item.StartTimeZone = _session.TimeZones.CurrentTimeZone;
                item.EndTimeZone = _session.TimeZones.CurrentTimeZone;
            }
            else
            {
                item.AllDayEvent = false;
                // M2K start and end are second timestamps, so the difference is divided by 60.
                // Example: start 3600 and end 9000 give 5400 / 60 = 90 minutes. The start is then
                // set in the zone found from sOffset.
                item.Duration = (M2KEvent.nDtend - M2KEvent.nDtstart)/60;
                // sOffset is converted with Convert.ToInt32, so a value that is not numeric throws
                // FormatException to the caller.
                item.StartTimeZone = _session.TimeZones[FormatConvert.getTimezoneIdxFromOffset(Convert.ToInt32(M2KEvent.sOffset))];
                item.EndTimeZone = _session.TimeZones[FormatConvert.getTimezoneIdxFromOffset(Convert.ToInt32(M2KEvent.sOffset))];
                item.StartInStartTimeZone = M2KEvent.getStartTime();
            }

            if (M2KEvent.bIsRoutine)
            {
                Outlook.RDORecurrencePattern pattern = item.GetRecurrencePattern();

                pattern.Occurrences = M2KEvent.RoutineRules.nCount;
                // An interval of 0 or less is stored as 1.
                pattern.Interval = M2KEvent.RoutineRules.nInterval > 0 ? M2KEvent.RoutineRules.nInterval : 1;
                pattern.Duration = item.Duration;
                // The series is endless only when there is no count and no until (-1). A count
                // other than zero wins over an until date. Example: nCount 5 ends after 5
                // occurrences whatever nUntil holds.
                if (M2KEvent.RoutineRules.nUntil == -1 && M2KEvent.RoutineRules.nCount == 0)
                {
                    pattern.NoEndDate = true;
                }
                else
                {
                    pattern.NoEndDate = false;
                }

                if (pattern.NoEndDate == false)
                {
                    if (M2KEvent.RoutineRules.nCount == 0)
                    {
                        pattern.PatternEndKind = Outlook.rdoRecurrenceEndKind.rekEndByDate;
                        pattern.EndTime = Util.timestamp2Datetime(M2KEvent.RoutineRules.nUntil, Convert.ToInt32(M2KEvent.sOffset));
                    }
                    else
                    {
                        pattern.PatternEndKind = Outlook.rdoRecurrenceEndKind.rekEndAfterOccurrences;
                        pattern.Occurrences = M2KEvent.RoutineRules.nCount;
                    }
                }
               
                

                if (M2KEvent.bIsAllday)
                {
                    pattern.StartTime = Convert.ToDateTime(M2KEvent.sDstart);
                }
                else
                {
                    pattern.StartTime = Util.timestamp2Datetime(M2KEvent.nDtstart, Convert.ToInt32(M2KEvent.sOffset));
                }

                switch (M2KEvent.getTypeofRoutine())
                {
                    case RoutineType.DAILY:
                        pattern.RecurrenceType = Outlook.rdoRecurrenceType.olRecursDaily;
                        // A daily rule with interval 1 or less also gets the weekday mask from its
                        // BYDAY string, so the daily pattern can be limited to certain weekdays.
                        if (M2KEvent.RoutineRules.nInterval <= 1)
                        {
                            pattern.DayOfWeekMask = FormatConvert.convertDayStringToWeekMask(M2KEvent.RoutineRules.sByDay);
                        }
                        break;

                    case RoutineType.WEEKLY:
                        pattern.RecurrenceType = Outlook.rdoRecurrenceType.olRecursWeekly;
                        pattern.DayOfWeekMask = FormatConvert.convertDayStringToWeekMask(M2KEvent.RoutineRules.sByDay);
                        break;

                    case RoutineType.MONTHLY:
                        if (!String.IsNullOrEmpty(M2KEvent.RoutineRules.sBySetpos))
                        {
                            pattern.RecurrenceType = Outlook.rdoRecurrenceType.olRecursMonthNth;
                            pattern.DayOfWeekMask = FormatConvert.convertDayStringToWeekMask(M2KEvent.RoutineRules.sByDay);
                            int n = Convert.ToInt32(M2KEvent.RoutineRules.sBySetpos);
                            // A BYSETPOS of -1 ("last") becomes Instance 5; any other value is
                            // used unchanged, e.g. "2" for the second weekday of the month.
                            pattern.Instance = n == -1 ? 5 : n;
                        }
                        else
                        {
                            pattern.RecurrenceType = Outlook.rdoRecurrenceType.olRecursMonthly;
                            pattern.DayOfMonth = Convert.ToInt32(M2KEvent.RoutineRules.sByMonthday);
                        }
                        break;

                    case RoutineType.YEARLY:
                        if (!String.IsNullOrEmpty(M2KEvent.RoutineRules.sBySetpos))
                        {
                            pattern.RecurrenceType = Outlook.rdoRecurrenceType.olRecursYearNth;
                            pattern.MonthOfYear = Convert.ToInt32(M2KEvent.RoutineRules.sByMonth);
                            pattern.DayOfWeekMask = FormatConvert.convertDayStringToWeekMask(M2KEvent.RoutineRules.sByDay);
                            int n = Convert.ToInt32(M2KEvent.RoutineRules.sBySetpos);
                            pattern.Instance = n == -1 ? 5 : n;
                        }
                        else
                        {
                            pattern.RecurrenceType = Outlook.rdoRecurrenceType.olRecursYearly;
                            pattern.MonthOfYear = Convert.ToInt32(M2KEvent.RoutineRules.sByMonth);
                            pattern.DayOfMonth = Convert.ToInt32(M2KEvent.RoutineRules.sByMonthday);
                        }
                        break;
                }
            }

            // BodyFormat is set to 1 right after the body text is assigned.
            item.Subject = M2KEvent.sSummary;
            item.Location = M2KEvent.sLocation;
            item.Body = M2KEvent.sDescription;
            item.BodyFormat = 1;
            // The organizer address, with "mailto:" removed, is written straight into a MAPI
            // property by its schema tag, not through a typed property.
            item.Fields["http://schemas.microsoft.com/mapi/proptag/0x0042001F"] = M2KEvent.sOrganizer.Replace("mailto:", "");

            copyAttendeesFromEventToRDOItem(item, M2KEvent);

            // An event counts as the user's own when it is in a personal calendar, or when the
            // organizer of a shared or public event contains the account e-mail. Only own events
            // may keep their reminders.
            bool bIsMyEvent = false;
            switch (M2KCalendar.getCalendarTypeFromFeed(M2KEvent.sFeeds))
            {
                case M2KCalendarType.PERSONAL:
                    bIsMyEvent = true;
                    break;
                case M2KCalendarType.SHARED:
                case M2KCalendarType.PUBLIC:
                    if (M2KEvent.sOrganizer.Contains(M2KUtil.getAccountSetting().sEmail))
                    {
                        bIsMyEvent = true;
                    }
                    break;
            }
            // Other events get their reminder turned off explicitly, so the store's default
            // reminder is not applied to them.
            if (hasAlarm && bIsMyEvent)
            {
                copyAlarmFromEventToRDOItem(item, M2KEvent);
            }
            else
            {
                item.ReminderOverrideDefault = true;
                item.ReminderSet = false;
            }

            if (M2KEvent.Exdates != null)
            {
                copyExdateFromEventToRDOItem(item, M2KEvent);
            }

            item.Save();

            return true;
        }
        /// <summary>
        /// Replaces the item's recipients with the event's attendees and saves the item. Role 1
        /// maps to To, role 2 to CC, and any other role falls back to To. A null attendee list
        /// leaves the existing recipients untouched and returns true.
        /// </summary>
        private static bool copyAttendeesFromEventToRDOItem(Outlook.RDOAppointmentItem item, M2KEvent M2KEvent)
        {
            if (item == null || M2KEvent == null)
            {
                return false;
            }

            if (M2KEvent.Attendees == null)
            {
                return true;
            }

            Outlook.RDORecipients Recipients = item.Recipients;
            Recipients.Clear();
            Outlook.rdoMailRecipientType type;

            foreach (M2KAttendee attendee in M2KEvent.Attendees)
            {
                type = Outlook.rdoMailRecipientType.olTo;
                switch (attendee.nAttendee_role)
                {
                    case 1:
                        type = Outlook.rdoMailRecipientType.olTo;
                        break;
                    case 2:
                        type = Outlook.rdoMailRecipientType.olCC;
                        break;
                }

                // Without a common name, the bare address is used as the display name as well.
                if (String.IsNullOrEmpty(attendee.sAttendee_cn))
                {
                    Recipients.AddEx(attendee.sAttendee.Replace("mailto:", ""), attendee.sAttendee.Replace("mailto:", ""), "SMTP", type);
                }
                else
                {
                    Recipients.AddEx(attendee.sAttendee_cn, attendee.sAttendee.Replace("mailto:", ""), "SMTP", type);
                }
            }

            item.Save();

            return true;
        }

        /// <summary>
        /// Copies reminders from the event's DISPLAY alarms; all other alarm actions are ignored.
        /// With several DISPLAY alarms the last one wins. A null alarm list turns the reminder off,
        /// while an empty list leaves the item's reminder settings as they were. A failure on one
        /// alarm is logged and the loop goes on.
        /// </summary>
        private static bool copyAlarmFromEventToRDOItem(Outlook.RDOAppointmentItem item, M2KEvent M2KEvent)
        {
            if (item == null || M2KEvent == null)
            {
                errorNum = RDOUtilError.ERR_PARAM;
                return false;
            }

            if (M2KEvent.Alarms == null)
            {
                item.ReminderOverrideDefault = true;
                item.ReminderSet = false;
                return true;
            }

            foreach (M2KAlarm alarm in M2KEvent.Alarms)
            {
                if (alarm.nAction == AlarmAction.DISPLAY)
                {
                    try
                    {
                        item.ReminderOverrideDefault = true;
                        item.ReminderSet = true;
                        item.ReminderMinutesBeforeStart = alarm.nBeforeMinute;
                        // The absolute reminder time is set after the minutes-before value, from
                        // the alarm's start timestamp shifted by the event's offset.
                        item.ReminderTime = Util.timestamp2Datetime(alarm.nBeginTime,Convert.ToInt32(M2KEvent.sOffset));
                    }
                    catch (Exception e)
                    {
                        Log.Write(LogLevel.ERROR, "Set alarm error (min:"+alarm.nBeforeMinute+"): "+e.Message);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Deletes one occurrence of the series for each excluded date. Each timestamp is converted
        /// with the event's offset and cut down to its date, and that occurrence is then looked up.
        /// A date that cannot be found or deleted is only logged, and the rest are still tried.
        /// </summary>
        private static bool copyExdateFromEventToRDOItem(Outlook.RDOAppointmentItem item, M2KEvent M2KEvent)
        {
            if (item.GetRecurrencePattern() == null)
            {
                return false;
            }

            foreach (M2KExdate exdate in M2KEvent.Exdates)
            {
                DateTime date = Util.timestamp2Datetime(exdate.nExdate, Convert.ToInt32(M2KEvent.sOffset));
                try
                {
                    Outlook.RDOAppointmentItem existItem = (Outlook.RDOAppointmentItem)item.GetRecurrencePattern().GetOccurence(new DateTime(date.Year, date.Month, date.Day));
                    if (existItem != null)
                    {
                        existItem.Delete();
                    }
                }
                catch
                {
                    Log.Write(LogLevel.ERROR, String.Format("Event id={0} in calendar={1} will not happen on {2}({3})", M2KEvent.nID, M2KEvent.sCalendarID, date.ToShortDateString(),exdate.nExdate));
                }
            }

            return true;
        }

        /// <summary>
        /// Creates the Outlook folder for a new M2K calendar and registers it in IDMap. Personal
        /// calendar "1" can be mapped onto the default calendar instead, when the caller asks for
        /// it. Otherwise a subfolder of the default calendar is created, with a suffix counter
        /// bumped on each name clash.
        /// </summary>
        private static bool addM2KCalendar(M2KCalendar M2Kcalendar, bool bUseDefaultCalendar = false)
        {
            errorNum = RDOUtilError.SUCCESS;

            Outlook.RDOFolder calendar = _session.GetDefaultFolder(Outlook.rdoDefaultFolders.olFolderCalendar);
            Outlook.RDOFolder newRDOCalendar = null;

            int n = 0;

            if (bUseDefaultCalendar && M2Kcalendar.sID == "1" && M2Kcalendar.Type == M2KCalendarType.PERSONAL)
            {
                // The default calendar is reused as is: it is tagged with the marker and mapped,
                // and it is not renamed.
                newRDOCalendar = calendar;
                newRDOCalendar.Description = "mail2000";
                if (IDMap.addCalendar(newRDOCalendar.EntryID, newRDOCalendar.Name, M2Kcalendar) == null)
                {
                    Log.Write(LogLevel.ERROR, "Cannot set default calendar as sync target");
                    return false;
                }
                return true;
            }

            // Retries with increasing suffix numbers until a name is free and the map accepts it;
            // a folder the map refuses is deleted first. The loop ends only on success or on some
            // other COM error.
            while (true)
            {
                try
                {
                    newRDOCalendar = calendar.Folders.Add(M2Kcalendar.getNameInOutlook(n), System.Reflection.Missing.Value);
                    copyDataFromM2kCalendar(M2Kcalendar, newRDOCalendar);
                    // A null result from IDMap.addCalendar means the map refused this folder. The
                    // folder is deleted, so no unmapped folder is left behind, and the next suffix
                    // is tried.
                    if (IDMap.addCalendar(newRDOCalendar.EntryID, newRDOCalendar.Name, M2Kcalendar) != null)
                    {
                        return true;
                    }
                    else
                    {
                        newRDOCalendar.Delete();
                        n++;
                    }
                }
                catch (System.Runtime.InteropServices.COMException com_err)
                {
                    // The code treats this COM error code as a name clash, as its log message
                    // says, and moves to the next suffix. errorNum stays ERR_COLLISION_CALENDAR
                    // even if a later attempt works and true is returned.
                    if (com_err.ErrorCode == -2147219964)
                    {
                        n++;
                        Log.Write(LogLevel.INFO, "Fail when adding calendar {0}, due to same name", M2Kcalendar.sDisplayName);
                        errorNum = RDOUtilError.ERR_COLLISION_CALENDAR;
                    }
                    else
                    {
                        Log.Write(LogLevel.ERROR, "Fail when adding calendar {0}, (MAPICode:{1})", M2Kcalendar.sDisplayName, com_err.ErrorCode);
                        errorNum = RDOUtilError.ERR_RDO_ERROR;
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Makes the folder name match the M2K display name and tags the folder with the "mail2000"
        /// marker that removeAllM2KCalendar looks for, then saves it. The current name is cut at
        /// its last "-", minus the character before it. Example: "Work - Personal" gives "Work".
        /// The folder is renamed when that part is not the display name.
        /// </summary>
        private static bool copyDataFromM2kCalendar(M2KCalendar M2KCalendar, Outlook.RDOFolder item)
        {
            if (M2KCalendar == null)
            {
                Log.Write(LogLevel.ERROR, "Cannot copy data from NULL M2KCalendar");
                return false;
            }
            if (item == null)
            {
                Log.Write(LogLevel.ERROR, "Cannot copy data into NULL");
                return false;
            }

            bool bNeedFixName = false;

            if (String.IsNullOrWhiteSpace(item.Name))
            {
                bNeedFixName = true;
            }
            else
            {
                string oldName;
                if (item.Name.LastIndexOf("-") >= 0 )
                {
                    oldName = item.Name.Substring(0, item.Name.LastIndexOf("-") - 1);
                }
                else
                {
                    oldName = item.Name;
                }

                if (oldName != M2KCalendar.sDisplayName)
                {
                    bNeedFixName = true;
                }
            }


            if (bNeedFixName)
            {
                int n = 0;
                // Suffix n is applied, and the name is read back. The loop stops when the stored
                // name equals getNameInOutlook(n - 1), which is the value just assigned; otherwise
                // the next suffix is tried.
                do
                {
                    item.Name = M2KCalendar.getNameInOutlook(n++);
                } while (item.Name != M2KCalendar.getNameInOutlook(n - 1));
            }


            item.Description = "mail2000";
            item.Save();

            return true;
        }


        /// <summary>
        /// True only when the current Profile name exactly matches one name in the profile list;
        /// the comparison is case-sensitive.
        /// </summary>
        private static bool checkProfile()
        {
            List<string> Profiles = RDOUtil.getProfiles();
            if (Profiles.Count(x => x == RDOUtil.Profile) == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Tests only that a session object exists; whether it is still logged on is not checked.
        /// </summary>
        private static bool checkSession()
        {
            if (_session == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies one appointment onto another without the recurrence. It copies time zones, times,
        /// text, organizer, recipients and reminder, then saves the target. Timed items copy the
        /// duration before the start, which is set in the start time zone. Recipients are replaced
        /// only when the source has some; otherwise the target keeps its own.
        /// </summary>
        public static bool copyDataFromRDOItemToRDOItemWithoutRecur(Outlook.RDOAppointmentItem source, Outlook.RDOAppointmentItem target)
        {
            if (source == null || target == null)
            {
                return false;
            }

            target.StartTimeZone = source.StartTimeZone;
            target.EndTimeZone = source.EndTimeZone;
            target.AllDayEvent = source.AllDayEvent;

            if (source.AllDayEvent)
            {
                target.Start = source.Start;
                target.End = source.End;
                target.Duration = source.Duration;
            }
            else
            {
                target.Duration = source.Duration;
                target.StartInStartTimeZone = source.StartInStartTimeZone;
            }

            target.Subject = source.Subject;
            target.Location = source.Location;
            target.Body = source.Body;
            target.BodyFormat = source.BodyFormat;
            // The source's Organizer value is written into the same MAPI property that
            // copyDataFromEventToRDOItem uses.
            target.Fields["http://schemas.microsoft.com/mapi/proptag/0x0042001F"] = source.Organizer;

            Outlook.RDORecipients Recipients = target.Recipients;

            if (source.Recipients != null && source.Recipients.Count > 0)
            {
                Recipients.Clear();
                Outlook.rdoMailRecipientType type;

                foreach (Outlook.RDORecipient r in source.Recipients)
                {
                    type = Outlook.rdoMailRecipientType.olTo;
                    // Recipient type 1 maps to To and 2 to CC; any other type, such as BCC, is
                    // added as To.
                    switch (r.Type)
                    {
                        case 1:
                            type = Outlook.rdoMailRecipientType.olTo;
                            break;
                        case 2:
                            type = Outlook.rdoMailRecipientType.olCC;
                            break;
                    }
                    Recipients.AddEx(r.Name, r.Address, "SMTP", type);
                }

            }

            // ReminderOverrideDefault is always set, so the target follows the source's reminder
            // flag and not the store default. The minutes are copied only when the reminder is on.
            target.ReminderOverrideDefault = true;
            target.ReminderSet = source.ReminderSet;
            if (target.ReminderSet)
            {
                target.ReminderMinutesBeforeStart = source.ReminderMinutesBeforeStart;
            }

            target.Save();
            return true;
        }
    }
}
