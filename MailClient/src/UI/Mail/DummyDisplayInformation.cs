using System.IO;

namespace MailClient.UI.Mail
{
    /// <summary>
    /// Nothing to show: an empty page with a score of 0.
    /// </summary>
    public class DummyDisplayInformation : IDisplayInformation
    {
        public double AlternativeScore
        {
            get { return 0; }
        }

        public string ContentType
        {
            get { return "text/html; charset=utf-8"; }
        }

        public Stream ContentStream
        {
            get { return new MemoryStream(new byte[0], false); }
        }
    }
}
