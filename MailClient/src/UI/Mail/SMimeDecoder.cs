using System;
using System.Text;
using MailClient.Net;
using MailClient.Mail;

namespace MailClient.UI.Mail
{
	/// <summary>
	/// Decoder of S/Mime mails. Implements <see cref="IMail"/> to act as proxy for the decoded mail
	/// </summary>
	internal class SMimeDecoder : IMail
	{
		private static MultipartSignedHandler multipartSignedHandler = new MultipartSignedHandler();
		private static ApplicationPkcs7MimeHandler applicationPkcs7MimeHandler = new ApplicationPkcs7MimeHandler();

		private MailComposer decodedMail;
		private SMimeInfo smimeInfo;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="mail">Mail to decode</param>
		public SMimeDecoder(IMail mail)
		{
			// The S/MIME info is created before the structure is processed because the handlers
			// fill it in while unwrapping.
			smimeInfo = new SMimeInfo(mail.Envelope);

			decodedMail = new MailComposer(mail.Envelope, this.processMimeStructure(mail.MimeStructure));
		}

		/// <summary>
		/// Process a mimePart
		/// </summary>
		/// <param name="mimeStructure">mime part to process</param>
		/// <returns>processed mime part</returns>
		private IMimePart processMimeStructure(IMimePart mimeStructure)
		{
			// decode the mime structure
			while (true)
			{
				// Each pass peels one S/MIME layer, so a message that was signed and then
				// encrypted loops twice; the loop ends at the first part that is neither
				// multipart/signed nor pkcs7-mime, or that its handler hands back unchanged.
				ISMimeHandler handler;
				string mediaType = mimeStructure.ContentType.MediaType;
				// Media types are compared case-sensitively here, while the multipart check below
				// ignores case.
				if (mediaType.Equals("multipart/signed"))
					handler = multipartSignedHandler;
				// check for pkcs7-mime and x-pkcs7-mime, because iOS
				// seems to use the x- prefix
				else if (mediaType.Equals("application/pkcs7-mime") || mediaType.Equals("application/x-pkcs7-mime"))
					handler = applicationPkcs7MimeHandler;
				else
					break;

				IMimePart decoded = handler.GetDisplayInformation(mimeStructure, this.smimeInfo);
				if (decoded == mimeStructure)
					break;
				mimeStructure = decoded;
			}

			// if it is still a container, process the sub-parts
			if (mimeStructure.ContentType.Type.Equals("multipart", StringComparison.OrdinalIgnoreCase))
			{
				// Multipart parts are rebuilt as a new container so that unwrapped children can
				// replace the originals; the header fields are copied over one by one.
				MailComposer.MimePart container = new MailComposer.MimePart(mimeStructure.ContentStream);

				container.ContentDescription = mimeStructure.ContentDescription;
				container.ContentDisposition = mimeStructure.ContentDisposition;
				container.ContentId = mimeStructure.ContentId;
				container.ContentTransferEncoding = mimeStructure.ContentTransferEncoding;
				container.CharSet = mimeStructure.ContentType.CharSet;
				container.MediaType = mimeStructure.ContentType.MediaType;
				container.Name = mimeStructure.ContentType.Name;

				// Recursion handles S/MIME parts nested inside ordinary multiparts, such as a
				// signed part inside a mixed message.
				foreach (IMimePart subPart in mimeStructure.Subparts)
					container.Subparts.Add(processMimeStructure(subPart));

				return container;
			}

			// A leaf part that is not S/MIME is returned unchanged, not copied.
			return mimeStructure;
		}

		/// <summary>
		/// Returns if the mail is an Smime one
		/// </summary>
		/// <param name="mail">The mail to check</param>
		/// <returns>if the mail is an Smime one</returns>
		public static bool IsSMime(IMail mail)
		{
			return isSmime(mail.MimeStructure);
		}

		/// <summary>
		/// Checks if a mime part is Smime mime part.
		/// </summary>
		/// <param name="mimeStructure">the mime part</param>
		/// <returns>if a the mime part is S/Mime</returns>
		private static bool isSmime(IMimePart mimeStructure)
		{
			string mediaType = mimeStructure.ContentType.MediaType;
			// This uses the same three media types as the decoding loop, so a mail reported as
			// S/MIME is one that the decoder will unwrap.
			if (mediaType.Equals("multipart/signed") || mediaType.Equals("application/pkcs7-mime") || mediaType.Equals("application/x-pkcs7-mime"))
				return true;

			// Only multipart containers are searched, so S/MIME content attached as an ordinary
			// message part is not detected.
			if (mimeStructure.ContentType.Type.Equals("multipart", StringComparison.OrdinalIgnoreCase))
				foreach (IMimePart subPart in mimeStructure.Subparts)
					if (isSmime(subPart))
						return true;

			return false;
		}


		#region Proxy

		/// <summary>
		/// Decoded mail
		/// </summary>
		public IMail DecodedMail
		{
			get { return decodedMail; }
		}

		/// <summary>
		/// S/Mime info for the mail
		/// </summary>
		public SMimeInfo SMimeInfo
		{
			get { return smimeInfo; }
		}

		public IMailEnvelope Envelope
		{
			// The proxy members return the decoded mail, so callers see the unwrapped structure
			// and never the original envelope object.
			get { return DecodedMail.Envelope; }
		}

		public IMimePart MimeStructure
		{
			get { return DecodedMail.MimeStructure; }
		}

		public MailHeaderDictionary Headers
		{
			get { return DecodedMail.Headers; }
		}

		public long Size
		{
			get { return DecodedMail.Size; }
		}

		#endregion
	}
}
