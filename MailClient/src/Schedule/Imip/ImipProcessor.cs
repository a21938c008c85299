/*
 * Turns iCalendar scheduling messages received by mail into iTIP results, and sends the mail that
 * answers or announces a scheduling action. ProcessMessage picks the event or task store the
 * results apply to, fills gaps in the calendar, and yields one result per distinct UID through
 * ItipProcessor. The PerformAction overloads let ItipProcessor build the outgoing calendar, then a
 * private dispatcher picks recipients by action type, builds a multipart mail, puts it in the
 * account's Outbox and may start sending. CreateMail is the shared builder behind the three
 * recipient helpers.
 */
using System;
using System.Collections.Generic;
using MailClient.Accounts;
using MailClient.iCalendar;
using MailClient.Mail;
using MailClient.Schedule.Itip;
using MailClient.Storage;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Mail;
using MailExceptions;
using MailClient.Resources.Schedule;


namespace MailClient.Schedule.Imip
{
    public class ImipProcessor
    {
        /// <summary>
        /// An iterator: nothing here runs, including any folder dialog, until the caller starts
        /// enumerating; an unsupported first component yields one UnsupportedMessageResult and
        /// stops.
        /// </summary>
        public static IEnumerable<ItipMessage> ProcessMessage(IMimePart part, IMail mail, MailAccount mailAccount)
        {
            Calendar calendar = new Calendar(part.ContentStream);

            ItipStore itipStore = null;

            // Only the first schedule component decides whether the event or the task store is
            // used for every UID in the calendar.
            var firstComponent = calendar.GetFirstScheduleComponent();
            if (firstComponent is MailClient.iCalendar.Event)
            {
                // A default scheduling folder is needed and it must be an event folder; otherwise
                // one is looked up or asked for.
                if (mailAccount.MailConfiguration.DefaultSchedulingFolder == null || (mailAccount.MailConfiguration.DefaultSchedulingFolder.Type & FolderType.Event) == 0)
                {
                    IAccountWithFolder folderAccount;
                    if (MailClient.Utils.Accounts.IsCalendaringAccount(mailAccount, out folderAccount))
                    {
                        // Calendaring accounts supply their own default calendar, which is taken
                        // if it is an event folder.
                        var defFolder = folderAccount.GetSpecialFolder(SpecialFolderType.DefaultCalendar);
                        if (defFolder == null || (defFolder.Type & FolderType.Event) == 0)
                        {
                            var calDavAccount = folderAccount as CalDav.CalDavAccount;
                            if (calDavAccount != null)
                            {
                                // After the CalDAV prompt the account's default calendar is read
                                // again and stored, even if it is still null.
                                CalDav.CalDavAccount.AskForDefaultCalendarFolder(calDavAccount);
                                mailAccount.MailConfiguration.DefaultSchedulingFolder = folderAccount.GetSpecialFolder(SpecialFolderType.DefaultCalendar);
                            }
                            else
                                MailAccount.AskForDefaultSchedulingFolder(mailAccount);
                        }
                        else
                            mailAccount.MailConfiguration.DefaultSchedulingFolder = defFolder;
                    }
                    else
                        MailAccount.AskForDefaultSchedulingFolder(mailAccount);
                }

                if (mailAccount.MailConfiguration.DefaultSchedulingFolder != null)
                    itipStore = mailAccount.MailConfiguration.DefaultSchedulingFolder.EventItems;

                // If no default scheduling folder could be set, events go to the fallback
                // account's default calendar.
                if (itipStore == null)
                    itipStore = AccountManager.Instance.FallbackMailAccount.GetSpecialFolder(SpecialFolderType.DefaultCalendar).EventItems;
            }
            else if (firstComponent is MailClient.iCalendar.Task)
            {
                IAccountWithFolder folderAccount;
                if (MailClient.Utils.Accounts.IsCalendaringAccount(mailAccount, out folderAccount))
                {
                    // Tasks use the calendaring account's default tasks folder directly; the
                    // configured scheduling folder is not consulted.
                    var folder = folderAccount.GetSpecialFolder(SpecialFolderType.DefaultTasks);
                    if (folder != null)
                        itipStore = folder.TaskItems;
                }

                if (itipStore == null)
                    itipStore = AccountManager.Instance.FallbackMailAccount.GetSpecialFolder(SpecialFolderType.DefaultTasks).TaskItems;
            }
            else
            {
                yield return ItipMessage.UnsupportedMessageResult;
                yield break;
            }

            // Results are matched against the chosen store and the account's own email address.
            ItipContext itipContext = new ItipContext(itipStore, mailAccount.MailConfiguration.EmailAddress);
            var uids = new List<string>();
            foreach (ScheduleComponent scheduleComponent in calendar.ScheduleComponents)
            {
                // Collects distinct UIDs in first-seen order, so components sharing a UID, such as
                // a recurring event and its overridden instances, are processed once.
                if (!uids.Contains(scheduleComponent.Uid)) uids.Add(scheduleComponent.Uid);
            }

            //imip messages are sometimes missing organizer
            if (calendar.Method == "REPLY" || calendar.Method == "COUNTER")
            {
                // Replies and counters come from attendees, so a missing organizer is taken to be
                // this account.
                foreach (ScheduleComponent scheduleComponent in calendar.ScheduleComponents)
                {
                    //set organizer to current account, if not set
                    if (String.IsNullOrEmpty(scheduleComponent.Organizer))
                    {
                        scheduleComponent.Organizer = mailAccount.MailConfiguration.EmailAddress.Address;
                        scheduleComponent.OrganizerDisplayName = mailAccount.MailConfiguration.EmailAddress.Name;
                    }
                }
            }

            //detect if the sender is Outlook
            var prodId = calendar.Properties.Find("PRODID");
            // Counts as Outlook only when PRODID has exactly one value containing that prefix.
            bool isOutlook = prodId != null && prodId.Values.Count == 1 && prodId.Values[0].Data.Contains("-//Microsoft Corporation//Outlook");

            foreach (string uid in uids)
            {
                // Each UID is processed separately against the same calendar and context.
                var res = ItipProcessor.ProcessMessage(calendar, uid, itipContext);
                if (isOutlook)
                    res.Flags |= ItipMessageFlags.OutlookOriginated;

                //based on itip message retrieve info if was previously successfully parsed
                var mailItem = mail as MailItem;
                // Mail not held as a MailItem never carries the processed flag, so its items stay
                // unmarked.
                if (mailItem != null && (mailItem.Flags & MailFlags.SchedulingProcessed) != 0)
                {
                    //set schedulingprocessed flag
                    foreach (var item in res.Items)
                    {
                        item.Flags |= ItipMessageItemFlags.SchedulingProcessed;
                    }
                }

                yield return res;
            }
            
        }

        /// <summary>
        /// ItipProcessor builds the outgoing calendar, the dispatcher sends it, and only then is
        /// the mail flagged as processed; if sending throws, the flag stays unset.
        /// </summary>
        public static void PerformAction(ItipMessage result, ItipAction action, IMail mail, MailAccount mailAccount)
        {
            var iCalendar = ItipProcessor.PerformAction(result, action);
            PerformAction(iCalendar, action, result.Context, mailAccount);

            var mailItem = mail as MailItem;
            if (mailItem != null)
            {
                mailItem.Flags |= MailFlags.SchedulingProcessed;
            }
        }
        /// <summary>
        /// Same steps for a stored schedule object, with no source mail to flag.
        /// </summary>
        public static void PerformAction(IScheduleObject scheduleObject, ItipAction action, ItipContext context, MailAccount mailAccount)
        {
            var iCalendar = ItipProcessor.PerformAction(scheduleObject, action, context);
            PerformAction(iCalendar, action, context, mailAccount);
        }

        /// <summary>
        /// Dispatches by action type: organizer requests and cancels go to all attendees,
        /// per-attendee actions to action.CalendarUser, replies to the organizer; Remove sends
        /// nothing and AcceptCounter is resent as a Request.
        /// </summary>
        private static void PerformAction(Calendar calendar, ItipAction action, ItipContext context, MailAccount mailAccount)
        {
            if (action.Type == ItipActionType.Request || action.Type == ItipActionType.Cancel)
            {
                var mail = CreateOrganizerMail(calendar, mailAccount);
                // The mail is added to the Outbox before the send check, so with SendImmediately
                // off (it defaults to on) it waits there for a later send.
                mailAccount.GetSpecialFolder(SpecialFolderType.Outbox).MailItems.Add(mail);
                if (Settings.Settings.Instance.GetBoolValue("SendImmediately", true))
                {
                    // For an account marked deleted the mail stays in the Outbox and an exception
                    // reports that it cannot be sent.
                    if (!(mailAccount.Configuration as AccountConfiguration).Deleted)
                        mailAccount.SendAsync();
                    else
                        throw new MailExceptions.Exception(String.Format(Itip_base.CannotSendiMIPMessage, mailAccount.Configuration.AccountName));
                }
            }
            else if (action.Type == ItipActionType.RequestAttendee || action.Type == ItipActionType.DeclineCounter || action.Type == ItipActionType.CancelAttendee)
            {
                var mail = CreateOrganizerMail(calendar, action.CalendarUser, mailAccount);
                mailAccount.GetSpecialFolder(SpecialFolderType.Outbox).MailItems.Add(mail);
                if (Settings.Settings.Instance.GetBoolValue("SendImmediately", true))
                {
                    if (!(mailAccount.Configuration as AccountConfiguration).Deleted)
                        mailAccount.SendAsync();
                    else
                        throw new MailExceptions.Exception(String.Format(Itip_base.CannotSendiMIPMessage, mailAccount.Configuration.AccountName));
                }
            }
            else if (action.Type == ItipActionType.ReplyAccept || action.Type == ItipActionType.ReplyTentative ||
                     action.Type == ItipActionType.ReplyDecline || action.Type == ItipActionType.Counter ||
                     action.Type == ItipActionType.Refresh)
            {
                var mail = CreateAttendeeMail(calendar, mailAccount);
                mailAccount.GetSpecialFolder(SpecialFolderType.Outbox).MailItems.Add(mail);
                if (Settings.Settings.Instance.GetBoolValue("SendImmediately", true))
                {
                    if (!(mailAccount.Configuration as AccountConfiguration).Deleted)
                        mailAccount.SendAsync();
                    else
                        throw new MailExceptions.Exception(String.Format(Itip_base.CannotSendiMIPMessage, mailAccount.Configuration.AccountName));
                }
            }
            else if (action.Type == ItipActionType.ReplyDelegate)
            {
                throw new MailExceptions.Exception(Itip_base.DelegationReplyNotSupported);
            }
            else if (action.Type == ItipActionType.Remove)
            {
                //no need to send anything
            }
            else if (action.Type == ItipActionType.AcceptCounter)
            {
                // Accepting a counter proposal re-sends the calendar as an organizer Request to
                // all attendees.
                PerformAction(calendar, new ItipAction(ItipActionType.Request), context, mailAccount);
            }
            else
            {
                throw new MailExceptions.Exception(String.Format(Itip_base.SchedulingActionNotSupported, action.Type.ToString()));
            }
        }

        private static MailItem CreateMail(Calendar calendar, MailAddressCollection to, MailAccount mailAccount)
        {
            var component = calendar.GetFirstScheduleComponent();
            // Subject is the first component's summary, or empty if it has none; the Message-ID is
            // built from a new GUID and the machine name, so each mail gets its own.
            MailEnvelope envelope = new MailEnvelope(DateTime.Now, component.Summary ?? "",
                                                     mailAccount.MailConfiguration.EmailAddress,
                                                     mailAccount.MailConfiguration.EmailAddress,
                                                     mailAccount.MailConfiguration.EmailAddress,
                                                     to,
                                                     new MailAddressCollection(),
                                                     new MailAddressCollection(), null,
                                                     String.Format("em{0}@{1}", Guid.NewGuid().ToString(),
                                                                   Environment.MachineName), MailImportance.Normal
                );

            MailComposer.MimePart icalpart = new MailComposer.MimePart(System.Text.Encoding.UTF8.GetBytes(calendar.Compose()));
            icalpart.MediaType = "text/calendar";
            // The method parameter repeats the calendar's METHOD, e.g. REQUEST or REPLY, on the
            // Content-Type header.
            icalpart.ContentType.Parameters.Add("method", calendar.Method);
            icalpart.CharSet = "utf-8";
            // An empty text/plain part precedes the calendar, since multipart/alternative lists
            // the plainest alternative first.
            MailComposer.MimePart textpart = new MailComposer.MimePart(System.IO.Stream.Null);
            textpart.MediaType = "text/plain";
            textpart.CharSet = "utf-8";
            textpart.ContentTransferEncoding = ContentTransferEncoding.Base64;

            MailComposer.MimePart multiAlternative = new MailComposer.MimePart(System.IO.Stream.Null);
            multiAlternative.MediaType = "multipart/alternative";
            multiAlternative.Subparts.Add(textpart);
            multiAlternative.Subparts.Add(icalpart);

            MailComposer composer = new MailComposer(envelope, multiAlternative);
            // Created as an Outbox mail stamped with the current UTC time.
            MailItem mailItem = new MailItem(composer, mailAccount, MailType.Outbox, DateTime.UtcNow, 0, new TimeSpan(), null, null, null);
            return mailItem;
        }

        private static MailItem CreateAttendeeMail(Calendar calendar, MailAccount mailAccount)
        {
            //create outgoing message
            var component = calendar.GetFirstScheduleComponent();
            MailAddressCollection to = new MailAddressCollection();
            // The organizer string is converted to a MailAddress; replies go to that single
            // address.
            to.Add((MailAddress)component.Organizer);

            return CreateMail(calendar, to, mailAccount);
        }


        private static MailItem CreateOrganizerMail(Calendar calendar, MailAccount mailAccount)
        {
            //create outgoing message
            var component = calendar.GetFirstScheduleComponent();
            MailAddressCollection to = new MailAddressCollection();
            foreach (var attendee in component.Attendees)
            {
                // The organizer is skipped so an organizer also listed as attendee is not mailed.
                if (!component.Organizer.Equals(attendee.AttendeeAddress)) 
                    to.Add(new MailAddress(attendee.DisplayName, attendee.AttendeeAddress));
            }

            return CreateMail(calendar, to, mailAccount);
        }

        private static MailItem CreateOrganizerMail(Calendar calendar, MailAddress attendee, MailAccount mailAccount)
        {
            //create outgoing message
            var component = calendar.GetFirstScheduleComponent();
            MailAddressCollection to = new MailAddressCollection();
            // Used for one-attendee actions, so only that attendee is addressed.
            to.Add(attendee);

            return CreateMail(calendar, to, mailAccount);
        }
    }
}
