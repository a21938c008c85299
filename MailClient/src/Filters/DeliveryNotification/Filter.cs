/*
 * Sets MailFlags.Delivered on stored mails when a disposition-notification report arrives. The
 * singleton, built in the static constructor, subscribes ProcessReceivedMail to the
 * received-message event in Register and removes it in Unregister. A received mail counts only if
 * it is multipart/report with report-type disposition-notification. Its first
 * message/disposition-notification subpart is parsed as headers, and every item in Folder.AllItems
 * whose messageId equals the trimmed original-message-id is flagged.
 */
using MailClient.Mail;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Mail;
using MailClient.Storage.Query;
using MailClient.Storage;
using System.IO;
using System;
namespace MailClient.Filters.DeliveryNotification
{
    public class Filter
    {
		private static Filter instance;
		public static Filter Instance
		{
			get { return instance; }
		}
        static Filter()
        {
			instance = new Filter ();
        }
        
        /// <summary>
        /// Calling Register twice subscribes the handler twice, so each Register needs its own
        /// Unregister.
        /// </summary>
        public void Register()
        {
			MailFilterManager.Instance.ReceivedMessageFilter += ProcessReceivedMail;
        }
        
        public void Unregister()
        {
			MailFilterManager.Instance.ReceivedMessageFilter -= ProcessReceivedMail;
        }
        
        private static void ProcessReceivedMail(object sender, MailFilterEventArgs filterArgs)
        {
			if (String.Compare (filterArgs.TargetMail.MimeStructure.ContentType.MediaType, "multipart/report", StringComparison.InvariantCultureIgnoreCase) != 0)
				return;

			if (String.Compare (filterArgs.TargetMail.MimeStructure.ContentType.Parameters ["report-type"], "disposition-notification", StringComparison.InvariantCultureIgnoreCase) != 0)
				return;

			foreach (IMimePart part in filterArgs.TargetMail.MimeStructure.Subparts)
			{
				if (String.Compare (part.ContentType.MediaType, "message/disposition-notification", StringComparison.InvariantCultureIgnoreCase) != 0)
					continue;

				try
				{
					MailHeaderDictionary data = new MailHeaderDictionary (part.ContentStream);

					string MessageId = data ["original-message-id"];

					// The field names the message as "<id>"; messages are stored by the id alone.
					if (MessageId != null)
					{
						foreach (MailItem item in Folder.AllItems.CreateFilteredFolder (new QueryDefinition (new FieldQuery ("messageId", MessageId.Trim ().Trim ('<', '>')))).MailItems)
						{
							// The flag goes through the MailItem Flags setter, so the change is
							// stored and synchronized there.
							item.Flags |= MailFlags.Delivered;
						}
					}
				}
				catch (IOException)
				{
				}
                    
                // Returning here stops after the first notification part, even when reading it
                // threw an IOException.
                return;
            }
        }
    }
}
