// Part of the small working replacement for the jabber-net XMPP library: data forms (XEP-0004).
using System.Collections.Generic;
using System.Xml;

namespace jabber.protocol.x
{
    public enum XDataType
    {
        form,
        submit,
        cancel,
        result
    }

    /// <summary>The kinds of field; the names are those of XEP-0004 with '-' written '_'.</summary>
    public enum FieldType
    {
        text_single,
        text_private,
        text_multi,
        boolean,
        fixed_,
        hidden,
        jid_single,
        jid_multi,
        list_single,
        list_multi
    }

    /// <summary>A data form.</summary>
    public class Data : Element
    {
        public Data(XmlDocument doc) : base(null, "x", "jabber:x:data", doc)
        {
        }

        public Data(string prefix, XmlDocument doc) : base(prefix, "x", "jabber:x:data", doc)
        {
        }

        public XDataType Type
        {
            get { return GetEnumAttr("type", XDataType.form); }
            set { SetAttr("type", value.ToString()); }
        }

        public string Title
        {
            get { return GetElem("title"); }
        }

        public string Instructions
        {
            get { return GetElem("instructions"); }
        }

        public Field[] GetFields()
        {
            List<Field> fields = new List<Field>();
            foreach (XmlNode node in this.ChildNodes)
            {
                if (node is Field)
                    fields.Add((Field)node);
            }
            return fields.ToArray();
        }

        /// <summary>The field of that var, or null.</summary>
        public Field GetField(string var)
        {
            foreach (Field field in GetFields())
            {
                if (field.Var == var)
                    return field;
            }
            return null;
        }
    }

    /// <summary>A field of a data form.</summary>
    public class Field : Element
    {
        public Field(XmlDocument doc) : base(null, "field", "jabber:x:data", doc)
        {
        }

        public Field(string prefix, XmlDocument doc) : base(prefix, "field", "jabber:x:data", doc)
        {
        }

        public string Var
        {
            get { return GetAttr("var"); }
        }

        public string Label
        {
            get { return GetAttr("label"); }
        }

        /// <summary>A field without a type is text-single.</summary>
        public FieldType Type
        {
            get
            {
                string type = GetAttr("type");
                return type == "fixed" ? FieldType.fixed_ : GetEnumAttr("type", FieldType.text_single);
            }
        }

        public bool IsRequired
        {
            get { return GetChildElement("required") != null; }
        }

        /// <summary>The first value; setting it replaces all values.</summary>
        public string Val
        {
            get { return GetElem("value"); }
            set
            {
                XmlElement old;
                while ((old = GetChildElement("value")) != null)
                    this.RemoveChild(old);
                if (value != null)
                    SetElem("value", value);
            }
        }

        /// <summary>The choices of a list field: label and value.</summary>
        public KeyValuePair<string, string>[] GetOptions()
        {
            List<KeyValuePair<string, string>> options = new List<KeyValuePair<string, string>>();
            foreach (XmlNode node in this.ChildNodes)
            {
                if (node.NodeType != XmlNodeType.Element || node.LocalName != "option")
                    continue;
                XmlElement option = (XmlElement)node;
                string value = null;
                foreach (XmlNode v in option.ChildNodes)
                {
                    if (v.NodeType == XmlNodeType.Element && v.LocalName == "value")
                        value = v.InnerText;
                }
                options.Add(new KeyValuePair<string, string>(option.HasAttribute("label") ? option.GetAttribute("label") : value, value));
            }
            return options.ToArray();
        }
    }
}
