/*
 * Defines the parameterless IMAP NAMESPACE command with no callback.
 */
namespace MailClient.Imap.Base
{
    public class NamespaceCommand : Command
    {
        public NamespaceCommand() : base("NAMESPACE") { }
    }
}
