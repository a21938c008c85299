/*
 * Parses the body of an IMAP STATUS response into a mailbox name and a table of status items. The
 * name may be quoted, a literal read from the stream, or a bare word ending at the first space. It
 * is decoded through WTF7Encoding. The parenthesised list after it is read as alternating keys and
 * values.
 */
using System;
using System.Collections.Generic;
using System.Text;

using MailClient.Common;
using MailClient.Utils;

namespace MailClient.Imap.Base
{
	public sealed class StatusNotification: Notification
	{
		private readonly string name;
		public string Name => name;

	    public IDictionary<string, string> Statuses => statuses;

	    private Dictionary<string, string> statuses = new Dictionary<string, string>();

		public StatusNotification(string line, UnbufferedTextReader reader)
			: base("STATUS")
		{
			int position = 0;
			byte[] nameBytes;

			// A leading quote marks a quoted name, and a leading brace marks a literal. Anything
			// else is a bare word up to the next space.
			if (line[position] == '"')
			{
				name = QuotedParameter.FromStream(reader, ref line, ref position).ToString();
				nameBytes = Encoding.UTF8.GetBytes(name);
			}
			else if (line[position] == '{')
			{
				nameBytes = LiteralParameter.FromStream(reader, ref line);
			}
			else
			{
				int spaceIndex = line.IndexOf(' ', position);
				// With no space after a bare word, the whole line is treated as having no name and
				// no status list, so Statuses stays empty.
				if (spaceIndex == -1)
				{
					name = string.Empty;
					return;
				}
				name = line.Substring(position, spaceIndex - position);
				nameBytes = Encoding.UTF8.GetBytes(name);
				position = spaceIndex;
			}

			// Trailing NUL characters left by the decoding are trimmed from the name.
			name = new WTF7Encoding().GetString(nameBytes).TrimEnd('\0');
			// Steps over the single space between the name and the parenthesised list.
			position++;

			ListParameter parameters = ListParameter.FromStream(reader, ref line, ref position);
			if (parameters != null)
			{
				object key = null;
				foreach (object value in parameters)
				{
					// Items pair up in order, so (MESSAGES 3 UNSEEN 1) gives MESSAGES=3 and
					// UNSEEN=1. An odd last key is dropped, and Dictionary.Add throws on a
					// repeated key.
					if (key == null)
					{
						key = value;
					}
					else
					{
						statuses.Add(key.ToString(), value.ToString());
						key = null;
					}
				}
			}
		}
	}
}
