using System;

namespace MailClient.Accounts
{
    /// <summary>
    /// Tells whether the accounts just went online or offline.
    /// </summary>
    public class OnlineStatusEventArgs : EventArgs
    {
        private readonly bool online;

        public OnlineStatusEventArgs(bool online)
        {
            this.online = online;
        }

        public bool Online
        {
            get { return online; }
        }
    }
}
