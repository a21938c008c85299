// Stand-in for the Outlook interop assembly (Outlook is a host program that cannot be had here):
// the items of a folder (mail, contacts, appointments with their recurrence, tasks) as plain
// objects in memory, with the members the Outlook importer reads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// What every kind of item has.
    /// </summary>
    public abstract class OutlookItem
    {
        private readonly Items owner;
        private readonly PropertyAccessor propertyAccessor = new PropertyAccessor();

        internal OutlookItem(Items owner)
        {
            this.owner = owner;
            // Outlook sets CreationTime when the item is created and makes it read-only; here it
            // is the moment the object is built, and the property below lets it be set.
            CreationTime = DateTime.Now;
        }

        public abstract OlObjectClass Class { get; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public string Categories { get; set; }

        public string BillingInformation { get; set; }

        public string Companies { get; set; }

        public string ConversationIndex { get; internal set; }

        public string ConversationTopic
        {
            // Outlook gives the subject without prefixes such as "RE:"; this stub returns the
            // whole subject, so a reply's topic here keeps its "RE: ".
            get { return Subject; }
        }

        public DateTime CreationTime { get; set; }

        public bool AutoResolvedWinner
        {
            get { return true; }
        }

        public PropertyAccessor PropertyAccessor
        {
            get { return propertyAccessor; }
        }

        public void Delete()
        {
            // Outlook moves a deleted item to the Deleted Items folder; this stub only drops it
            // from its folder's list, and an item made without a folder (a reply, a changed
            // occurrence) is left as it is.
            if (owner != null)
                owner.Remove(this);
        }

        /// <summary>
        /// Outlook stores a new item in its folder only when it is saved; here Items.Add lists the
        /// item at once, so Save does nothing.
        /// </summary>
        public void Save()
        {
        }

        /// <summary>
        /// Writes the subject and the text of the item to a file.
        /// </summary>
        public void SaveAs(string Path, object Type)
        {
            // Outlook writes the format that Type names, such as a .msg file; this stub ignores
            // Type and always writes plain text: the subject, a blank line, then the body.
            File.WriteAllText(Path, (Subject ?? string.Empty) + "\r\n\r\n" + (Body ?? string.Empty));
        }

        /// <summary>
        /// Outlook's own windows: there are none here.
        /// </summary>
        public void Display(object Modal)
        {
        }

        /// <summary>
        /// Outlook prints the item; this stub does nothing.
        /// </summary>
        public void PrintOut()
        {
        }

        public void ShowCategoriesDialog()
        {
        }
    }

    public interface _MailItem
    {
        PropertyAccessor PropertyAccessor { get; }
    }

    public class MailItem : OutlookItem, _MailItem
    {
        private readonly Attachments attachments = new Attachments();
        private readonly Recipients recipients = new Recipients();
        private readonly Recipients replyRecipients = new Recipients();

        internal MailItem(Items owner) : base(owner)
        {
            UnRead = true;
            SentOn = new DateTime(4501, 1, 1);
            ReceivedTime = new DateTime(4501, 1, 1);
        }

        public override OlObjectClass Class
        {
            get { return OlObjectClass.olMail; }
        }

        public string SenderEmailAddress { get; set; }

        /// <summary>
        /// "SMTP" for an Internet address, "EX" for an Exchange one.
        /// </summary>
        public string SenderEmailType { get; set; } = "SMTP";

        public string SenderName { get; set; }

        public DateTime SentOn { get; set; }

        public DateTime ReceivedTime { get; set; }

        public bool UnRead { get; set; }

        public OlFlagStatus FlagStatus { get; set; }

        public string HTMLBody { get; set; }

        public Attachments Attachments
        {
            get { return attachments; }
        }

        public Recipients Recipients
        {
            get { return recipients; }
        }

        public Recipients ReplyRecipients
        {
            get { return replyRecipients; }
        }

        /// <summary>
        /// A new reply, addressed to the reply recipients or else to the sender.
        /// </summary>
        public MailItem Reply()
        {
            MailItem reply = new MailItem(null);
            reply.Subject = "RE: " + Subject;
            if (replyRecipients.Count > 0)
            {
                foreach (Recipient recipient in replyRecipients)
                    reply.Recipients.Add(recipient.Name).Address = recipient.Address;
            }
            else if (SenderEmailAddress != null)
            {
                reply.Recipients.Add(SenderName ?? SenderEmailAddress).Address = SenderEmailAddress;
            }
            return reply;
        }
    }

    public class ContactItem : OutlookItem
    {
        internal ContactItem(Items owner) : base(owner)
        {
            Birthday = new DateTime(4501, 1, 1);
            Anniversary = new DateTime(4501, 1, 1);
        }

        public override OlObjectClass Class
        {
            get { return OlObjectClass.olContact; }
        }

        public OlSensitivity Sensitivity { get; set; }
        public string Title { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string Suffix { get; set; }
        public string NickName { get; set; }
        public string Initials { get; set; }
        public string FileAs { get; set; }
        public DateTime Birthday { get; set; }
        public DateTime Anniversary { get; set; }
        public string CompanyName { get; set; }
        public string JobTitle { get; set; }
        public string Department { get; set; }
        public string Profession { get; set; }
        public string OfficeLocation { get; set; }
        public string Account { get; set; }
        public string AssistantName { get; set; }
        public string AssistantTelephoneNumber { get; set; }
        public string ManagerName { get; set; }
        public string ReferredBy { get; set; }
        public string Spouse { get; set; }
        public string Children { get; set; }
        public string Hobby { get; set; }
        public string Email1Address { get; set; }
        public string Email2Address { get; set; }
        public string Email3Address { get; set; }
        public string PrimaryTelephoneNumber { get; set; }
        public string MobileTelephoneNumber { get; set; }
        public string HomeTelephoneNumber { get; set; }
        public string Home2TelephoneNumber { get; set; }
        public string BusinessTelephoneNumber { get; set; }
        public string Business2TelephoneNumber { get; set; }
        public string BusinessFaxNumber { get; set; }
        public string MailingAddressStreet { get; set; }
        public string MailingAddressCity { get; set; }
        public string MailingAddressCountry { get; set; }
        public string MailingAddressPostalCode { get; set; }
        public string BusinessAddressStreet { get; set; }
        public string BusinessAddressCity { get; set; }
        public string BusinessAddressCountry { get; set; }
        public string BusinessAddressPostalCode { get; set; }
        public string WebPage { get; set; }
        public string IMAddress { get; set; }
    }

    public class AppointmentItem : OutlookItem
    {
        private RecurrencePattern recurrencePattern;

        internal AppointmentItem(Items owner) : base(owner)
        {
            ReminderMinutesBeforeStart = 15;
            BusyStatus = OlBusyStatus.olBusy;
        }

        public override OlObjectClass Class
        {
            get { return OlObjectClass.olAppointment; }
        }

        public DateTime Start { get; set; }

        public DateTime End { get; set; }

        public bool AllDayEvent { get; set; }

        public string Location { get; set; }

        public OlBusyStatus BusyStatus { get; set; }

        public int ReminderMinutesBeforeStart { get; set; }

        public bool ConferenceServerAllowExternal { get; set; }

        public string ConferenceServerPassword { get; set; }

        /// <summary>
        /// A master once it has a recurrence pattern.
        /// </summary>
        public OlRecurrenceState RecurrenceState
        {
            // A changed occurrence made by Exceptions.AddChanged has no pattern, so it reports
            // olApptNotRecurring here, where Outlook reports olApptException.
            get { return recurrencePattern != null ? OlRecurrenceState.olApptMaster : OlRecurrenceState.olApptNotRecurring; }
        }

        /// <summary>
        /// The appointment's pattern; asking for it makes the appointment recurring (weekly).
        /// </summary>
        public RecurrencePattern GetRecurrencePattern()
        {
            if (recurrencePattern == null)
                recurrencePattern = new RecurrencePattern(Start);
            return recurrencePattern;
        }

        public void ClearRecurrencePattern()
        {
            recurrencePattern = null;
        }
    }

    public interface _TaskItem
    {
        int ActualWork { get; set; }
        bool AutoResolvedWinner { get; }
        string BillingInformation { get; set; }
        string Body { get; set; }
        string CardData { get; set; }
        string Categories { get; set; }
        OlObjectClass Class { get; }
        string Companies { get; set; }
        bool Complete { get; set; }
        string ConversationIndex { get; }
        string ConversationTopic { get; }
        DateTime CreationTime { get; }
        DateTime DateCompleted { get; set; }
        DateTime DueDate { get; set; }
        int PercentComplete { get; set; }
        DateTime StartDate { get; set; }
        bool IsRecurring { get; }
        string Subject { get; set; }
        OlTaskStatus Status { get; set; }
        void ClearRecurrencePattern();
        void Delete();
        void Display(object Modal);
        RecurrencePattern GetRecurrencePattern();
        void PrintOut();
        void Save();
        void SaveAs(string Path, object Type);
        void ShowCategoriesDialog();
    }

    public class TaskItem : OutlookItem, _TaskItem
    {
        private RecurrencePattern recurrencePattern;

        internal TaskItem(Items owner) : base(owner)
        {
            // Outlook's "none" date.
            StartDate = new DateTime(4501, 1, 1);
            DueDate = new DateTime(4501, 1, 1);
            DateCompleted = new DateTime(4501, 1, 1);
        }

        public override OlObjectClass Class
        {
            get { return OlObjectClass.olTask; }
        }

        public int ActualWork { get; set; }

        public string CardData { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime DueDate { get; set; }

        public DateTime DateCompleted { get; set; }

        public int PercentComplete { get; set; }

        public OlTaskStatus Status { get; set; }

        public bool Complete
        {
            get { return Status == OlTaskStatus.olTaskComplete; }
            set
            {
                Status = value ? OlTaskStatus.olTaskComplete : OlTaskStatus.olTaskNotStarted;
                PercentComplete = value ? 100 : 0;
            }
        }

        public bool IsRecurring
        {
            get { return recurrencePattern != null; }
        }

        public RecurrencePattern GetRecurrencePattern()
        {
            if (recurrencePattern == null)
                recurrencePattern = new RecurrencePattern(StartDate);
            return recurrencePattern;
        }

        public void ClearRecurrencePattern()
        {
            recurrencePattern = null;
        }
    }

    public class RecurrencePattern
    {
        private readonly Exceptions exceptions = new Exceptions();

        internal RecurrencePattern(DateTime start)
        {
            RecurrenceType = OlRecurrenceType.olRecursWeekly;
            Interval = 1;
            DayOfWeekMask = (OlDaysOfWeek)(1 << (int)start.DayOfWeek);
            DayOfMonth = start.Day;
            MonthOfYear = start.Month;
            NoEndDate = true;
        }

        public OlRecurrenceType RecurrenceType { get; set; }

        public int Interval { get; set; }

        public OlDaysOfWeek DayOfWeekMask { get; set; }

        public int DayOfMonth { get; set; }

        /// <summary>
        /// Which week of the month for the "Nth" patterns (1 to 5, 5 being the last).
        /// </summary>
        public int Instance { get; set; }

        public int MonthOfYear { get; set; }

        public bool NoEndDate { get; set; }

        public int Occurrences { get; set; }

        public Exceptions Exceptions
        {
            get { return exceptions; }
        }
    }

    /// <summary>
    /// The occurrences of a series that were changed or deleted.
    /// </summary>
    public class Exceptions : IEnumerable
    {
        private readonly List<Exception> list = new List<Exception>();

        public int Count
        {
            get { return list.Count; }
        }

        /// <summary>
        /// Records that the occurrence on originalDate was deleted.
        /// </summary>
        public Exception AddDeleted(DateTime originalDate)
        {
            // Outlook's Exceptions collection cannot be added to; there an exception comes from
            // changing or deleting an occurrence of the series.
            Exception exception = new Exception(originalDate, null);
            list.Add(exception);
            return exception;
        }

        /// <summary>
        /// Records that the occurrence on originalDate was changed; the returned exception's
        /// AppointmentItem holds the changed occurrence.
        /// </summary>
        public Exception AddChanged(DateTime originalDate)
        {
            // The changed occurrence starts blank (no subject, default Start and End) instead of
            // holding the series' values as it does in Outlook.
            Exception exception = new Exception(originalDate, new AppointmentItem(null));
            list.Add(exception);
            return exception;
        }

        public IEnumerator GetEnumerator()
        {
            return list.ToArray().GetEnumerator();
        }
    }

    public class Exception
    {
        private readonly AppointmentItem appointmentItem;

        internal Exception(DateTime originalDate, AppointmentItem appointmentItem)
        {
            OriginalDate = originalDate;
            this.appointmentItem = appointmentItem;
        }

        public OlObjectClass Class
        {
            get { return OlObjectClass.olException; }
        }

        public DateTime OriginalDate { get; }

        public bool Deleted
        {
            get { return appointmentItem == null; }
        }

        /// <summary>
        /// The changed occurrence; a deleted one has none.
        /// </summary>
        public AppointmentItem AppointmentItem
        {
            get
            {
                if (appointmentItem == null)
                    throw new COMException("The occurrence was deleted.", unchecked((int)0x8004010F));
                return appointmentItem;
            }
        }
    }
}
