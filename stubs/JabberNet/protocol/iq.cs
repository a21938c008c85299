// Part of the small working replacement for the jabber-net XMPP library: the IQ payloads the
// program sends and reads (roster, in-band registration, vCard, privacy lists, out-of-band
// data).
using System;
using System.Xml;
using jabber.protocol.client;

namespace jabber.protocol.iq
{
    public enum Subscription
    {
        none,
        to,
        from,
        both,
        remove
    }

    /// <summary>A contact of the roster (RFC 6121).</summary>
    public class Item : Element
    {
        public Item(XmlDocument doc) : base(null, "item", "jabber:iq:roster", doc)
        {
        }

        public Item(string prefix, XmlDocument doc) : base(prefix, "item", "jabber:iq:roster", doc)
        {
        }

        public JID JID
        {
            get { string v = GetAttr("jid"); return v == null ? null : new JID(v); }
            set { SetAttr("jid", value == null ? null : value.ToString()); }
        }

        public string Nickname
        {
            get { return GetAttr("name"); }
            set { SetAttr("name", value); }
        }

        public Subscription Subscription
        {
            get { return GetEnumAttr("subscription", Subscription.none); }
            set { SetAttr("subscription", value.ToString()); }
        }

        /// <summary>"subscribe" while a subscription request waits for the contact's answer.</summary>
        public string Ask
        {
            get { return GetAttr("ask"); }
        }

        public void AddGroup(string name)
        {
            XmlElement group = this.OwnerDocument.CreateElement(null, "group", this.NamespaceURI);
            group.InnerText = name;
            this.AppendChild(group);
        }
    }

    /// <summary>The roster query.</summary>
    public class Roster : Element
    {
        public Roster(XmlDocument doc) : base(null, "query", "jabber:iq:roster", doc)
        {
        }

        public Roster(string prefix, XmlDocument doc) : base(prefix, "query", "jabber:iq:roster", doc)
        {
        }

        public Item AddItem()
        {
            return (Item)this.AppendChild(new Item(this.OwnerDocument));
        }

        public Item[] GetItems()
        {
            System.Collections.Generic.List<Item> items = new System.Collections.Generic.List<Item>();
            foreach (XmlNode node in this.ChildNodes)
            {
                if (node is Item)
                    items.Add((Item)node);
            }
            return items.ToArray();
        }
    }

    public class RosterIQ : TypedIQ<Roster>
    {
        public RosterIQ(XmlDocument doc) : base(doc, new Roster(doc))
        {
        }
    }

    /// <summary>
    /// In-band registration (XEP-0077): the fields a service asks for, or a data form.
    /// </summary>
    public class Register : Element
    {
        public Register(XmlDocument doc) : base(null, "query", "jabber:iq:register", doc)
        {
        }

        public Register(string prefix, XmlDocument doc) : base(prefix, "query", "jabber:iq:register", doc)
        {
        }

        /// <summary>The user is registered with the service already.</summary>
        public bool Registered
        {
            get { return GetChildElement("registered") != null; }
        }

        /// <summary>Asks for the registration to be removed.</summary>
        public bool Remove
        {
            get { return GetChildElement("remove") != null; }
            set { SetFlag("remove", value); }
        }

        public string Instructions
        {
            get { return GetElem("instructions"); }
        }

        /// <summary>The data form of the service, when it gives one.</summary>
        public jabber.protocol.x.Data Form
        {
            get { return GetChildElement("x", "jabber:x:data") as jabber.protocol.x.Data; }
        }

        public string Username { get { return GetElem("username"); } set { SetElem("username", value); } }
        public string Nick { get { return GetElem("nick"); } set { SetElem("nick", value); } }
        public string Password { get { return GetElem("password"); } set { SetElem("password", value); } }
        public string JName { get { return GetElem("name"); } set { SetElem("name", value); } }
        public string First { get { return GetElem("first"); } set { SetElem("first", value); } }
        public string Last { get { return GetElem("last"); } set { SetElem("last", value); } }
        public string Email { get { return GetElem("email"); } set { SetElem("email", value); } }
        public string Address { get { return GetElem("address"); } set { SetElem("address", value); } }
        public string City { get { return GetElem("city"); } set { SetElem("city", value); } }
        public string State { get { return GetElem("state"); } set { SetElem("state", value); } }
        public string Zip { get { return GetElem("zip"); } set { SetElem("zip", value); } }
        public string Phone { get { return GetElem("phone"); } set { SetElem("phone", value); } }
        public string Url { get { return GetElem("url"); } set { SetElem("url", value); } }
        public string Date { get { return GetElem("date"); } set { SetElem("date", value); } }
        public string Misc { get { return GetElem("misc"); } set { SetElem("misc", value); } }
        public string Text { get { return GetElem("text"); } set { SetElem("text", value); } }
        public string Key { get { return GetElem("key"); } set { SetElem("key", value); } }

        public bool IsUsernameRequested { get { return GetChildElement("username") != null; } }
        public bool IsNickRequested { get { return GetChildElement("nick") != null; } }
        public bool IsPasswordRequested { get { return GetChildElement("password") != null; } }
        public bool IsNameRequested { get { return GetChildElement("name") != null; } }
        public bool IsFirstNameRequested { get { return GetChildElement("first") != null; } }
        public bool IsLastNameRequested { get { return GetChildElement("last") != null; } }
        public bool IsEmailRequested { get { return GetChildElement("email") != null; } }
        public bool IsAddressRequested { get { return GetChildElement("address") != null; } }
        public bool IsCityRequested { get { return GetChildElement("city") != null; } }
        public bool IsStateRequested { get { return GetChildElement("state") != null; } }
        public bool IsZipRequested { get { return GetChildElement("zip") != null; } }
        public bool IsPhoneRequested { get { return GetChildElement("phone") != null; } }
        public bool IsURLRequested { get { return GetChildElement("url") != null; } }
        public bool IsDateRequested { get { return GetChildElement("date") != null; } }
        public bool IsMiscRequested { get { return GetChildElement("misc") != null; } }
        public bool IsTextRequested { get { return GetChildElement("text") != null; } }
        public bool IsKeyRequested { get { return GetChildElement("key") != null; } }
    }

    public class RegisterIQ : TypedIQ<Register>
    {
        public RegisterIQ(XmlDocument doc) : base(doc, new Register(doc))
        {
        }
    }

    /// <summary>A vCard (XEP-0054); the program reads its content itself.</summary>
    public class VCard : Element
    {
        public VCard(XmlDocument doc) : base(null, "vCard", "vcard-temp", doc)
        {
        }

        public VCard(string prefix, XmlDocument doc) : base(prefix, "vCard", "vcard-temp", doc)
        {
        }
    }

    public enum PrivacyItemAction
    {
        allow,
        deny
    }

    /// <summary>The stanzas a privacy rule covers (XEP-0016).</summary>
    [Flags]
    public enum PrivacyItemRights
    {
        messages = 1,
        presenceIn = 2,
        presenceOut = 4,
        iq = 8
    }

    /// <summary>
    /// A privacy-list query (XEP-0016): one list with its rules, or the list to make active.
    /// Rules are ordered as they are added.
    /// </summary>
    public class Privacy : Element
    {
        private int order;

        public Privacy(XmlDocument doc) : base(null, "query", "jabber:iq:privacy", doc)
        {
        }

        public Privacy(string prefix, XmlDocument doc) : base(prefix, "query", "jabber:iq:privacy", doc)
        {
        }

        /// <summary>The list this query holds.</summary>
        public string PrivacyListName
        {
            get { XmlElement list = GetChildElement("list"); return list == null ? null : list.GetAttribute("name"); }
            set { named("list").SetAttribute("name", value); }
        }

        /// <summary>The list to make active for this session.</summary>
        public string ActiveName
        {
            get { XmlElement active = GetChildElement("active"); return active == null ? null : active.GetAttribute("name"); }
            set { named("active").SetAttribute("name", value); }
        }

        private XmlElement named(string localName)
        {
            XmlElement child = GetChildElement(localName);
            if (child == null)
                child = (XmlElement)this.AppendChild(this.OwnerDocument.CreateElement(null, localName, this.NamespaceURI));
            return child;
        }

        /// <summary>A rule for one address.</summary>
        public void AddPrivacyItem(string jid, PrivacyItemAction action, PrivacyItemRights rights)
        {
            XmlElement item = addItem(action, rights);
            item.SetAttribute("type", "jid");
            item.SetAttribute("value", jid);
        }

        /// <summary>A rule for everyone (the fall-through rule).</summary>
        public void AddPrivacyItem(PrivacyItemAction action, PrivacyItemRights rights)
        {
            addItem(action, rights);
        }

        private XmlElement addItem(PrivacyItemAction action, PrivacyItemRights rights)
        {
            XmlElement item = this.OwnerDocument.CreateElement(null, "item", this.NamespaceURI);
            item.SetAttribute("action", action.ToString());
            item.SetAttribute("order", (++order).ToString());
            if ((rights & PrivacyItemRights.messages) != 0)
                item.AppendChild(this.OwnerDocument.CreateElement(null, "message", this.NamespaceURI));
            if ((rights & PrivacyItemRights.presenceIn) != 0)
                item.AppendChild(this.OwnerDocument.CreateElement(null, "presence-in", this.NamespaceURI));
            if ((rights & PrivacyItemRights.presenceOut) != 0)
                item.AppendChild(this.OwnerDocument.CreateElement(null, "presence-out", this.NamespaceURI));
            if ((rights & PrivacyItemRights.iq) != 0)
                item.AppendChild(this.OwnerDocument.CreateElement(null, "iq", this.NamespaceURI));
            named("list").AppendChild(item);
            return item;
        }
    }

    public class PrivacyIQ : TypedIQ<Privacy>
    {
        public PrivacyIQ(XmlDocument doc) : base(doc, new Privacy(doc))
        {
        }
    }

    /// <summary>Out-of-band data (XEP-0066): a URL to fetch a file from.</summary>
    public class OOB : Element
    {
        public OOB(XmlDocument doc) : base(null, "query", "jabber:iq:oob", doc)
        {
        }

        public OOB(string prefix, XmlDocument doc) : base(prefix, "query", "jabber:iq:oob", doc)
        {
        }

        public string Url
        {
            get { return GetElem("url"); }
            set { SetElem("url", value); }
        }

        public string Desc
        {
            get { return GetElem("desc"); }
            set { SetElem("desc", value); }
        }
    }

    public class OobIQ : TypedIQ<OOB>
    {
        public OobIQ(XmlDocument doc) : base(doc, new OOB(doc))
        {
        }
    }
}
