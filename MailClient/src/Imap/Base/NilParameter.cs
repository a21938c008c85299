using System.Diagnostics;
using System.IO;
using MailClient.Utils;

namespace MailClient.Imap.Base
{
	/// <summary>
	/// Represents the IMAP NIL atom. It writes the literal token NIL, while ToString yields an
	/// empty string.
	/// </summary>
	public sealed class NilParameter : SpecialParameter
	{
		public override string ToString()
		{
			return "";
		}

		public override bool Output(TextWriter wrStream, Command command)
		{
			Trace.Write("NIL");
			wrStream.Write("NIL");
			return true;
		}

		public override void Literal(TextWriter wrStream, string line)
		{
		}

		/// <summary> Read the parameter from the stream</summary>
		/// <param name="rdStream">Stream from which the Parameter will be read</param>
		/// <param name="input"><c>ref</c> input string loaded from the stream</param>
		/// <returns>Instance of NilParameter</returns>
		public static NilParameter FromStream(UnbufferedTextReader rdStream, ref string input)
		{
			// The match is case-sensitive and consumes exactly three characters. A leading "NILX"
			// would still match and leave "X" in input.
			if (input.StartsWith("NIL"))
			{
				input = input.Remove(0, 3);
				return new NilParameter();
			}
			else
				return null;
		}
	}
}
