/*
 * Returns logical lines from UTF-8 text by joining each line with the lines after it that start
 * with a space or tab, and skips empty lines.
 */
using System.IO;
using System.Text;

namespace MailClient.iCalendar
{
	public sealed class CalendarStreamReader : StreamReader
	{
		public CalendarStreamReader(Stream stream) : base(stream, Encoding.UTF8)
		{

		}

		/// <summary>
		/// Holds the line read ahead past the previous logical line, so the next call starts from
		/// it instead of the stream.
		/// </summary>
		string bufferedLine;

		public override string ReadLine() 
		{
			string line;
			StringBuilder sb = new StringBuilder();
			if (bufferedLine != null)
			{
				line = bufferedLine;
				bufferedLine = null;
			}
			else
			{
				// skip empty lines
				do
					line = base.ReadLine();
				while (line != null && line.Length == 0);
			}
			while (true)
			{				
				if (line == null) 
				{
					if (sb.Length == 0)
						return null; // NO text at all, EOF
					else
						break;
				}
				sb.Append(line);
				// do look ahead
				do
					bufferedLine = base.ReadLine();
				while (bufferedLine != null && bufferedLine.Length == 0);
				if (bufferedLine == null)
					line = bufferedLine;
				else
				{
					// A leading space or tab marks a folded continuation. Only that one character
					// is dropped, so "AB" followed by " C" gives "ABC".
					if (bufferedLine.Length > 0 && (bufferedLine[0] == ' ' || bufferedLine[0] == '\t'))
						line = bufferedLine.Substring(1);
					else
						break;
				}
			}

			return sb.ToString();
		}

	}

}
