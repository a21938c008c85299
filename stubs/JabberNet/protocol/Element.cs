// Part of the small working replacement for the jabber-net XMPP library: XML elements that know
// their protocol meaning, and the document that creates them while stanzas are read.
using System;
using System.Threading;
using System.Xml;

namespace jabber.protocol
{
    /// <summary>An element of the protocol (an error, a failure) handed to an event.</summary>
    public delegate void ProtocolHandler(object sender, XmlElement rp);

    /// <summary>
    /// An XML element with helpers to read and write its child elements; the typed stanzas and
    /// queries derive from it.
    /// </summary>
    public class Element : XmlElement
    {
        private static int counter;

        public Element(string prefix, string localName, string namespaceURI, XmlDocument doc)
            : base(prefix, localName, namespaceURI, doc)
        {
        }

        public Element(string localName, string namespaceURI, XmlDocument doc)
            : base(null, localName, namespaceURI, doc)
        {
        }

        /// <summary>A new id for a stanza, unique in this process.</summary>
        public static string NextID()
        {
            return "JN_" + Interlocked.Increment(ref counter);
        }

        public XmlElement AddChild(XmlElement child)
        {
            if (child.OwnerDocument != this.OwnerDocument)
                child = (XmlElement)this.OwnerDocument.ImportNode(child, true);
            this.AppendChild(child);
            return child;
        }

        /// <summary>The first child element of that local name in this element's namespace.</summary>
        protected XmlElement GetChildElement(string localName)
        {
            return GetChildElement(localName, this.NamespaceURI);
        }

        protected XmlElement GetChildElement(string localName, string namespaceURI)
        {
            foreach (XmlNode node in this.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element && node.LocalName == localName && node.NamespaceURI == namespaceURI)
                    return (XmlElement)node;
            }
            return null;
        }

        /// <summary>The text of a child element, or null when there is none.</summary>
        protected string GetElem(string localName)
        {
            XmlElement child = GetChildElement(localName);
            return child == null ? null : child.InnerText;
        }

        /// <summary>Sets the text of a child element; null removes it.</summary>
        protected void SetElem(string localName, string value)
        {
            XmlElement child = GetChildElement(localName);
            if (value == null)
            {
                if (child != null)
                    this.RemoveChild(child);
                return;
            }
            if (child == null)
                child = (XmlElement)this.AppendChild(this.OwnerDocument.CreateElement(null, localName, this.NamespaceURI));
            child.InnerText = value;
        }

        /// <summary>Adds or removes an empty flag child element.</summary>
        protected void SetFlag(string localName, bool value)
        {
            XmlElement child = GetChildElement(localName);
            if (value && child == null)
                this.AppendChild(this.OwnerDocument.CreateElement(null, localName, this.NamespaceURI));
            else if (!value && child != null)
                this.RemoveChild(child);
        }

        protected string GetAttr(string name)
        {
            return this.HasAttribute(name) ? this.GetAttribute(name) : null;
        }

        protected void SetAttr(string name, string value)
        {
            if (value == null)
                this.RemoveAttribute(name);
            else
                this.SetAttribute(name, value);
        }

        protected T GetEnumAttr<T>(string name, T missing) where T : struct
        {
            string value = GetAttr(name);
            T result;
            if (value != null && Enum.TryParse<T>(value.Replace('-', '_'), out result))
                return result;
            return missing;
        }
    }

    /// <summary>
    /// The document of a connection: every element read from the server or built by the program
    /// is created here, as the typed class of its name and namespace.
    /// </summary>
    public class ElementFactoryDocument : XmlDocument
    {
        public override XmlElement CreateElement(string prefix, string localName, string namespaceURI)
        {
            switch (namespaceURI)
            {
                case "jabber:client":
                    switch (localName)
                    {
                        case "iq": return new client.IQ(prefix, this);
                        case "presence": return new client.Presence(prefix, this);
                        case "message": return new client.Message(prefix, this);
                        case "error": return new client.Error(prefix, this);
                    }
                    break;
                case "jabber:iq:roster":
                    if (localName == "query") return new iq.Roster(prefix, this);
                    if (localName == "item") return new iq.Item(prefix, this);
                    break;
                case "jabber:iq:register":
                    if (localName == "query") return new iq.Register(prefix, this);
                    break;
                case "jabber:iq:privacy":
                    if (localName == "query") return new iq.Privacy(prefix, this);
                    break;
                case "jabber:iq:oob":
                    if (localName == "query") return new iq.OOB(prefix, this);
                    break;
                case "vcard-temp":
                    if (localName == "vCard") return new iq.VCard(prefix, this);
                    break;
                case "jabber:x:data":
                    if (localName == "x") return new x.Data(prefix, this);
                    if (localName == "field") return new x.Field(prefix, this);
                    break;
            }
            return base.CreateElement(prefix, localName, namespaceURI);
        }
    }
}
