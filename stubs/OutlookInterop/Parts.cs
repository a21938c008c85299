// Stand-in for the Outlook interop assembly (Outlook is a host program that cannot be had here):
// attachments, recipients and the MAPI property accessor of an item, held in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public interface _PropertyAccessor
    {
        object GetProperty(string SchemaName);

        void SetProperty(string SchemaName, object Value);
    }

    /// <summary>
    /// MAPI properties of an item by their schema name
    /// ("http://schemas.microsoft.com/mapi/proptag/0x007d001e").
    /// </summary>
    public class PropertyAccessor : _PropertyAccessor
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object GetProperty(string SchemaName)
        {
            object value;
            // Only values set through SetProperty exist here; Outlook reads the item's stored MAPI
            // properties, so a property that Outlook would return is missing in this stub until it
            // is set.
            if (!properties.TryGetValue(SchemaName, out value))
                throw new COMException("The property \"" + SchemaName + "\" is unknown or cannot be found.", unchecked((int)0x8004010F));
            return value;
        }

        public void SetProperty(string SchemaName, object Value)
        {
            properties[SchemaName] = Value;
        }
    }

    public class Attachments : IEnumerable
    {
        private readonly List<Attachment> list = new List<Attachment>();

        public int Count
        {
            get { return list.Count; }
        }

        /// <summary>
        /// Attaches a copy of the file at Source.
        /// </summary>
        public Attachment Add(object Source)
        {
            // Outlook also takes an item to embed as Source, plus Type, Position and DisplayName
            // arguments; this stub takes only a file path, so any other Source throws
            // InvalidCastException, and a missing file throws from File.ReadAllBytes.
            string path = (string)Source;
            Attachment attachment = new Attachment(this, Path.GetFileName(path), File.ReadAllBytes(path));
            list.Add(attachment);
            return attachment;
        }

        internal void Remove(Attachment attachment)
        {
            list.Remove(attachment);
        }

        internal int IndexOf(Attachment attachment)
        {
            return list.IndexOf(attachment) + 1;
        }

        public IEnumerator GetEnumerator()
        {
            return list.ToArray().GetEnumerator();
        }
    }

    public class Attachment
    {
        private readonly Attachments owner;
        private readonly byte[] content;
        private readonly PropertyAccessor propertyAccessor = new PropertyAccessor();

        internal Attachment(Attachments owner, string fileName, byte[] content)
        {
            this.owner = owner;
            this.content = content;
            FileName = fileName;
            DisplayName = fileName;
        }

        public OlObjectClass Class
        {
            get { return OlObjectClass.olAttachment; }
        }

        public string DisplayName { get; set; }

        public string FileName { get; }

        /// <summary>
        /// Only attachments by reference have a path.
        /// </summary>
        public string PathName
        {
            get { return string.Empty; }
        }

        public int Index
        {
            get { return owner.IndexOf(this); }
        }

        public int Position { get; set; }

        public OlAttachmentType Type
        {
            get { return OlAttachmentType.olByValue; }
        }

        public PropertyAccessor PropertyAccessor
        {
            get { return propertyAccessor; }
        }

        public void SaveAsFile(string Path)
        {
            File.WriteAllBytes(Path, content);
        }

        public void Delete()
        {
            owner.Remove(this);
        }
    }

    public class Recipients : IEnumerable
    {
        private readonly List<Recipient> list = new List<Recipient>();

        public int Count
        {
            get { return list.Count; }
        }

        /// <summary>
        /// The recipient at a position counted from 1.
        /// </summary>
        public Recipient this[object Index]
        {
            get
            {
                int index = Convert.ToInt32(Index);
                if (index < 1 || index > list.Count)
                    throw new COMException("Array index out of bounds.", unchecked((int)0x8002000B));
                return list[index - 1];
            }
        }

        /// <summary>
        /// Adds a To recipient; a name that is an address is its address as well.
        /// </summary>
        public Recipient Add(string Name)
        {
            Recipient recipient = new Recipient(Name, Name != null && Name.Contains("@") ? Name : null, (int)OlMailRecipientType.olTo);
            list.Add(recipient);
            return recipient;
        }

        public IEnumerator GetEnumerator()
        {
            return list.ToArray().GetEnumerator();
        }
    }

    public class Recipient
    {
        internal Recipient(string name, string address, int type)
        {
            Name = name;
            Address = address;
            Type = type;
        }

        public string Name { get; set; }

        public string Address { get; set; }

        /// <summary>
        /// An OlMailRecipientType value.
        /// </summary>
        public int Type { get; set; }
    }
}
