using System;
using System.Text;
using System.Globalization;

namespace MailClient.Imap
{
	/// <summary>
	/// IMAP mailbox URL.
	/// </summary>
	public class ImapUrl : Uri
	{
		/// <summary>
		/// Creates ImapUrl instance.
		/// </summary>
		/// <param name="url">IMAP URL.</param>
		public ImapUrl(string url) : base(url)
		{
			StringBuilder builder = new StringBuilder();
			foreach(string segment in this.Segments)
			{
				// Despite the names, the last ';' and last '=' are used, so only the final
				// parameter of a segment is read.
				int firstdelim = segment.LastIndexOf(';');
				int firsteq = segment.LastIndexOf('=');

				// Requires a ";name=value" part; segments without one are mailbox path text.
				if (firstdelim != -1 && firsteq > firstdelim)
				{
					string paramName = segment.Substring(firstdelim + 1, firsteq - firstdelim - 1);
					string pvalue = segment.Substring(firsteq + 1).TrimEnd('/');

					if (String.Compare(paramName, "UIDVALIDITY",
						StringComparison.InvariantCultureIgnoreCase) == 0)
					{
						// UIDVALIDITY trails the mailbox name, e.g. "INBOX;UIDVALIDITY=385759045/"
						// gives mailbox "INBOX/" and uidValidity 385759045.
						builder.Append(
							Uri.UnescapeDataString(
								segment.Substring(0, firstdelim)
							)
						);
						builder.Append('/');

						// Throws FormatException or OverflowException on a value that is not a
						// 32-bit unsigned number.
						this.uidValidity = UInt32.Parse(pvalue,
							CultureInfo.InvariantCulture);
					}
					else if (firstdelim == 0)
					{
						if (String.Compare(paramName, "UID",
							StringComparison.InvariantCultureIgnoreCase) == 0)
						{
							this.uid = UInt32.Parse(pvalue,
								CultureInfo.InvariantCulture);
						}
						else if (String.Compare(paramName, "SECTION",
							StringComparison.InvariantCultureIgnoreCase) == 0)
						{
							this.section = pvalue;
						}
						else if (String.Compare(paramName, "PARTIAL",
							StringComparison.InvariantCultureIgnoreCase) == 0)
						{
							this.partial = pvalue;
						}
					}
					else
					{
						// A parameter in the middle of a name that is not UIDVALIDITY stays as
						// part of the mailbox name.
						builder.Append(Uri.UnescapeDataString(segment));
					}
				}
				else
				{
					builder.Append(Uri.UnescapeDataString(segment));
				}
			}
			// Includes the leading "/" segment and trailing separators from the path.
			this.mailbox = builder.ToString();
		}

		/// <summary>
		/// Gets mailbox name.
		/// </summary>
		public string Mailbox
		{
			get { return this.mailbox; }
		}

		/// <summary>
		/// Gets UID validity.
		/// </summary>
		public uint UidValidity
		{
			get { return this.uidValidity; }
		}

		/// <summary>
		/// Gets message UID.
		/// </summary>
		public uint Uid
		{
			get { return this.uid; }
		}

		/// <summary>
		/// Gets message section.
		/// </summary>
		public string Section
		{
			get { return this.section; }
		}


		/// <summary>
		/// Mailbox name.
		/// </summary>
		private string mailbox;
		
		/// <summary>
		/// UID validity.
		/// </summary>
		private uint uidValidity;

		/// <summary>
		/// Message UID.
		/// </summary>
		private uint uid;

		/// <summary>
		/// Message section.
		/// </summary>
		private string section;

		/// <summary>
		/// Message partial section.
		/// </summary>
		private string partial;
	}
}
