// Part of the small working replacement for the jabber-net XMPP library: the three stanzas of
// the jabber:client namespace and their errors.
using System;
using System.Xml;

namespace jabber.protocol.client
{
    public enum IQType
    {
        get,
        set,
        result,
        error
    }

    public enum PresenceType
    {
        available,
        unavailable,
        subscribe,
        subscribed,
        unsubscribe,
        unsubscribed,
        probe,
        error
    }

    public enum MessageType
    {
        normal,
        chat,
        groupchat,
        headline,
        error
    }

    /// <summary>
    /// A stanza's addressing: to, from and id.
    /// </summary>
    public class Packet : Element
    {
        public Packet(string prefix, string localName, XmlDocument doc)
            : base(prefix, localName, "jabber:client", doc)
        {
        }

        public JID To
        {
            get { string v = GetAttr("to"); return v == null ? null : new JID(v); }
            set { SetAttr("to", value == null ? null : value.ToString()); }
        }

        public JID From
        {
            get { string v = GetAttr("from"); return v == null ? null : new JID(v); }
            set { SetAttr("from", value == null ? null : value.ToString()); }
        }

        public string ID
        {
            get { return GetAttr("id"); }
            set { SetAttr("id", value); }
        }

        /// <summary>
        /// The error of an error stanza. An error stanza that has none yet gets an empty one, to
        /// be filled in.
        /// </summary>
        public Error Error
        {
            get
            {
                Error error = GetChildElement("error") as Error;
                if (error == null && GetAttr("type") == "error")
                    error = (Error)this.AppendChild(new Error(null, this.OwnerDocument));
                return error;
            }
            set
            {
                XmlElement old = GetChildElement("error");
                if (old != null)
                    this.RemoveChild(old);
                if (value != null)
                    this.AddChild(value);
            }
        }
    }

    /// <summary>
    /// An info/query stanza: a get or set request, or its result or error.
    /// </summary>
    public class IQ : Packet
    {
        private bool handled;

        public IQ(XmlDocument doc) : base(null, "iq", doc)
        {
            this.ID = NextID();
        }

        public IQ(string prefix, XmlDocument doc) : base(prefix, "iq", doc)
        {
        }

        public IQType Type
        {
            get { return GetEnumAttr("type", IQType.get); }
            set { SetAttr("type", value.ToString()); }
        }

        /// <summary>
        /// The payload: the first child element that is not the error.
        /// </summary>
        public XmlElement Query
        {
            get
            {
                foreach (XmlNode node in this.ChildNodes)
                {
                    if (node.NodeType == XmlNodeType.Element && !(node.LocalName == "error" && node.NamespaceURI == "jabber:client"))
                        return (XmlElement)node;
                }
                return null;
            }
            set
            {
                XmlElement old = this.Query;
                if (old != null)
                    this.RemoveChild(old);
                if (value != null)
                    this.AddChild(value);
            }
        }

        /// <summary>
        /// Set by a handler of OnIQ that answered the request; an unanswered get or set is
        /// refused with service-unavailable.
        /// </summary>
        public bool Handled
        {
            get { return handled; }
            set { handled = value; }
        }
    }

    /// <summary>
    /// An IQ built with its payload, given as Instruction.
    /// </summary>
    public class TypedIQ<T> : IQ where T : XmlElement
    {
        public TypedIQ(XmlDocument doc, T instruction) : base(doc)
        {
            this.AppendChild(instruction);
        }

        public T Instruction
        {
            get { return this.Query as T; }
        }
    }

    public class Presence : Packet
    {
        public Presence(XmlDocument doc) : base(null, "presence", doc)
        {
        }

        public Presence(string prefix, XmlDocument doc) : base(prefix, "presence", doc)
        {
        }

        /// <summary>A presence without a type is available.</summary>
        public PresenceType Type
        {
            get { return GetEnumAttr("type", PresenceType.available); }
            set { SetAttr("type", value == PresenceType.available ? null : value.ToString()); }
        }

        public string Show
        {
            get { return GetElem("show"); }
            set { SetElem("show", string.IsNullOrEmpty(value) ? null : value); }
        }

        public string Status
        {
            get { return GetElem("status"); }
            set { SetElem("status", string.IsNullOrEmpty(value) ? null : value); }
        }

        public string Priority
        {
            get { return GetElem("priority"); }
            set { SetElem("priority", value); }
        }

        /// <summary>
        /// The hash of the sender's avatar (XEP-0153): null when the presence says nothing of it,
        /// empty when the sender has none.
        /// </summary>
        public string AvatarHash
        {
            get
            {
                XmlElement update = GetChildElement("x", "vcard-temp:x:update");
                if (update == null)
                    return null;
                foreach (XmlNode node in update.ChildNodes)
                {
                    if (node.NodeType == XmlNodeType.Element && node.LocalName == "photo")
                        return node.InnerText;
                }
                return null;
            }
            set
            {
                XmlElement update = GetChildElement("x", "vcard-temp:x:update");
                if (update != null)
                    this.RemoveChild(update);
                if (value == null)
                    return;
                update = this.OwnerDocument.CreateElement(null, "x", "vcard-temp:x:update");
                XmlElement photo = this.OwnerDocument.CreateElement(null, "photo", "vcard-temp:x:update");
                photo.InnerText = value;
                update.AppendChild(photo);
                this.AppendChild(update);
            }
        }
    }

    public class Message : Packet
    {
        public Message(XmlDocument doc) : base(null, "message", doc)
        {
            this.ID = NextID();
        }

        public Message(string prefix, XmlDocument doc) : base(prefix, "message", doc)
        {
        }

        public MessageType Type
        {
            get { return GetEnumAttr("type", MessageType.normal); }
            set { SetAttr("type", value == MessageType.normal ? null : value.ToString()); }
        }

        public string Body
        {
            get { return GetElem("body"); }
            set { SetElem("body", value); }
        }

        public string Subject
        {
            get { return GetElem("subject"); }
            set { SetElem("subject", value); }
        }

        public string Thread
        {
            get { return GetElem("thread"); }
            set { SetElem("thread", value); }
        }
    }

    /// <summary>
    /// The error of a stanza. Code is the legacy number: the code attribute when the server
    /// gives one, else the number XEP-0086 gives the defined condition.
    /// </summary>
    public class Error : Element
    {
        public Error(string prefix, XmlDocument doc) : base(prefix, "error", "jabber:client", doc)
        {
        }

        public int Code
        {
            get
            {
                int code;
                if (int.TryParse(GetAttr("code"), out code))
                    return code;

                foreach (XmlNode node in this.ChildNodes)
                {
                    if (node.NodeType != XmlNodeType.Element || node.NamespaceURI != "urn:ietf:params:xml:ns:xmpp-stanzas")
                        continue;
                    switch (node.LocalName)
                    {
                        case "redirect":
                        case "gone": return 302;
                        case "bad-request":
                        case "jid-malformed":
                        case "unexpected-request": return 400;
                        case "not-authorized": return 401;
                        case "payment-required": return 402;
                        case "forbidden": return 403;
                        case "item-not-found":
                        case "recipient-unavailable":
                        case "remote-server-not-found": return 404;
                        case "not-allowed": return 405;
                        case "not-acceptable": return 406;
                        case "registration-required":
                        case "subscription-required": return 407;
                        case "conflict": return 409;
                        case "feature-not-implemented": return 501;
                        case "service-unavailable": return 503;
                        case "remote-server-timeout": return 504;
                        case "text": continue;
                        default: return 500;
                    }
                }
                return 0;
            }
            set { SetAttr("code", value.ToString()); }
        }
    }

    /// <summary>The server answered against the protocol.</summary>
    public class BadProtocolException : Exception
    {
        private readonly XmlElement protocol;

        public BadProtocolException(XmlElement protocol, string message) : base(message)
        {
            this.protocol = protocol;
        }

        public XmlElement Protocol
        {
            get { return protocol; }
        }
    }
}
