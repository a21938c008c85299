/*
 * Wraps one message record in a Dbx folder stream as an IMail. The constructor reads a MessageInfo
 * at the given offset, follows its MessagePtr to the Message, and parses the body bytes through a
 * MemoryStream with MailParser. MIME structure, envelope, headers and size come from the parser,
 * while flags, type, deletion and received date come from the MessageInfo flags.
 */
using System;
using MailClient.Storage;
using MailClient.Mail;

namespace MailClient.Importers.Dbx
{
	class MailItem : IMail
	{
		private readonly MessageInfo messageInfo;
		private readonly Message message;
		private readonly MailParser realMail;

		public MailFlags Flags
		{
			get
			{
                // Each read builds a MailView over this item to count attachments; for example,
                // Read plus Flagged with no attachments gives HasBeenRead | Flagged.
                int flags = (new MailView(this).Attachments.Count > 0 ? (int)MailFlags.HasAttachments : 0) |
                    ((this.messageInfo.Flags & MessageInfo.MessageFlags.Read) != 0 ? (int)MailFlags.HasBeenRead : 0) |
                    ((this.messageInfo.Flags & MessageInfo.MessageFlags.Flagged) != 0 ? (int)MailFlags.Flagged : 0);
                return (MailFlags)flags;
			}
			set
			{
				// meaningless property
				throw new MailExceptions.OperationException(Resources.Importers.Dbx.InvalidOperation);
			}
		}

		public MailType Type
		{
			get
			{
				// Received is tested before Submitted, so a record with both bits reports
				// Received.
				if ((this.messageInfo.Flags & MessageInfo.MessageFlags.Received) != 0)
				{
					return MailType.Received;
				}
				else if ((this.messageInfo.Flags & MessageInfo.MessageFlags.Submitted) != 0)
				{
					return MailType.Outbox;
				}
				return MailType.Undefined;
			}
		}

		public bool Deleted
		{
			get
			{
                // A clear Present bit means the record counts as deleted.
                return (this.messageInfo.Flags & MessageInfo.MessageFlags.Present) == 0;
			}
		}

	    public IMimePart MimeStructure
		{
			get
			{
				return realMail.MimeStructure;
			}
		}

		public IMailEnvelope Envelope
		{
			get
			{
				return realMail.Envelope;
			}
		}

		public MailHeaderDictionary Headers
		{
			get
			{
				return realMail.Headers;
			}
		}

        public long Size
        {
            get
            {
                return realMail.Size;
            }
        }

		public DateTime ReceivedDate
		{
			get
			{
				return this.messageInfo.ReceivedDate;
			}
		}

        internal MailItem(MailFolder folder, long offset)
		{
			this.messageInfo = new MessageInfo(folder.stream, offset);
			// This must follow the MessageInfo read because it needs MessagePtr.
			this.message = new Message(folder.stream, this.messageInfo.MessagePtr);
			this.realMail = new MailParser(new System.IO.MemoryStream(this.message.Body));
		}
	}
}
