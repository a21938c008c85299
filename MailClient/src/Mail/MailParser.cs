using System;
using System.IO;
using MimeKit;

namespace MailClient.Mail
{
	/// <summary>
	/// A message read from a stream in RFC 5322 form (an .eml file, a POP3 download). The whole
	/// stream is read in the constructor, so the caller may close it afterwards.
	/// </summary>
	public class MailParser : IMail
	{
		private readonly MimePart structure;
		private readonly MailEnvelope envelope;
		private readonly long size;

		public MailParser(Stream stream)
		{
			MemoryStream buffer = new MemoryStream();
			stream.CopyTo(buffer);
			this.size = buffer.Length;
			buffer.Position = 0;

			this.structure = new MimePart(MimeMessage.Load(buffer));
			this.envelope = new MailEnvelope(this.structure.Headers);
		}

		public IMailEnvelope Envelope
		{
			get { return this.envelope; }
		}

		public IMimePart MimeStructure
		{
			get { return this.structure; }
		}

		public MailHeaderDictionary Headers
		{
			get { return this.structure.Headers; }
		}

		public long Size
		{
			get { return this.size; }
		}
	}
}
