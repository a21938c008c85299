using System;
using System.Collections.Generic;
using System.IO;

namespace MailClient.Mail
{
	/// <summary>
	/// One entity of a MIME structure.
	/// </summary>
	/// <remarks>
	/// <see cref="HeaderStream"/> holds the header lines with the empty line that ends them, and
	/// <see cref="EncodedStream"/> the body as it is transferred, so the two together give the
	/// entity exactly. <see cref="ContentStream"/> is the decoded body; for a multipart it is the
	/// preamble. Stream.Null stands for data that is not available (not downloaded).
	/// </remarks>
	public interface IMimePart
	{
		MailHeaderDictionary Headers { get; }

		Stream HeaderStream { get; }

		Stream ContentStream { get; }

		Stream EncodedStream { get; }

		IList<IMimePart> Subparts { get; }

		ContentType ContentType { get; }

		/// <summary>
		/// Content-ID without the angle brackets, as a "cid:" URL names it.
		/// </summary>
		String ContentId { get; }

		String ContentDescription { get; }

		ContentTransferEncoding ContentTransferEncoding { get; }

		String ContentMD5 { get; }

		/// <summary>
		/// Null when the part has no Content-Disposition header.
		/// </summary>
		ContentDisposition ContentDisposition { get; }

		IList<String> ContentLanguage { get; }

		String ContentLocation { get; }

		/// <summary>
		/// Size of the encoded body in octets, -1 when unknown.
		/// </summary>
		Int64 ContentLength { get; }
	}
}
