using System;

namespace MailClient.Mail
{
	/// <summary>
	/// A message or content id as a header writes it ("&lt;id@host&gt;"); <see cref="Id"/> is the id
	/// without the angle brackets.
	/// </summary>
	public class MessageId
	{
		private readonly string id;

		public MessageId(string value)
		{
			if (value == null)
				return;
			value = value.Trim();
			int start = value.IndexOf('<');
			if (start >= 0)
			{
				int end = value.IndexOf('>', start + 1);
				value = end < 0 ? value.Substring(start + 1) : value.Substring(start + 1, end - start - 1);
			}
			value = value.Trim();
			if (value.Length > 0)
				this.id = value;
		}

		/// <summary>
		/// Null when the value holds no id.
		/// </summary>
		public string Id
		{
			get { return this.id; }
		}

		public override string ToString()
		{
			return this.id == null ? String.Empty : "<" + this.id + ">";
		}
	}
}
