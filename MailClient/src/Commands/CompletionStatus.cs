/*
 * Final state of a command: completed, aborted or faulted.
 */
namespace MailClient.Commands
{
    public enum CompletionStatus
    {
        RanToCompletion = 0,
        Aborted = 1,
        Faulted = 2
    }
}
