/*
 * Turns a FETCH response into a name-to-value dictionary. It parses the parenthesized list that
 * starts at the first '(' and walks it in pairs: each item in an even position becomes a key and
 * the item after it becomes that key's value.
 */
using System;
using System.Collections.Generic;

using MailClient.Utils;

namespace MailClient.Imap.Base
{
    public sealed class FetchNotification : MessageNumberNotification
    {
        private readonly Dictionary<string, object> parts;

        public Dictionary<string, object> Parts
        {
            get { return this.parts; }
        }

        public FetchNotification(uint messageNumber, string line, UnbufferedTextReader reader) : base(messageNumber, "FETCH")
        {
            object key = null;
            this.parts = new Dictionary<string, object>();
            int startIndex = line.IndexOf('(');

            ListParameter list = ListParameter.FromStream(reader, ref line, ref startIndex);
            if (list != null)
            {
                foreach (object obj in list)
                {
                    if (key == null)
                    {
                        key = obj;
                        continue;
                    }

                    // The cast requires each key item to be a string. A repeated key overwrites
                    // its earlier value, and a final key with no value after it is dropped.
                    this.parts[(string) key] = obj;
                    key = null;
                }
            }
        }
    }
}
