// Part of the small working replacement for the jabber-net XMPP library: a Jabber address.
using System;
using System.Text;

namespace jabber
{
    /// <summary>
    /// An address user@server/resource. User and server are compared without regard to case
    /// (the nodeprep and nameprep profiles fold case); the resource is kept as given.
    /// </summary>
    public class JID : IComparable
    {
        private readonly string user;
        private readonly string server;
        private readonly string resource;
        private readonly string full;

        public JID(string jid)
        {
            if (jid == null)
                throw new ArgumentNullException("jid");

            string head = jid;
            string res = null;
            int slash = jid.IndexOf('/');
            if (slash != -1)
            {
                head = jid.Substring(0, slash);
                res = jid.Substring(slash + 1);
            }

            string usr = null;
            int at = head.IndexOf('@');
            if (at != -1)
            {
                usr = head.Substring(0, at);
                head = head.Substring(at + 1);
            }

            this.user = Nodeprep(usr);
            // The domain is only lowercased here, while the nameprep profile also normalizes it
            // and refuses prohibited characters; those characters pass through unchanged.
            this.server = head.ToLowerInvariant();
            this.resource = string.IsNullOrEmpty(res) ? null : res;
            this.full = Build(this.user, this.server, this.resource);
        }

        public JID(string user, string server, string resource)
        {
            this.user = Nodeprep(user);
            this.server = server == null ? null : server.ToLowerInvariant();
            this.resource = string.IsNullOrEmpty(resource) ? null : resource;
            this.full = Build(this.user, this.server, this.resource);
        }

        /// <summary>The user part, or null for a server or service address.</summary>
        public string User { get { return user; } }

        public string Server { get { return server; } }

        /// <summary>The resource, or null.</summary>
        public string Resource { get { return resource; } }

        /// <summary>user@server without the resource.</summary>
        public string Bare { get { return Build(user, server, null); } }

        public JID BareJID { get { return new JID(user, server, null); } }

        private static string Nodeprep(string node)
        {
            if (string.IsNullOrEmpty(node))
                return null;

            foreach (char c in node)
            {
                // Only these ASCII characters are refused, and case is folded with
                // ToLowerInvariant. The nodeprep profile also applies NFKC normalization and full
                // Unicode case folding, and it refuses further control and non-ASCII characters,
                // which this stub lets through.
                if (c <= ' ' || c == '"' || c == '&' || c == '\'' || c == '/' || c == ':' || c == '<' || c == '>' || c == '@' || c == 0x7f)
                    throw new stringprep.steps.ProhibitedCharacterException("nodeprep", c);
            }

            return node.ToLowerInvariant();
        }

        private static string Build(string user, string server, string resource)
        {
            StringBuilder sb = new StringBuilder();
            if (user != null)
                sb.Append(user).Append('@');
            sb.Append(server);
            if (resource != null)
                sb.Append('/').Append(resource);
            return sb.ToString();
        }

        public override string ToString()
        {
            return full;
        }

        public override bool Equals(object obj)
        {
            JID other = obj as JID;
            if (other == null && obj is string)
                other = new JID((string)obj);
            return other != null && other.full == this.full;
        }

        public override int GetHashCode()
        {
            return full.GetHashCode();
        }

        public int CompareTo(object obj)
        {
            return string.CompareOrdinal(full, obj == null ? null : obj.ToString());
        }

        public static bool operator ==(JID one, JID two)
        {
            if ((object)one == null)
                return (object)two == null;
            return one.Equals(two);
        }

        public static bool operator !=(JID one, JID two)
        {
            return !(one == two);
        }

        public static implicit operator JID(string jid)
        {
            return jid == null ? null : new JID(jid);
        }
    }
}
