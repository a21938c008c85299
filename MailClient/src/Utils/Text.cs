using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace MailClient.Utils
{
	/// <summary>
	/// Text helpers: HTML to plain text and file sizes for display.
	/// </summary>
	public static class Text
	{
		private static readonly Regex hiddenElements = new Regex(@"<(head|script|style|title)\b[^>]*>.*?</\1\s*>|<!--.*?-->", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);
		private static readonly Regex lineBreakTags = new Regex(@"<br\b[^>]*>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
		private static readonly Regex blockTags = new Regex(@"</?(div|tr|li|ul|ol|dl|dt|dd)\b[^>]*>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
		private static readonly Regex paragraphTags = new Regex(@"</?(p|table|h[1-6]|blockquote|pre|hr)\b[^>]*>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
		private static readonly Regex cellTags = new Regex(@"</t[dh]\s*>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
		private static readonly Regex tags = new Regex(@"<[^>]*>", RegexOptions.Compiled);
		private static readonly Regex spaces = new Regex(@"[ \t\r\n\f]+", RegexOptions.Compiled);

		private const char lineBreak = '\u0001';
		private const char blockBreak = '\u0002';
		private const char paragraphBreak = '\u0003';
		private const char cellBreak = '\u0004';

		/// <summary>
		/// Turns an HTML document or fragment into plain text: the head, scripts, styles and
		/// comments are dropped, a line break ends a line, a block (div, list item, table row)
		/// starts on a new line, a paragraph (p, heading, table, quote) is set off by a blank
		/// line, table cells are separated by a tab, the remaining tags are removed and entities
		/// decoded. Runs of white space become one space.
		/// </summary>
		public static string MakePlainText(string html)
		{
			if (string.IsNullOrEmpty(html))
			{
				return string.Empty;
			}
			string text = hiddenElements.Replace(html, string.Empty);
			// Source line breaks are white space in HTML. The markers put in for the lines wanted
			// survive the collapsing of white space.
			text = spaces.Replace(text, " ");
			text = lineBreakTags.Replace(text, lineBreak.ToString());
			text = blockTags.Replace(text, blockBreak.ToString());
			text = paragraphTags.Replace(text, paragraphBreak.ToString());
			text = cellTags.Replace(text, cellBreak.ToString());
			text = tags.Replace(text, string.Empty);
			text = spaces.Replace(HttpUtility.HtmlDecode(text).Replace('\u00a0', ' '), " ");

			StringBuilder result = new StringBuilder(text.Length);
			foreach (char c in text)
			{
				switch (c)
				{
					case lineBreak:
						trimEnd(result, true);
						result.Append('\n');
						break;
					case blockBreak:
						trimEnd(result, true);
						if (result.Length > 0 && result[result.Length - 1] != '\n')
						{
							result.Append('\n');
						}
						break;
					case paragraphBreak:
						trimEnd(result, true);
						while (result.Length > 0 && !endsWithBlankLine(result))
						{
							result.Append('\n');
						}
						break;
					case cellBreak:
						trimEnd(result, false);
						result.Append('\t');
						break;
					case ' ':
						// A space at the start of a line or after a cell is dropped.
						if (result.Length > 0 && result[result.Length - 1] != '\n' && result[result.Length - 1] != '\t')
						{
							result.Append(' ');
						}
						break;
					default:
						result.Append(c);
						break;
				}
			}
			return result.ToString().Trim(' ', '\n', '\t').Replace("\n", Environment.NewLine);
		}

		/// <summary>
		/// Removes the spaces, and with <paramref name="tabs"/> also the cell tabs, that end the
		/// text.
		/// </summary>
		private static void trimEnd(StringBuilder text, bool tabs)
		{
			while (text.Length > 0 && (text[text.Length - 1] == ' ' || (tabs && text[text.Length - 1] == '\t')))
			{
				text.Length--;
			}
		}

		private static bool endsWithBlankLine(StringBuilder text)
		{
			return text.Length >= 2 && text[text.Length - 1] == '\n' && text[text.Length - 2] == '\n';
		}

		/// <summary>
		/// Formats a size in bytes for display: "512 B", "1.5 KB", "12 MB", "1.2 GB".
		/// </summary>
		public static string SizeToString(long size)
		{
			string[] units = { "B", "KB", "MB", "GB", "TB" };
			double value = size;
			int unit = 0;
			while (Math.Abs(value) >= 1024 && unit < units.Length - 1)
			{
				value /= 1024;
				unit++;
			}
			string format = unit == 0 || value >= 10 ? "0" : "0.#";
			return value.ToString(format, CultureInfo.CurrentCulture) + " " + units[unit];
		}
	}
}
