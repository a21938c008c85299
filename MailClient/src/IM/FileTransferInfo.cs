/*
 * Record of a file transfer tied to the IM contact it comes from. It holds the time, transfer
 * type, file name, description and a payload. Every field is readonly, is set once in the
 * constructor, and is exposed through a getter.
 */
using System;
using MailClient.Contact;

namespace MailClient.IM
{
    public class FileTransferInfo
    {
        private readonly IContactIM from;
	    private readonly DateTime date;
        private readonly FileTransferType type;
        private readonly string fileName;
        private readonly string description;
        /// <summary>
        /// Data is a plain object; the constructor stores the reference it is given without copying
        /// it.
        /// </summary>
        private readonly object data;

        public IContactIM From { get { return from; } }
        public DateTime Date { get { return date; } }
        public FileTransferType Type { get { return type; } }
        public string FileName { get { return fileName; } }
        public string Description { get { return description; } }
        public object Data { get { return data; } }

        /// <summary>
        /// No argument is checked, so a null contact, name or payload passes through to the getters
        /// unchanged.
        /// </summary>
        public FileTransferInfo(IContactIM contactIM, DateTime date, FileTransferType type, string filename, string description, object data)
        {
            this.from = contactIM;
            this.date = date;
            this.type = type;
            this.fileName = filename;
            this.description = description;
            this.data = data;
        }
    }
}
