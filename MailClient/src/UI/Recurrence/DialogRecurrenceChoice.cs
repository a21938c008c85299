/*
 * Choice from the recurrence dialog: a single occurrence, the recurrence, or cancel.
 */
using MailClient.Storage;
using MailClient.Storage.Application;

namespace MailClient.UI.Schedule.Recurrence
{
    public enum DialogRecurrenceChoice : int
    {
        Ocurrence = 0,
        Recurrence = 1,
        Cancel = 2,
    }
}
