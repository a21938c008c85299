/*
 * Carries one mail to the handlers of a filter event and lets them pick what happens to it. The
 * mail is fixed at construction, while the action starts as Keep and can be reassigned.
 */
using System;
using MailClient.Mail;

namespace MailClient.Filters
{
	/// <summary>
	/// Event arguments for the MailFilter event.
	/// </summary>
	public class MailFilterEventArgs : System.EventArgs
	{
        private MailFilterAction action;
        private readonly IMail targetMail;

        public MailFilterEventArgs(IMail targetMail)
        {
            this.targetMail = targetMail;
            // Starts at Keep, so Action still reads Keep after the event if no handler assigns a
            // different value.
            this.action = MailFilterAction.Keep;
        }

        public IMail TargetMail
        {
            get
            {
                return targetMail;
            }
        }

        public MailFilterAction Action
        {
            get
            {
                return action;
            }
            set
            {
                action = value;
            }
        }
	}
}
