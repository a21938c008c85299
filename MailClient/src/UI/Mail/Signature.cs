/*
 * Holds a named signature. Its Name and Body setters write the new value to the Signatures row
 * with the matching id before they change the field. PlainTextBody turns the stored body into
 * plain text. EmbeddedBody returns the body unchanged.
 */
using System;
using System.Windows.Forms;
using MailClient.Mail;
using MailClient.Db;
using MailClient.Updater;
using MailClient.Utils;
using System.Web;

namespace MailClient.UI.Mail
{
    public class Signature
    {
        int     id;
        string  name;
        string  body;

        public int ID
        {
            get
            {
                return id;
            }


            set
            {
                // The id can be assigned only while it is still 0. Any later set is silently
                // ignored.
                if (id == 0)
                {
                    id = value;
                }
            }
        }

        public string Name
        {
            get
            {
                return name;
            }


            set
            {
                // The database is written first, so if the update throws, the in-memory name keeps
                // its old value.
                Database.Instance.Update("Signatures", new DatabaseParameter("id", id),
                    new DatabaseParameter("name", value));

                name = value;
            }
        }

        public string Body
        {
            get
            {
                return body;
            }


            set
            {
                Database.Instance.Update("Signatures", new DatabaseParameter("id", id),
                    new DatabaseParameter("body", value));

                body = value;
            }
        }

        public string PlainTextBody
        {
            get
            {
                // The body fragment is wrapped in a body element before MakePlainText converts it.
                return Text.MakePlainText("<body>" + body + "</body>");
            }
        }

        public Signature(Int32 id, string name, string body)
        {
            this.id = id;
            this.name = name; 
            this.body = body;
        }

        public override string ToString()
        {
            return name;
        }

        public String EmbeddedBody
        {
            get
            {
                return body;
            }
        }

    }
}
