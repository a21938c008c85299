/*
 * Checks Text.MakePlainText. It drops head content, script and comments, collapses runs of
 * whitespace and decodes entities. Block elements and br start new lines, and each table row
 * becomes one line of tab-separated cells. A bare fragment works too, and null gives an empty
 * string.
 */
using System;
using MailClient.Utils;
using Xunit;

namespace MailClient.Tests.Foundation
{
    public class TextTests
    {
        [Fact]
        public void MakePlainTextKeepsTheTextAndItsLayout()
        {
            string html = "<html><head><title>Hidden</title><style>p { color: red }</style></head>"
                + "<body><p>Dear  <b>Ann</b>,\r\n  the report&nbsp;is &lt;ready&gt; &amp; sent.</p>"
                + "<script>alert('x')</script><!-- note -->"
                + "<div>Line one<br>Line two</div>"
                + "<table><tr><td>Name</td><td>Size</td></tr><tr><td>a.txt</td><td>2 KB</td></tr></table>"
                + "<p>Regards</p></body></html>";

            // Paragraphs, the div and the table are set off by an empty line, while br gives only
            // a line break.
            string expected = string.Join(Environment.NewLine, new[]
            {
                "Dear Ann, the report is <ready> & sent.",
                "",
                "Line one",
                "Line two",
                "",
                "Name\tSize",
                "a.txt\t2 KB",
                "",
                "Regards"
            });
            Assert.Equal(expected, Text.MakePlainText(html));
        }

        [Fact]
        public void MakePlainTextOfAFragmentOrNothing()
        {
            Assert.Equal("Best wishes," + Environment.NewLine + "Bob", Text.MakePlainText("<body>Best wishes,<br/> Bob</body>"));
            Assert.Equal(string.Empty, Text.MakePlainText(null));
        }
    }
}
