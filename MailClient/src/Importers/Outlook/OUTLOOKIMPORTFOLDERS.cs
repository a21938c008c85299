/*
 * Value type of yes/no switches choosing which folder kinds, contacts and calendar data an import
 * includes; every switch defaults to false.
 */
namespace MailClient.Importers.Outlook {
    public struct OUTLOOKIMPORTFOLDERS {
        public bool Inbox;
        public bool Outbox;
        public bool Sent;
        public bool Drafts;
        public bool Deleted;
        public bool Spam;
        public bool UserDefined;
        public bool Contacts;
        public bool Calendar;
    }
}
