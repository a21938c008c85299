using System;
using System.IO;
using System.Text;

namespace MailClient.Imap.Base
{
	/// <summary>
	/// A quoted string: written with '"' and '\' escaped, read back without them.
	/// </summary>
	public sealed class QuotedParameter : SpecialParameter
	{
		private readonly string value;

		public QuotedParameter(string value)
		{
			this.value = value ?? string.Empty;
		}

		public override string ToString()
		{
			return this.value;
		}

		/// <summary>
		/// Not traced: LOGIN passes the password as a quoted string.
		/// </summary>
		public override bool Output(TextWriter wrStream, Command command)
		{
			wrStream.Write('"' + this.value.Replace("\\", "\\\\").Replace("\"", "\\\"") + '"');
			return true;
		}

		public override void Literal(TextWriter wrStream, string line)
		{
		}

		/// <summary>
		/// Reads the quoted string at the start of input; input keeps what follows it. Returns
		/// null when input does not start with a quoted string.
		/// </summary>
		public static QuotedParameter FromStream(UnbufferedTextReader rdStream, ref string input)
		{
			int inputOffset = 0;
			QuotedParameter parameter = FromStream(rdStream, ref input, ref inputOffset);
			if (parameter != null)
				input = input.Substring(inputOffset);
			return parameter;
		}

		/// <summary>
		/// Reads the quoted string at inputOffset and moves the offset past its closing quote.
		/// Returns null, leaving the offset, when there is none there.
		/// </summary>
		public static QuotedParameter FromStream(UnbufferedTextReader rdStream, ref string input, ref int inputOffset)
		{
			if (inputOffset >= input.Length || input[inputOffset] != '"')
				return null;

			StringBuilder value = new StringBuilder();
			for (int i = inputOffset + 1; i < input.Length; i++)
			{
				if (input[i] == '\\' && i + 1 < input.Length)
				{
					value.Append(input[++i]);
				}
				else if (input[i] == '"')
				{
					inputOffset = i + 1;
					return new QuotedParameter(value.ToString());
				}
				else
				{
					value.Append(input[i]);
				}
			}
			return null;
		}
	}
}
