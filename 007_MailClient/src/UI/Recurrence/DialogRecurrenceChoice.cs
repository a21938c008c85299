using MailClient.Storage;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Event;

namespace MailClient.UI.Recurrence
{
    /// <summary>
    /// Cancel is 2, so default(DialogRecurrenceChoice) is Ocurrence.
    /// </summary>
    public enum DialogRecurrenceChoice : int
    {
        Ocurrence = 0,
        Recurrence = 1,
        Cancel = 2,
    }
}
