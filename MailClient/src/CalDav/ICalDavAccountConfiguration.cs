/*
 * CalDAV account settings, built on bindable configuration, change notification and notification
 * settings. They add the server host and, for each of calendar, tasks and contacts, a default
 * folder path paired with a DefaultFolderPriority.
 */
using MailClient.Accounts;

namespace MailClient.CalDav
{
   public interface ICalDavAccountConfiguration : MailClient.Accounts.IBindableAccountConfiguration, MailClient.Accounts.IAccountConfiguration, System.ComponentModel.INotifyPropertyChanged, MailClient.Accounts.IAccountWithNotificationConfiguration
    {
        string Host { get; set; }
        string DefaultCalendarPath { get; set; }
        DefaultFolderPriority DefaultCalendarPriority { get; set; }
        string DefaultTasksPath { get; set; }
        DefaultFolderPriority DefaultTasksPriority { get; set; }
        string DefaultContactsPath { get; set; }
        DefaultFolderPriority DefaultContactsPriority { get; set; }
    }
}
