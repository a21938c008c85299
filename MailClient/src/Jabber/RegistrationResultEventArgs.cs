/*
 * Event data carrying a single RegistrationResult value, which is set once by the constructor and
 * readable only through Result.
 */
using System;

namespace MailClient.Jabber
{
    public class RegistrationResultEventArgs : EventArgs
    {
        private RegistrationResult result;

        public RegistrationResultEventArgs(RegistrationResult result)
        {
            this.result = result;
        }

        public RegistrationResult Result
        {
            get
            {
                return result;
            }
        }
    }
}
