using MailClient.Mail;
using MailClient.Mail.Streams;
using MailClient.Storage;
using System.IO;

namespace MailClient.Imap.Base
{
    public class AppendCommand : Command
    {
        /// <summary>
        /// Append specified stream to mailbox.
        /// </summary>
        /// <param name="folderName">Destination folder name.</param>
        /// <param name="flags">Message flags.</param>
        /// <param name="rawStream">Imap interpretable stream.</param>
        public AppendCommand(string folderName, string flags, Stream rawStream)
            : base("APPEND", 
                new FolderNameParameter(folderName), "(" + flags + ")", new LiteralParameter(rawStream))
        { }

        /// <summary>
        /// Append specified stream to mailbox.
        /// </summary>
        /// <param name="folderName">Destination folder name</param>
        /// <param name="flags">Mail flags.</param>
        /// <param name="mailStream">Mail data stream.</param>
        public AppendCommand(string folderName, MailFlags flags, MailType type,
            Stream mailStream) : this(folderName, ImapFlags.FromMailFlags(flags, type), 
            mailStream)
        { }

        /// <summary>
        /// Append mail interface to mailbox.
        /// </summary>
        /// <param name="folderName">Destination folder name.</param>
        /// <param name="flags">Message flags.</param>
        /// <param name="mailStructure">Message data.</param>
        public AppendCommand(string folderName, MailFlags flags, MailType type,
            IMimePart mailStructure) : this(folderName, ImapFlags.FromMailFlags(flags, type), 
            PrepareRawStream(mailStructure))
        { }

        /// <summary>
        /// Insert specified mail into destination folder on server.
        /// </summary>
        /// <param name="folderName">Destination folder name.</param>
        /// <param name="flags">List of message flags.</param>
        /// <param name="mail">Mail entity instance to insert in.</param>
        public AppendCommand(string folderName, MailFlags flags, MailType type, IMail mail)
            : this(folderName, flags, type, mail.MimeStructure)
        { }

        /// <summary>
        /// Prepares raw stream with the help of MIME structure.
        /// </summary>
        /// <param name="mailStructure">MIME structure, which holds mail data.</param>
        /// <returns>Aggregated memory stream.</returns>
        protected static Stream PrepareRawStream(IMimePart mailStructure)
        {
            AggregatedStream result = new AggregatedStream();

            result.AddStream(mailStructure.HeaderStream);
            // CRLF between the header block and the body, so the server sees where the headers
            // end.
            result.AddStream(new MemoryStream(new byte[] { 0XD, 0XA }));
            result.AddStream(mailStructure.EncodedStream);
            // Adds a trailing CRLF after the encoded body.
            result.AddStream(new MemoryStream(new byte[] { 0XD, 0XA }));

            return result;
        }
    }
}
