/*
 * Parses an IMAP NAMESPACE response into three groups of namespaces: personal, other users' and
 * shared. The constructor reads three parenthesised lists (or NIL) one after another from the
 * response line with ListParameter.FromStream, moving a shared cursor, itemIndex, past each one.
 * NamespaceListFromImapList turns each list into Namespace objects, each holding a prefix and an
 * optional one-character delimiter. The three groups are then exposed only through read-only
 * wrappers.
 */
using System.Collections.Generic;
using MailClient.Utils;


namespace MailClient.Imap.Base
{
    public sealed class NamespaceNotification : Notification
    {
        public class Namespace
        {
            private string prefix;
            /// <summary>
            /// Holds '\0' when the one-argument constructor is used, which happens when the server
            /// sent NIL for the delimiter.
            /// </summary>
            private char delimiter;

            public string Prefix
            {
                get
                {
                    return prefix;
                }
            }
            public char Delimiter
            {
                get
                {
                    return delimiter;
                }
            }

            public Namespace(string prefix)
            {
                this.prefix = prefix;
            }

            public Namespace(string prefix, char delimiter)
            {
                this.prefix = prefix;
                this.delimiter = delimiter;
            }
        }

        private readonly List<Namespace> personalNamespaces;
        private readonly List<Namespace> otherUserNamespaces;
        private readonly List<Namespace> sharedNamespaces;

        public NamespaceNotification(string namespaceLine, UnbufferedTextReader reader)
            : base("NAMESPACE")
        {
            // The cursor into namespaceLine. FromStream takes both the line and the cursor by ref,
            // so it can advance the position and replace the line while parsing.
            int itemIndex = 0;
            ListParameter imapList = ListParameter.FromStream(reader, ref namespaceLine, ref itemIndex);
            // A null result means this group was NIL. An empty list is stored, and the cursor
            // skips four characters: the NIL token and the space after it.
            if (imapList != null)
            {
                personalNamespaces = NamespaceListFromImapList(imapList);
                // Skips one character, the separator before the next group.
                itemIndex++;
            }
            else
            {
                personalNamespaces = new List<Namespace>();
                itemIndex += "NIL ".Length;
            }

            imapList = ListParameter.FromStream(reader, ref namespaceLine, ref itemIndex);
            if (imapList != null)
            {
                otherUserNamespaces = NamespaceListFromImapList(imapList);
                itemIndex++;
            }
            else
            {
                otherUserNamespaces = new List<Namespace>();
                itemIndex += "NIL ".Length;
            }

            // The shared group is the last one, so the cursor is not moved after it.
            imapList = ListParameter.FromStream(reader, ref namespaceLine, ref itemIndex);
            if (imapList != null)
            {
                sharedNamespaces = NamespaceListFromImapList(imapList);
            }
            else
            {
                sharedNamespaces = new List<Namespace>();
            }
        }

        /// <summary>
        /// Each element must itself be a list whose first item is the prefix and whose second item
        /// is either NIL or the delimiter. Only the first character of the delimiter's string form
        /// is kept.
        /// </summary>
        public static List<Namespace> NamespaceListFromImapList(ListParameter list)
        {
            List<Namespace> namespaceList = new List<Namespace>();

            foreach(ListParameter param in list)
            {
                if (param[1] is NilParameter)
                {
                    namespaceList.Add(new Namespace(param[0].ToString()));
                }
                else
                {
                    namespaceList.Add(new Namespace(param[0].ToString(), param[1].ToString()[0]));
                }
            }

            return namespaceList;
        }


        /// <summary>
        /// AsReadOnly wraps the same list, so callers cannot add or remove items but still see the
        /// parsed contents.
        /// </summary>
        public IList<Namespace> PersonalNamespaces
        {
            get
            {
                return personalNamespaces.AsReadOnly();
            }
        }

        public IList<Namespace> OtherUserNamespaces
        {
            get
            {
                return otherUserNamespaces.AsReadOnly();
            }
        }

        public IList<Namespace> SharedNamespaces
        {
            get
            {
                return sharedNamespaces.AsReadOnly();
            }
        }
    }
}
