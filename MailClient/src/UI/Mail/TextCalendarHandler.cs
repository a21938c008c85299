/*
 * Supplies display information for a MIME part. GetDisplayInformation wraps the part in a private
 * DisplayInformation, which reports an HTML UTF-8 content type, an alternative score of 0.5 and a
 * content stream built on each read.
 */
using System.IO;
using System.Text;

using MailClient;
using MailClient.Mail;
using MailClient.Net.Parsers;

namespace MailClient.UI.Mail
{
    public class TextCalendarHandler : IDisplayHandler
    {
        private class DisplayInformation : IDisplayInformation
        {
            IMimePart part;

            public DisplayInformation(IMimePart part)
            {
                this.part = part;
            }

            public double AlternativeScore { get { return 0.5; } }

            public string ContentType { get { return "text/html; charset=utf-8"; } }

            public Stream ContentStream
            {
                get
                {
                    // Each read creates a new MemoryStream, so every caller gets its own stream
                    // starting at position zero.
                    StringBuilder sb = new StringBuilder();
                    return new MemoryStream((new UTF8Encoding()).GetBytes(sb.ToString()));
                }
            }
        }

        /// <summary>
        /// Gets the display information.
        /// </summary>
        /// <value>The display information.</value>
        public IDisplayInformation GetDisplayInformation(IMimePart part)
        {
            return new DisplayInformation(part);
        }
    }
}
