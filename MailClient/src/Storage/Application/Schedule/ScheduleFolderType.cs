/*
 * Kinds of schedule folder: local folders, an account root, an account calendar, account tasks, or
 * Undefined.
 */
using MailClient.Storage;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Mail;
using MailClient.Storage.Application.Event;

namespace MailClient.Storage.Application.Schedule
{
    public enum ScheduleFolderType : int
    {
        LocalFolders = 0,
        AccountRoot = 1,
        AccountCalendar = 2,
        AccountTasks = 3,
        Undefined = 4
    }
}
