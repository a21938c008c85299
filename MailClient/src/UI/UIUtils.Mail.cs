using System;
using System.Collections.Generic;
using MailClient.Storage.Application.Mail;

namespace MailClient.UI
{
    public static partial class UIUtils
    {
        /// <summary>
        /// Asks whether the mails may be deleted, naming the subject of a single one.
        /// </summary>
        public static bool AllowDeleteMails(IList<MailItem> mails)
        {
            string question = mails.Count == 1 ? String.Format(Resources.UI_base.AskRemoveMail, mails[0].Envelope.Subject) : Resources.UI_base.AskRemoveMails;
            return Confirm(question);
        }
    }
}
