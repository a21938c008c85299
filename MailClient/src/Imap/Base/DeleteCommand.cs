/*
 * IMAP DELETE command that removes the named folder on the server.
 */
using MailClient.Storage;

namespace MailClient.Imap.Base
{
    public class DeleteCommand : Command
    {
        public DeleteCommand(string folderName) :
            base("DELETE", new FolderNameParameter(folderName))
        {
        }
    }
}
