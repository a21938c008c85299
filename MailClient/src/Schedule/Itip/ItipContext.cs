using System;

using MailClient.Mail;

namespace MailClient.Schedule.Itip
{
    /// <summary>
    /// Where scheduling messages are matched and stored, and the address of the user who reads
    /// them.
    /// </summary>
    public class ItipContext
    {
        private ItipStore store;
        private MailAddress userAddress;

        public ItipContext(ItipStore store, MailAddress userAddress)
        {
            this.store = store;
            this.userAddress = userAddress;
        }

        public ItipStore Store
        {
            get { return store; }
        }

        public MailAddress UserAddress
        {
            get { return userAddress; }
        }
    }
}
