using System;
using System.Drawing;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Microsoft.ConsultingServices.HtmlEditor
{
	/// <summary>
	/// The editor of a message body. There is no MSHTML to edit HTML in place here, so the body is
	/// edited as text in a text box: HTML given to the editor is shown as its text (a line break
	/// for each line, paragraph and block) and the editor hands its text back as HTML, each line
	/// ended by a &lt;br&gt;. The body's font and background colour are the text box's.
	/// </summary>
	public class HtmlEditorControl : UserControl
	{
		private static readonly Regex hiddenElements = new Regex(@"<(head|style|script|title)\b[^>]*>.*?</\1\s*>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
		private static readonly Regex lineBreaks = new Regex(@"<br\b[^>]*>|</(p|div|li|tr|h[1-6]|blockquote|pre)\s*>", RegexOptions.IgnoreCase);
		private static readonly Regex tags = new Regex(@"<!--.*?-->|<[^>]*>", RegexOptions.Singleline);
		private static readonly Regex whiteSpace = new Regex(@"[ \t\r\n]+");

		private readonly TextBox textBox;
		private HtmlFontProperty bodyFont;
		private string bodyBackgroundImage = String.Empty;

		public HtmlEditorControl()
		{
			textBox = new TextBox();
			textBox.Multiline = true;
			textBox.AcceptsReturn = true;
			textBox.AcceptsTab = true;
			textBox.WordWrap = true;
			textBox.ScrollBars = ScrollBars.Vertical;
			textBox.BorderStyle = BorderStyle.None;
			textBox.Dock = DockStyle.Fill;
			textBox.TextChanged += delegate { OnTextChanged(EventArgs.Empty); };
			Controls.Add(textBox);
		}

		/// <summary>
		/// The body as HTML.
		/// </summary>
		public string InnerHtml
		{
			get { return TextToHtml(textBox.Text); }
			set { textBox.Text = HtmlToText(value); }
		}

		/// <summary>
		/// The body as text.
		/// </summary>
		public string InnerText
		{
			get { return textBox.Text; }
			set { textBox.Text = value ?? String.Empty; }
		}

		public override string Text
		{
			get { return textBox.Text; }
			set { textBox.Text = value ?? String.Empty; }
		}

		public bool ReadOnly
		{
			get { return textBox.ReadOnly; }
			set { textBox.ReadOnly = value; }
		}

		public Color BodyBackColor
		{
			get { return textBox.BackColor; }
			set { textBox.BackColor = value; }
		}

		/// <summary>
		/// The URL of the body's background picture; kept with the body, not drawn by the text box.
		/// </summary>
		public string BodyBackgroundImage
		{
			get { return bodyBackgroundImage; }
			set { bodyBackgroundImage = value ?? String.Empty; }
		}

		public HtmlFontProperty BodyFont
		{
			get { return bodyFont; }
			set
			{
				bodyFont = value;
				FontStyle style = (value.Bold ? FontStyle.Bold : FontStyle.Regular) | (value.Italic ? FontStyle.Italic : FontStyle.Regular) | (value.Underline ? FontStyle.Underline : FontStyle.Regular);
				textBox.Font = new Font(String.IsNullOrEmpty(value.Name) ? Font.FontFamily.Name : value.Name, value.Points, style);
			}
		}

		/// <summary>
		/// The browser object that MSHTML would give; there is none here.
		/// </summary>
		public object ActiveXInstance
		{
			get { return null; }
		}

		/// <summary>
		/// Each line of the text, HTML-encoded and ended by a line break.
		/// </summary>
		public static string TextToHtml(string text)
		{
			StringBuilder html = new StringBuilder();
			string[] lines = (text ?? String.Empty).Replace("\r\n", "\n").Split('\n');
			for (int i = 0; i < lines.Length; i++)
			{
				html.Append(WebUtility.HtmlEncode(lines[i]));
				if (i < lines.Length - 1)
					html.Append("<br>\r\n");
			}
			return html.ToString();
		}

		/// <summary>
		/// The text of HTML: head, scripts and styles left out, white space folded, a line break for
		/// each &lt;br&gt; and each end of a paragraph or block, entities decoded.
		/// </summary>
		public static string HtmlToText(string html)
		{
			if (String.IsNullOrEmpty(html))
				return String.Empty;

			string text = hiddenElements.Replace(html, String.Empty);
			text = whiteSpace.Replace(text, " ");
			text = lineBreaks.Replace(text, "\n");
			text = tags.Replace(text, String.Empty);
			text = WebUtility.HtmlDecode(text);
			StringBuilder result = new StringBuilder();
			foreach (string line in text.Split('\n'))
			{
				if (result.Length > 0)
					result.Append("\r\n");
				result.Append(line.Trim(' '));
			}
			return result.ToString().TrimEnd();
		}
	}
}
