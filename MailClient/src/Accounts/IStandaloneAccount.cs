/*
 * Self-contained account with capability flags and blocking and asynchronous receive and send
 * calls.
 */
namespace MailClient.Accounts
{
    public interface IStandaloneAccount : IAccount
    {
        bool CanReceive { get; }
        bool CanSend { get; }
        void Receive();
        void ReceiveAsync();
        void Send();
        void SendAsync();
    }
}
