/*
 * A serializable snapshot of a mail item. It holds the received date, flags and type, a
 * CategoryList built from the item's categories, and the whole message read as bytes from a
 * MailView stream. The parameterless constructor sets no fields, so MailData and Categories stay
 * null and the date, flags and type keep their defaults.
 */
using System;
using System.IO;

using MailClient.Storage.Application.Mail;
using MailClient.Categories;
using MailClient.Storage;
using MailClient.Utils;
using MailClient.Mail;

namespace MailClient.UI.Mail
{
    [Serializable()]
    public class SerializableMailItem
    {
        private Byte[] mailData;
        private DateTime receivedDate;
        private MailFlags flags;
        private MailType type;
        private CategoryList categories;
        
        public byte[] MailData
        {
            get { return mailData; }
        }

        public DateTime ReceivedDate
        {
            get { return receivedDate; }
        }

        public MailFlags Flags
        {
            get { return flags; }
        }

        public MailType Type
        {
            get { return type; }
        }

        public CategoryList Categories
        {
            get { return categories; }
        }        

        public SerializableMailItem()
        {
        }
         
        public SerializableMailItem(MailItem mailItem)
        {
            this.receivedDate = mailItem.ReceivedDate;
            this.flags = mailItem.Flags;
            this.type = mailItem.Type;
            this.categories = new CategoryList(mailItem.Categories);
            using (MemoryStream ms = new MemoryStream())
            {
                using (Stream src = new MailView(mailItem).Stream)
                {
                    // The whole stream is copied into memory as one byte array, so memory use
                    // matches the message size. The using blocks dispose both streams even if
                    // copying throws.
                    Utils.Utils.CopyStream(src, ms);
                    this.mailData = ms.ToArray();
                }
                
            }
        }
    }
}
