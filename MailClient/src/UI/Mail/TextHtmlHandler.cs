/*
 * Passes the HTML part through unchanged. Its content type and stream are read from the part each
 * time they are asked for, and the fixed score of 1.0 outranks plain text's 0.5 in a
 * multipart/alternative.
 */
using System.IO;
using MailClient.Mail;

namespace MailClient.UI.Mail
{
    /// <summary>
    /// Shows an HTML part as it is; it is preferred to every other alternative.
    /// </summary>
    public class TextHtmlHandler : IDisplayHandler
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
                get { return 1.0; }
            }

            public string ContentType
            {
                get { return part.ContentType.ToString(); }
            }

            public Stream ContentStream
            {
                get { return part.ContentStream; }
            }
        }

        /// <summary>
        /// A new wrapper is made per call; nothing is buffered or converted.
        /// </summary>
        public IDisplayInformation GetDisplayInformation(IMimePart part)
        {
            return new DisplayInformation(part);
        }
    }
}
