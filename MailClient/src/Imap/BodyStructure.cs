/*
 * Parses a nested IMAP BODYSTRUCTURE list into a tree of IMimePart objects that carry MIME
 * metadata but no content. The private constructor looks at the first list element. If it is a
 * non-empty atom, the list is read as a single part by moving one index through type, subtype,
 * parameters, id, description, encoding, size and the optional extension fields. Otherwise the
 * leading nested lists are child parts and the atom after them is the multipart subtype. Children
 * are built recursively with a dotted part name and the current part as parent. The stream
 * properties return empty streams and Headers returns null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using MailClient.Imap.Base;
using MailClient.Mail;

namespace MailClient.Imap
{
	internal class BodyStructure : IMimePart
	{
        private readonly ContentType contentType;
        private readonly String contentId;
        private readonly String contentDescription;
        private readonly ContentTransferEncoding contentTransferEncoding;
        private readonly String contentMD5;
        private readonly ContentDisposition contentDisposition;
        private readonly List<String> contentLanguage;
        private readonly String contentLocation;
        private readonly Int64 contentLength;
        private readonly List<IMimePart> subParts;

		/// <summary>
		/// Creates an empty part: no subparts, Unknown encoding, length -1 as "unknown", and a
		/// default content type.
		/// </summary>
		public BodyStructure()
		{
            this.subParts = new List<IMimePart>();
            this.contentLanguage = new List<string>();
            this.contentTransferEncoding = ContentTransferEncoding.Unknown;
            this.contentLength = -1;
            this.contentType = new ContentType();
		}

        /// <summary>
        /// Entry point for the root list, which has no part name and no parent.
        /// </summary>
        public BodyStructure(ListParameter list) : this(list, String.Empty, null)
        {
        }

        private BodyStructure(ListParameter list, String basePartName, BodyStructure parentPart)
		{
            this.subParts = new List<IMimePart>();
            this.contentLanguage = new List<string>();
            this.contentTransferEncoding = ContentTransferEncoding.Unknown;
            this.contentLength = -1;

            int index;
			// A nested list or an empty string in the first slot means a multipart body; any other
			// atom means a single part.
			if (!(list[0] is ListParameter) && !String.IsNullOrEmpty(list[0].ToString()))
			{
				// A single-part list needs at least seven elements; shorter ones fall back to
				// application/octet-stream and leave the other fields at their defaults.
				if (list.Count < 7)
					this.contentType = new ContentType("application/octet-stream");
				else
				{
					this.contentType = new ContentType(list[0].ToString().ToLower(CultureInfo.InvariantCulture) + "/" + list[1].ToString().ToLower(CultureInfo.InvariantCulture));
					index = 2;
					// Skips empty-string elements after the subtype so index lands on the
					// parameter list; for ("text" "plain" "" (...)) index moves from 2 to 3.
					while (list[index] is String && ((String)list[index]) == "")
						index++;
					ListParameter p1 = list[index++] as ListParameter;
					if (p1 != null)
					{
						// Reads key/value pairs; with five elements only two pairs are read and
						// the odd trailing key is dropped.
						for (int i = 0; i < p1.Count / 2; i++)
						{
							String key = p1[i * 2].ToString();
							String val = p1[i * 2 + 1].ToString();
							this.contentType.Parameters[key] = val;
						}
					}
                    // The raw id goes through MessageId, and only its Id is kept.
                    this.contentId = new MailClient.Mail.MessageId(list[index++].ToString()).Id;
                    this.contentDescription = list[index++].ToString();

					// Any encoding not listed here, including an unexpected value, maps to Other.
					switch (list[index++].ToString().ToLower(CultureInfo.InvariantCulture))
					{
						case "base64":			this.contentTransferEncoding = ContentTransferEncoding.Base64;			break;
						case "quoted-printable":this.contentTransferEncoding = ContentTransferEncoding.QuotedPrintable;	break;
						case "7bit":			this.contentTransferEncoding = ContentTransferEncoding.SevenBit;			break;
						case "8bit":			this.contentTransferEncoding = ContentTransferEncoding.EightBit;			break;
                        default:                this.contentTransferEncoding = ContentTransferEncoding.Other;			break;
					}

                    // A size that does not parse as an integer is stored as -1, the same value the
                    // other constructors use for unknown.
                    if (!Int64.TryParse(list[index++].ToString(), out this.contentLength))
                        this.contentLength = -1;

					// Embedded messages become non-inline .eml attachments. With an envelope list
					// at index, the file name is the subject plus ".eml" and index skips the
					// envelope and the two elements after it. Otherwise the name is "message.eml"
					// and the Int32.MaxValue sentinel disables extension parsing.
					if (this.contentType.MediaType == "message/rfc822")
					{
						if (list.Count > 7)
						{
							ListParameter subPart = list[index] as ListParameter;
							if (subPart != null)
							{
								MailEnvelope envelope = new MailEnvelope(subPart);
						        this.contentDisposition = new ContentDisposition();
                                this.contentDisposition.Inline = false;
                                this.contentDisposition.FileName = envelope.Subject + ".eml";
								index += 3;
							}
							else
							{
                                this.contentDisposition = new ContentDisposition();
                                this.contentDisposition.Inline = false;
					            this.contentDisposition.FileName = "message.eml";
								index = Int32.MaxValue;
							}
						}
						else
						{
                            this.contentDisposition = new ContentDisposition();
                            this.contentDisposition.Inline = false;
					        this.contentDisposition.FileName = "message.eml";
							index = Int32.MaxValue;
						}
					}
					else if (this.contentType.Type == "text")
						index++;
					else if (this.contentType.Type == "message")
					{
						// For other message types, a list in slot 7 also disables extension
						// parsing.
						if (list.Count > 7 && list[7] is ListParameter)
							index = Int32.MaxValue;
					}

					// Extension fields sit at fixed offsets from index: MD5, disposition,
					// language, location. Each is read only if the list is long enough.
					if (index != Int32.MaxValue)
					{
						if (list.Count > index)
                            this.contentMD5 = list[index].ToString();
						if (list.Count > index + 1)
						{
							ListParameter subList = list[index + 1] as ListParameter;
							if (subList != null)
							{
								// An rfc822 part already has a disposition with a file name, so
								// only its Inline flag is updated here.
								if (this.contentDisposition == null)
                                    this.contentDisposition = new ContentDisposition(subList[0].ToString().ToLowerInvariant());
								else
                                    this.contentDisposition.Inline = subList[0].ToString().ToLowerInvariant() == "inline";

                                ListParameter dispositionParameters = subList[1] as ListParameter;
								if (dispositionParameters != null)
								{
									for (int i = 0; i < dispositionParameters.Count / 2; i++)
									{
										String key = dispositionParameters[i * 2].ToString();
										String val = dispositionParameters[i * 2 + 1].ToString();
                                        this.contentDisposition.Parameters[key] = val;
									}
								}
							}
						}
						if (list.Count > index + 2)
						{
                            // Language may be a list of tags or a single value; both end up in the
                            // same list.
                            ListParameter languageList = list[index + 2] as ListParameter;
                            if (languageList != null)
                            {
                                foreach (Object o in (ListParameter)languageList)
                                    this.contentLanguage.Add(o.ToString());
                            }
                            else
                                this.contentLanguage.Add(list[index + 2].ToString());
						}
						if (list.Count > index + 3)
                            this.contentLocation = list[index + 3].ToString();
					}

                    // A named part directly inside multipart/mixed with no disposition of its own
                    // is treated as an attachment. This works because the parent sets its content
                    // type before it builds its children.
                    if (this.contentDisposition == null && parentPart != null && parentPart.ContentType.MediaType == "multipart/mixed" && !String.IsNullOrEmpty(contentType.Name))
                        this.contentDisposition = new ContentDisposition("attachment");
				}
			}
			else
			{
				// The subtype comes after all leading child lists; for ((...) (...) "mixed") index
				// becomes 2. If the first slot is an empty string, the subtype is read from slot
				// 1.
				if (list.Count > 0 && list[0] is ListParameter)
				{
					index = 0;
					while (list[index] is ListParameter)
						index++;
				}
				else
					index = 1;

                // Multipart containers have no transfer encoding of their own, so it stays
                // Unknown.
                this.contentType = new ContentType("multipart/" + list[index++].ToString().ToLower(CultureInfo.InvariantCulture));
                this.contentTransferEncoding = ContentTransferEncoding.Unknown;
				// Optional multipart extensions follow the subtype: a parameter list, then a
				// disposition list holding its type and its parameter pairs.
				if (list.Count > index)
				{
					ListParameter subList = list[index++] as ListParameter;
					if (subList != null)
					{
						for (int i = 0; i < subList.Count / 2; i++)
						{
							String key = subList[i * 2].ToString();
							String val = subList[i * 2 + 1].ToString();
                            this.contentType.Parameters[key] = val;
						}
					}
					if (list.Count > index)
					{
						ListParameter subList2 = list[index] as ListParameter;
						if (subList2 != null)
						{
                            this.contentDisposition = new ContentDisposition(subList2[0].ToString());
                            subList = subList2[1] as ListParameter;
							if (subList != null)
							{
								for (int i = 0; i < subList.Count / 2; i++)
								{
									String key = subList[i * 2].ToString();
									String val = subList[i * 2 + 1].ToString();
                                    this.contentDisposition.Parameters[key] = val;
								}
							}
						}
					}
				}

				// Children are numbered from 1 under the parent's name, so the root's children are
				// "1", "2" and the first child of "1" is "1.1".
				index = 0;
				while (list[index] is ListParameter)
				{
					String basePart = String.IsNullOrEmpty(basePartName) ? String.Empty : basePartName + ".";
					basePart += (index + 1).ToString(CultureInfo.InvariantCulture);
                    this.subParts.Add(new BodyStructure((ListParameter)list[index], basePart, this));
					index++;
				}
			}
		}

		/// <summary>
		/// Built only from the structure response, so there are no headers and every stream is
		/// Stream.Null.
		/// </summary>
		public MailClient.Mail.MailHeaderDictionary Headers
		{
			get { return null; }
		}

		public Stream HeaderStream
		{
			get { return Stream.Null; }
		}

        public Stream ContentStream
        {
            get { return Stream.Null; }
        }

		public Stream EncodedStream
		{
			get { return Stream.Null; }
		}

		/// <summary>
		/// Subparts and ContentLanguage are returned as read-only wrappers, so callers cannot
		/// change the parsed lists.
		/// </summary>
		public IList<IMimePart> Subparts
		{
			get { return this.subParts.AsReadOnly(); }
		}

		public ContentType ContentType
		{
			get { return this.contentType; }
		}

		public String ContentId
		{
			get { return this.contentId; }
		}

		public String ContentDescription
		{
			get { return this.contentDescription; }
		}

		public ContentTransferEncoding ContentTransferEncoding
		{
			get { return this.contentTransferEncoding; }
		}

		public String ContentMD5
		{
			get { return this.contentMD5; }
		}

		public IList<String> ContentLanguage
		{
			get { return this.contentLanguage.AsReadOnly(); }
		}

		public ContentDisposition ContentDisposition
		{
			get { return this.contentDisposition; }
		}

		public String ContentLocation
		{
			get { return this.contentLocation; }
		}

        public Int64 ContentLength
        {
            get { return this.contentLength; }
        }
	}
}
