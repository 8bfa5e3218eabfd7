/*
 * Sends one notice mail through the account's SMTP server and returns whether it was sent.
 * Failures are logged, not thrown.
 */
using System;
using System.Net;
using System.Net.Mail;

namespace Utility
{
    public enum NotifyType
    {
        Delete,
    }

    public class M2KMail
    {
        // Tells the account, by a mail to its own address, that an event it may not delete was
        // put back.
        public static bool SendNotification(M2KEvent M2Kevent, M2KCalendar calendar, NotifyType type, AccountSetting account)
        {
            try
            {
                // An empty sEmail, the default when the settings could not be read, makes this
                // constructor throw; the catch below turns that into false.
                using (MailMessage mail = new MailMessage(account.sEmail, account.sEmail))
                using (SmtpClient client = new SmtpClient(account.sSmtpHost, account.nSmtpPort))
                {
                    mail.Subject = "Event '" + M2Kevent.sSummary + "' was put back";
                    mail.Body = String.Format("The event '{0}' of calendar '{1}' could not be deleted, since the account has no right to, and was put back.", M2Kevent.sSummary, calendar.sDisplayName);
                    // With no password the mail is sent without authentication.
                    if (!String.IsNullOrEmpty(account.sPassword))
                    {
                        client.Credentials = new NetworkCredential(account.sEmail, account.sPassword);
                    }
                    // Send blocks until the server accepts the mail or fails.
                    client.Send(mail);
                }
            }
            catch (Exception e)
            {
                // type is used only in this log line; the mail text is the same for every type.
                Log.Write(LogLevel.ERROR, "Send notification of event '{0}' ({1}) fail: {2}", M2Kevent.sSummary, type, e.Message);
                return false;
            }

            return true;
        }
    }
}
