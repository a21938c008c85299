using System.IO;
using Microsoft.ConsultingServices.HtmlEditor;
using Xunit;

namespace MailClient.Tests.Shell
{
	/// <summary>
	/// The rules the start and the compose window rest on: what a command line asks for, and the
	/// body editor's way between HTML and text.
	/// </summary>
	public class StartupTests
	{
		[Fact]
		public void TheCommandLineNamesAProfileAMailtoOrAMessageFile()
		{
			Startup mailto = new Startup(new[] { "--profile", "/tmp/profile a", "mailto:bob@example.org?subject=Hi" });
			Assert.Equal("/tmp/profile a", mailto.ProfilePath);
			Assert.Equal("mailto:bob@example.org?subject=Hi", mailto.MailTo);
			Assert.Null(mailto.MessageFile);
			Assert.False(mailto.RequestsNewWindow);

			Startup file = new Startup(new[] { "--profile=/tmp/p", "letter.eml" });
			Assert.Equal("/tmp/p", file.ProfilePath);
			Assert.Equal(Path.GetFullPath("letter.eml"), file.MessageFile);

			Assert.True(new Startup(new string[0]).RequestsNewWindow);
		}

		[Fact]
		public void TheBodyEditorShowsHtmlAsTextAndGivesItsTextBackAsHtml()
		{
			using (var editor = new Microsoft.ConsultingServices.HtmlEditor.HtmlEditorControl())
			{
				editor.InnerHtml = "<html><head><title>T</title><style>p { color: red }</style></head>\r\n<body><p>One &amp;\r\n  two</p><div>three<br>four</div></body></html>";
				Assert.Equal("One & two\r\nthree\r\nfour", editor.InnerText);

				editor.InnerText = "a < b\r\n\r\nc";
				Assert.Equal("a &lt; b<br>\r\n<br>\r\nc", editor.InnerHtml);
			}
		}
	}
}
