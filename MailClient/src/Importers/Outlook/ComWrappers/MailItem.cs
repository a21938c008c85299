/*
 * Wraps an Outlook interop mail item so callers read and change its fields through properties that
 * forward straight to the COM object held by the AutoReleaseComObject base. Collections and
 * replies come back as new wrappers rather than raw interop objects. Attachments streams one
 * wrapper per attachment and disposes its wrapper around the Attachments collection when
 * enumeration ends. Recipients, ReplyRecipients and Reply build a fresh wrapper on every call.
 */
using System;
using Microsoft.Office.Interop.Outlook;
using System.Collections;
using System.Collections.Generic;

namespace MailClient.Importers.Outlook.ComWrappers
{
	internal class MailItem : AutoReleaseComObject<Microsoft.Office.Interop.Outlook.MailItem>
	{
		public MailItem(Microsoft.Office.Interop.Outlook.MailItem mailItem) : base(mailItem) { }

		public string SenderEmailAddress
		{
			get { return ComObject.SenderEmailAddress; }
		}

		public string SenderEmailType
		{
			get { return ComObject.SenderEmailType; }
		}

		public string SenderName
		{
			get { return ComObject.SenderName; }
		}

		public DateTime SentOn
		{
			get { return ComObject.SentOn; }
		}

		public DateTime ReceivedTime
		{
			get { return ComObject.ReceivedTime; }
		}

		public string Subject
		{
			get { return ComObject.Subject; }
			set { ComObject.Subject = value; }
		}

		public bool UnRead
		{
			get { return ComObject.UnRead; }
			set { ComObject.UnRead = value; }
		}

		public OlFlagStatus FlagStatus
		{
			get { return ComObject.FlagStatus; }
			set { ComObject.FlagStatus = value; }
		}

		public string Body
		{
			get { return ComObject.Body; }
			set { ComObject.Body = value; }
		}

		public string HTMLBody
		{
			get { return ComObject.HTMLBody; }
			set { ComObject.HTMLBody = value; }
		}

		public IEnumerable<Attachment> Attachments
		{
			get
			{
				// Because this is an iterator, the collection wrapper is created only when
				// enumeration starts. The using block disposes it when the loop finishes or when
				// the caller disposes the enumerator early, for example by breaking out of a
				// foreach. The Attachment wrappers yielded are not disposed here; that is left to
				// the caller.
				using(AutoReleaseComObject<Microsoft.Office.Interop.Outlook.Attachments> attachments = new AutoReleaseComObject<Microsoft.Office.Interop.Outlook.Attachments>(ComObject.Attachments))
				{
					foreach (Microsoft.Office.Interop.Outlook.Attachment attachment in attachments.ComObject)
						yield return new Attachment(attachment);
				}
			}
		}

		public Recipients Recipients
		{
			// Each read creates a new Recipients wrapper, so reading the property twice gives two
			// separate wrappers to dispose.
			get { return new Recipients(ComObject.Recipients); }
		}

		public Recipients ReplyRecipients
		{
			get { return new Recipients(ComObject.ReplyRecipients); }
		}

		public MailItem Reply()
		{
			// The reply item Outlook creates is wrapped in a new MailItem that the caller owns.
			return new MailItem(ComObject.Reply());
		}
	}
}
