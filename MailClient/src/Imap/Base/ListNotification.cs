/*
 * Parses one folder line of a LIST, LSUB or XLIST response from left to right, moving a shared
 * position through the line. The parenthesised attributes are OR-ed into flags, then comes the
 * quoted delimiter or NIL, then the name. The name may be quoted, may be a literal fetched through
 * the reader, or may be the bare rest of the line. Its bytes are decoded with WTF7Encoding.
 */
using System;
using System.Text;

namespace MailClient.Imap.Base
{
	/// <summary>
	/// One folder of a LIST, LSUB or XLIST response: its attributes, hierarchy delimiter and
	/// (decoded) name.
	/// </summary>
	public sealed class ListNotification : Notification
	{
		private readonly ListResponseFlags flags;
		private readonly char delimiter;
		private readonly string name;

		public ListNotification(string keyword, string line, UnbufferedTextReader reader)
			: base(keyword)
		{
			int position = 0;
			ListParameter attributes = ListParameter.FromStream(reader, ref line, ref position);
			if (attributes != null)
			{
				foreach (object attribute in attributes)
					this.flags |= FlagFromAttribute(attribute.ToString());
			}
			// Steps over the space between the attribute list and the delimiter.
			position++;

			QuotedParameter quotedDelimiter = QuotedParameter.FromStream(reader, ref line, ref position);
			if (quotedDelimiter != null)
			{
				// An empty quoted delimiter gives '\0', the same value a NIL delimiter leaves.
				this.delimiter = quotedDelimiter.ToString().Length > 0 ? quotedDelimiter.ToString()[0] : '\0';
			}
			else
			{
				// NIL: a flat namespace.
				position += "NIL".Length;
			}
			// Steps over the space before the name.
			position++;

			byte[] nameBytes;
			if (position < line.Length && line[position] == '"')
			{
				nameBytes = Encoding.UTF8.GetBytes(QuotedParameter.FromStream(reader, ref line, ref position).ToString());
			}
			else if (position < line.Length && line[position] == '{')
			{
				// The literal parser takes no position, so the line is cut to start at the '{'.
				line = line.Substring(position);
				nameBytes = LiteralParameter.FromStream(reader, ref line);
			}
			else
			{
				// A bare name is the rest of the line; when position is past the end, the name is
				// empty.
				nameBytes = Encoding.UTF8.GetBytes(position < line.Length ? line.Substring(position) : string.Empty);
			}
			this.name = new WTF7Encoding().GetString(nameBytes);
		}

		public ListResponseFlags Flags
		{
			get { return this.flags; }
		}

		public char Delimiter
		{
			get { return this.delimiter; }
		}

		public string Name
		{
			get { return this.name; }
		}

		private static ListResponseFlags FlagFromAttribute(string attribute)
		{
			// Matching ignores case; an unknown attribute returns 0 and so adds no flag.
			switch (attribute.ToUpperInvariant())
			{
				case "\\NOINFERIORS": return ListResponseFlags.NoInferiors;
				case "\\NOSELECT": return ListResponseFlags.NoSelect;
				case "\\MARKED": return ListResponseFlags.Marked;
				case "\\UNMARKED": return ListResponseFlags.Unmarked;
				case "\\HASCHILDREN": return ListResponseFlags.HasChildren;
				case "\\HASNOCHILDREN": return ListResponseFlags.HasNoChildren;
				case "\\NONEXISTENT": return ListResponseFlags.NonExistant;
				case "\\INBOX": return ListResponseFlags.Inbox;
				case "\\DRAFTS": return ListResponseFlags.Drafts;
				case "\\TRASH": return ListResponseFlags.Trash;
				case "\\SENT": return ListResponseFlags.Sent;
				// Both spellings map to the same flag, as do the pairs below.
				case "\\JUNK":
				case "\\SPAM": return ListResponseFlags.Spam;
				case "\\FLAGGED":
				case "\\STARRED": return ListResponseFlags.Starred;
				case "\\ALL":
				case "\\ALLMAIL": return ListResponseFlags.AllMail;
			}
			return 0;
		}
	}
}
