/*
 * Builds a read-only mail envelope from a parsed IMAP ENVELOPE list, reading its ten items by
 * fixed position: date, subject, from, sender, reply-to, to, cc, bcc, in-reply-to and message-id.
 * Each item may arrive as raw bytes or as another object, so StringFromListObject turns it into
 * text first, and ParseAddressList turns nested address lists into MailAddressCollection values.
 * The parameterless constructor gives a placeholder envelope with no recipients. Importance is not
 * read from the list and is always Normal.
 */
using System;
using System.Text;
using MailClient.Imap.Base;
using MailClient.Mail;
namespace MailClient.Imap
{
	internal class MailEnvelope : IMailEnvelope
	{
		private readonly DateTime date;
		private readonly string subject;
		private readonly MailAddress from;
		private readonly MailAddress sender;
		private readonly MailAddress replyTo;
		private readonly MailAddressCollection to;
		private readonly MailAddressCollection cc;
		private readonly MailAddressCollection bcc;
		private readonly string inReplyTo;
		private readonly string messageId;
		public DateTime OriginationDate {
			get {
				return this.date;
			}
		}
		public string Subject {
			get {
				return this.subject;
			}
		}
		public MailAddress From {
			get {
				return this.from;
			}
		}
		public MailAddress Sender {
			get {
				return this.sender;
			}
		}
		public MailAddress ReplyTo {
			get {
				return this.replyTo;
			}
		}
		public MailAddressCollection To {
			get {
				// Callers get a read-only view, so the stored collection cannot be changed through
				// the envelope.
				return this.to.AsReadOnly();
			}
		}
		public MailAddressCollection CC {
			get {
				return this.cc.AsReadOnly();
			}
		}
		public MailAddressCollection Bcc {
			get {
				return this.bcc.AsReadOnly();
			}
		}
		public string InReplyTo {
			get {
				return this.inReplyTo;
			}
		}
		public string MessageId {
			get {
				return this.messageId;
			}
		}
		public MailImportance Importance {
			get {
				return MailImportance.Normal;
			}
		}
		public MailEnvelope()
		{
			this.date = DateTime.UtcNow;
			this.subject = string.Empty;
			// One placeholder address is shared by From, Sender and ReplyTo, and one empty
			// read-only collection by all three recipient lists.
			this.from = (this.sender = (this.replyTo = new MailAddress("nobody@invalid.org")));
			this.to = (this.cc = (this.bcc = new MailAddressCollection().AsReadOnly()));
			this.inReplyTo = null;
			this.messageId = null;
		}
		public MailEnvelope(ListParameter list)
		{
			this.date = (DateTime)new MailDateTime(MailEnvelope.StringFromListObject(list[0]));
			this.subject = MailHeaderDictionary.DecodeRfc2047Value(MailEnvelope.StringFromListObject(list[1]));
			MailAddressCollection mailAddressCollection = MailEnvelope.ParseAddressList(list[2]);
			if (mailAddressCollection.Count > 0) {
				this.from = mailAddressCollection[0];
			} else {
				this.from = (MailAddress)string.Empty;
			}
			MailAddressCollection mailAddressCollection2 = MailEnvelope.ParseAddressList(list[3]);
			if (mailAddressCollection2.Count > 0) {
				this.sender = mailAddressCollection2[0];
			} else {
				// An empty sender list falls back to From, and an empty reply-to list below does
				// the same.
				this.sender = this.from;
			}
			MailAddressCollection mailAddressCollection3 = MailEnvelope.ParseAddressList(list[4]);
			if (mailAddressCollection3.Count > 0) {
				this.replyTo = mailAddressCollection3[0];
			} else {
				this.replyTo = this.from;
			}
			this.to = MailEnvelope.ParseAddressList(list[5]);
			this.cc = MailEnvelope.ParseAddressList(list[6]);
			this.bcc = MailEnvelope.ParseAddressList(list[7]);
			this.inReplyTo = new MessageId(MailEnvelope.StringFromListObject(list[8])).Id;
			this.messageId = new MessageId(MailEnvelope.StringFromListObject(list[9])).Id;
		}
		private static string StringFromListObject(object listObject)
		{
			// Literal strings may come as byte arrays, which are decoded as UTF-8; any other item
			// uses its ToString text.
			if (listObject is byte[]) {
				return Encoding.UTF8.GetString(listObject as byte[]);
			}
			return listObject.ToString();
		}
		private static MailAddressCollection ParseAddressList(object addressList)
		{
			if (addressList is ListParameter) {
				MailAddressCollection mailAddressCollection = new MailAddressCollection();
				ListParameter listParameter = addressList as ListParameter;
				foreach (object item in listParameter) {
					// Each address is itself a list of name, route, mailbox and host; a non-list
					// item ends the loop, keeping the addresses read so far.
					ListParameter addressParameter = item as ListParameter;
					if (addressParameter == null) {
						break;
					}
					string displayName = MailHeaderDictionary.DecodeRfc2047Value(MailEnvelope.StringFromListObject(addressParameter[0]));
					string address;
					if (addressParameter[3] is NilParameter) {
						address = MailEnvelope.StringFromListObject(addressParameter[2]);
					} else {
						address = MailEnvelope.StringFromListObject(addressParameter[2]) + "@" + MailEnvelope.StringFromListObject(addressParameter[3]);
					}
					mailAddressCollection.Add(new MailAddress(displayName, address));
				}
				return mailAddressCollection;
			}
			// NIL means no addresses; any other kind of item is a protocol error, raised with its
			// text and type in the exception data.
			if (addressList is NilParameter) {
				return new MailAddressCollection();
			}
			ImapException ex = new ImapException("Invalid protocol");
			ex.Data["addressList"] = addressList.ToString();
			ex.Data["addressListType"] = addressList.GetType().ToString();
			throw ex;
		}
	}
}
