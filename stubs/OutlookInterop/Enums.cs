// Stand-in for the Outlook interop assembly (Outlook is a host program that cannot be had here):
// the enumerations the Outlook importer uses, with Outlook's documented values.
using System;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType
    {
        olMailItem = 0,
        olAppointmentItem = 1,
        olContactItem = 2,
        olTaskItem = 3,
        olJournalItem = 4,
        olNoteItem = 5,
        olPostItem = 6,
        olDistributionListItem = 7
    }

    /// <summary>
    /// Outlook's OlDefaultFolders has more members, such as olFolderConflicts, which this stub does
    /// not name.
    /// </summary>
    public enum OlDefaultFolders
    {
        olFolderDeletedItems = 3,
        olFolderOutbox = 4,
        olFolderSentMail = 5,
        olFolderInbox = 6,
        olFolderCalendar = 9,
        olFolderContacts = 10,
        olFolderJournal = 11,
        olFolderNotes = 12,
        olFolderTasks = 13,
        olFolderDrafts = 16,
        olFolderJunk = 23
    }

    /// <summary>
    /// Outlook's OlObjectClass names many more classes, such as olDistributionList, which this stub
    /// does not declare.
    /// </summary>
    public enum OlObjectClass
    {
        olApplication = 0,
        olNamespace = 1,
        olFolder = 2,
        olRecipient = 4,
        olAttachment = 5,
        olItems = 16,
        olRecipients = 17,
        olAttachments = 18,
        olFolders = 15,
        olAppointment = 26,
        olRecurrencePattern = 28,
        olExceptions = 29,
        olException = 30,
        olContact = 40,
        olMail = 43,
        olTask = 48
    }

    public enum OlMailRecipientType
    {
        olOriginator = 0,
        olTo = 1,
        olCC = 2,
        olBCC = 3
    }

    public enum OlFlagStatus
    {
        olNoFlag = 0,
        olFlagComplete = 1,
        olFlagMarked = 2
    }

    public enum OlSensitivity
    {
        olNormal = 0,
        olPersonal = 1,
        olPrivate = 2,
        olConfidential = 3
    }

    public enum OlBusyStatus
    {
        olFree = 0,
        olTentative = 1,
        olBusy = 2,
        olOutOfOffice = 3
    }

    public enum OlRecurrenceState
    {
        olApptNotRecurring = 0,
        olApptMaster = 1,
        olApptOccurrence = 2,
        olApptException = 3
    }

    public enum OlRecurrenceType
    {
        olRecursDaily = 0,
        olRecursWeekly = 1,
        olRecursMonthly = 2,
        olRecursMonthNth = 3,
        olRecursYearly = 5,
        olRecursYearNth = 6
    }

    [Flags]
    public enum OlDaysOfWeek
    {
        olSunday = 1,
        olMonday = 2,
        olTuesday = 4,
        olWednesday = 8,
        olThursday = 16,
        olFriday = 32,
        olSaturday = 64
    }

    public enum OlTaskStatus
    {
        olTaskNotStarted = 0,
        olTaskInProgress = 1,
        olTaskComplete = 2,
        olTaskWaiting = 3,
        olTaskDeferred = 4
    }

    public enum OlAttachmentType
    {
        olByValue = 1,
        olByReference = 4,
        olEmbeddeditem = 5,
        olOLE = 6
    }
}
