using System;
using System.IO;
using System.Net;
using System.Text;
using MailClient.Mail;

namespace MailClient.UI.Mail
{
    /// <summary>
    /// Shows a plain-text part as an HTML page: the text escaped, its line breaks and spaces
    /// kept. It scores below HTML, so an HTML alternative is preferred.
    /// </summary>
    public class TextPlainHandler : IDisplayHandler
    {
        private class DisplayInformation : IDisplayInformation
        {
            private readonly IMimePart part;

            public DisplayInformation(IMimePart part)
            {
                this.part = part;
            }

            public double AlternativeScore
            {
                get { return 0.5; }
            }

            public string ContentType
            {
                get { return "text/html; charset=utf-8"; }
            }

            public Stream ContentStream
            {
                get
                {
                    byte[] content;
                    using (Stream stream = part.ContentStream)
                    using (MemoryStream buffer = new MemoryStream())
                    {
                        stream.CopyTo(buffer);
                        content = buffer.ToArray();
                    }
                    string text = CharsetEncoding.GetEncoding(part.ContentType.CharSet, content).GetString(content);
                    return new MemoryStream(Encoding.UTF8.GetBytes(ToHtml(text)), false);
                }
            }
        }

        public IDisplayInformation GetDisplayInformation(IMimePart part)
        {
            return new DisplayInformation(part);
        }

        /// <summary>
        /// The page that shows the text: escaped, in a block that keeps line breaks and runs of
        /// spaces but wraps long lines.
        /// </summary>
        internal static string ToHtml(string text)
        {
            return "<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\"></head><body>"
                + "<pre style=\"white-space: pre-wrap; word-wrap: break-word; font-family: inherit\">"
                + WebUtility.HtmlEncode(text)
                + "</pre></body></html>";
        }
    }
}
