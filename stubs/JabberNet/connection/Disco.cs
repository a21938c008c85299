// Part of the small working replacement for the jabber-net XMPP library: service discovery
// (XEP-0030) and entity capabilities (XEP-0115).
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using jabber.client;
using jabber.protocol.client;

namespace jabber.connection
{
    /// <summary>
    /// Service discovery and entity capabilities kept in memory for one connection. DiscoManager
    /// keeps one DiscoNode per address and node name, cleared when the stream disconnects. It sends
    /// disco#info and disco#items requests through the stream's tracker and fills the node's name,
    /// features and children from the answer, then calls the handler. BeginGetFeatures answers from
    /// the node without asking again once HasInfo is set, even when the first answer was an error.
    /// BeginGetItems asks every time and replaces the children. CapsManager hashes its sorted
    /// identities and features into the XEP-0115 ver string, stamps it on available presences that
    /// have no addressee, and answers disco#info requests for no node or for its node#ver.
    /// </summary>
    public delegate void DiscoNodeHandler(DiscoManager sender, DiscoNode node, object state);

    /// <summary>An address with an optional node.</summary>
    public class JIDNode
    {
        private readonly JID jid;
        private readonly string node;

        public JIDNode(JID jid, string node)
        {
            this.jid = jid;
            this.node = node;
        }

        public JID JID
        {
            get { return jid; }
        }

        public string Node
        {
            get { return node; }
        }
    }

    /// <summary>An identity of an entity: category, type, name and language.</summary>
    public class Ident
    {
        public string Category { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }
        public string Lang { get; set; }
    }

    /// <summary>
    /// A discovered entity: its name, its features once asked for, and its items once asked
    /// for.
    /// </summary>
    public class DiscoNode : JIDNode
    {
        private string name;
        internal bool HasInfo;
        internal bool HasItems;
        internal readonly List<string> features = new List<string>();
        internal readonly List<DiscoNode> children = new List<DiscoNode>();

        public DiscoNode(JID jid, string node) : base(jid, node)
        {
        }

        /// <summary>The name the entity or its parent gave it, else its address.</summary>
        public string Name
        {
            get { return name ?? (Node == null ? JID.ToString() : JID.ToString() + "/" + Node); }
            internal set { name = value; }
        }

        internal bool HasName
        {
            get { return name != null; }
        }

        public ICollection<string> Features
        {
            get { return HasInfo ? features : null; }
        }

        public ICollection<DiscoNode> Children
        {
            get { return children; }
        }
    }

    /// <summary>
    /// Asks entities for their features and items and keeps what they answered, one node per
    /// address and node name.
    /// </summary>
    public class DiscoManager
    {
        private const string InfoNamespace = "http://jabber.org/protocol/disco#info";
        private const string ItemsNamespace = "http://jabber.org/protocol/disco#items";

        private JabberClient stream;
        private readonly Dictionary<string, DiscoNode> nodes = new Dictionary<string, DiscoNode>();

        public JabberClient Stream
        {
            get { return stream; }
            set
            {
                stream = value;
                if (stream != null)
                    stream.OnDisconnect += delegate { lock (nodes) nodes.Clear(); };
            }
        }

        public DiscoNode GetNode(JID jid, string node)
        {
            string key = jid.ToString() + "\u0000" + node;
            lock (this.nodes)
            {
                DiscoNode found;
                if (!this.nodes.TryGetValue(key, out found))
                {
                    found = new DiscoNode(jid, node);
                    this.nodes.Add(key, found);
                }
                return found;
            }
        }

        public void BeginGetFeatures(DiscoNode node, DiscoNodeHandler handler, object state)
        {
            if (node.HasInfo)
            {
                if (handler != null)
                    handler(this, node, state);
                return;
            }

            this.stream.Tracker.BeginIQ(request(node, InfoNamespace), delegate(object sender, IQ iq, object data)
            {
                if (iq.Type == IQType.result && iq.Query != null)
                {
                    foreach (XmlNode child in iq.Query.ChildNodes)
                    {
                        XmlElement element = child as XmlElement;
                        if (element == null)
                            continue;
                        if (element.LocalName == "identity" && element.HasAttribute("name") && !node.HasName)
                            node.Name = element.GetAttribute("name");
                        else if (element.LocalName == "feature" && !node.features.Contains(element.GetAttribute("var")))
                            node.features.Add(element.GetAttribute("var"));
                    }
                }
                node.HasInfo = true;
                if (handler != null)
                    handler(this, node, state);
            }, null);
        }

        public void BeginGetItems(DiscoNode node, DiscoNodeHandler handler, object state)
        {
            this.stream.Tracker.BeginIQ(request(node, ItemsNamespace), delegate(object sender, IQ iq, object data)
            {
                node.children.Clear();
                if (iq.Type == IQType.result && iq.Query != null)
                {
                    foreach (XmlNode child in iq.Query.ChildNodes)
                    {
                        XmlElement element = child as XmlElement;
                        if (element == null || element.LocalName != "item" || !element.HasAttribute("jid"))
                            continue;
                        DiscoNode item = GetNode(new JID(element.GetAttribute("jid")), element.HasAttribute("node") ? element.GetAttribute("node") : null);
                        if (element.HasAttribute("name"))
                            item.Name = element.GetAttribute("name");
                        node.children.Add(item);
                    }
                }
                node.HasItems = true;
                if (handler != null)
                    handler(this, node, state);
            }, null);
        }

        private IQ request(DiscoNode node, string ns)
        {
            IQ iq = new IQ(this.stream.Document);
            iq.Type = IQType.get;
            iq.To = node.JID;
            XmlElement query = this.stream.Document.CreateElement(null, "query", ns);
            if (node.Node != null)
                query.SetAttribute("node", node.Node);
            iq.AppendChild(query);
            return iq;
        }
    }

    /// <summary>
    /// What this client is and can do: it answers disco#info requests with its identities and
    /// features, and announces their hash (XEP-0115) with every available presence.
    /// </summary>
    public class CapsManager
    {
        private const string InfoNamespace = "http://jabber.org/protocol/disco#info";

        private JabberClient stream;
        private readonly List<Ident> identities = new List<Ident>();
        private readonly List<string> features = new List<string>();

        public CapsManager()
        {
            features.Add(InfoNamespace);
        }

        public string Node { get; set; }

        public DiscoManager DiscoManager { get; set; }

        public JabberClient Stream
        {
            get { return stream; }
            set
            {
                stream = value;
                if (stream != null)
                {
                    stream.OnIQ += answer;
                    stream.Caps = this;
                }
            }
        }

        public void AddIdentity(Ident ident)
        {
            identities.Add(ident);
        }

        public void AddFeature(string feature)
        {
            if (!features.Contains(feature))
                features.Add(feature);
        }

        /// <summary>The verification string of XEP-0115 section 5.</summary>
        public string Ver
        {
            get
            {
                List<string> ids = new List<string>();
                foreach (Ident ident in identities)
                    ids.Add(ident.Category + "/" + ident.Type + "/" + (ident.Lang ?? "") + "/" + (ident.Name ?? ""));
                ids.Sort(string.CompareOrdinal);
                List<string> feats = new List<string>(features);
                feats.Sort(string.CompareOrdinal);

                StringBuilder s = new StringBuilder();
                foreach (string id in ids)
                    s.Append(id).Append('<');
                foreach (string f in feats)
                    s.Append(f).Append('<');
                using (SHA1 sha = SHA1.Create())
                    return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(s.ToString())));
            }
        }

        /// <summary>Adds the capabilities element to an outgoing available presence.</summary>
        internal void Stamp(Presence presence)
        {
            if (this.Node == null || presence.Type != PresenceType.available || presence.To != null)
                return;
            XmlElement c = presence.OwnerDocument.CreateElement(null, "c", "http://jabber.org/protocol/caps");
            c.SetAttribute("hash", "sha-1");
            c.SetAttribute("node", this.Node);
            c.SetAttribute("ver", this.Ver);
            presence.AppendChild(c);
        }

        private void answer(object sender, IQ iq)
        {
            if (iq.Type != IQType.get || iq.Query == null || iq.Query.NamespaceURI != InfoNamespace)
                return;

            string node = iq.Query.GetAttribute("node");
            if (node.Length != 0 && node != this.Node + "#" + this.Ver)
                return;

            IQ reply = new IQ(iq.OwnerDocument);
            reply.Type = IQType.result;
            reply.ID = iq.ID;
            reply.To = iq.From;
            XmlElement query = iq.OwnerDocument.CreateElement(null, "query", InfoNamespace);
            if (node.Length != 0)
                query.SetAttribute("node", node);
            foreach (Ident ident in identities)
            {
                XmlElement identity = iq.OwnerDocument.CreateElement(null, "identity", InfoNamespace);
                identity.SetAttribute("category", ident.Category);
                identity.SetAttribute("type", ident.Type);
                if (ident.Name != null)
                    identity.SetAttribute("name", ident.Name);
                if (ident.Lang != null)
                    identity.SetAttribute("xml:lang", ident.Lang);
                query.AppendChild(identity);
            }
            foreach (string feature in features)
            {
                XmlElement f = iq.OwnerDocument.CreateElement(null, "feature", InfoNamespace);
                f.SetAttribute("var", feature);
                query.AppendChild(f);
            }
            reply.AppendChild(query);
            iq.Handled = true;
            stream.Write(reply);
        }
    }
}
