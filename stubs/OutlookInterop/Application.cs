// Stand-in for the Outlook interop assembly (Outlook is a host program that cannot be had here):
// the application, its MAPI namespace and the folder tree, held in memory. The store starts empty;
// whoever plays the user's Outlook fills ApplicationClass.Profile through Folders.Add and Items.Add.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public interface _Application
    {
        string Version { get; }

        NameSpace GetNamespace(string Type);

        void GetNewNickNames(ref object pvar);

        bool IsSearchSynchronous(string LookInFolders);

        void Quit();
    }

    /// <summary>
    /// The running Outlook. Every instance opens the same profile.
    /// </summary>
    public class ApplicationClass : _Application
    {
        /// <summary>
        /// The profile (message store) that Outlook opens.
        /// </summary>
        public static readonly NameSpace Profile = new NameSpace();

        public string Version
        {
            get { return "16.0.0.0"; }
        }

        /// <summary>
        /// "MAPI" is the only namespace Outlook has.
        /// </summary>
        public NameSpace GetNamespace(string Type)
        {
            if (!string.Equals(Type, "MAPI", StringComparison.OrdinalIgnoreCase))
                throw new COMException("The namespace type is not supported.", unchecked((int)0x80070057));
            return Profile;
        }

        public void GetNewNickNames(ref object pvar)
        {
        }

        public bool IsSearchSynchronous(string LookInFolders)
        {
            return true;
        }

        public void Quit()
        {
        }
    }

    public class NameSpace
    {
        private readonly Folders folders = new Folders(null);

        /// <summary>
        /// The top-level folders: one for each store of the profile.
        /// </summary>
        public Folders Folders
        {
            get { return folders; }
        }

        /// <summary>
        /// The folder that was added first for the given kind, in any store.
        /// </summary>
        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            MAPIFolder found = find(folders, FolderType);
            if (found == null)
                throw new COMException("The default folder does not exist.", unchecked((int)0x8004010F));
            return found;
        }

        private static MAPIFolder find(Folders folders, OlDefaultFolders type)
        {
            foreach (MAPIFolder folder in folders)
            {
                if (folder.DefaultFolder == type)
                    return folder;
                MAPIFolder below = find(folder.Folders, type);
                if (below != null)
                    return below;
            }
            return null;
        }
    }

    public class MAPIFolder
    {
        private readonly MAPIFolder parent;
        private readonly Folders folders;
        private readonly Items items;

        internal MAPIFolder(MAPIFolder parent, string name, OlItemType itemType, OlDefaultFolders? defaultFolder)
        {
            this.parent = parent;
            Name = name;
            DefaultItemType = itemType;
            DefaultFolder = defaultFolder;
            folders = new Folders(this);
            items = new Items();
        }

        internal OlDefaultFolders? DefaultFolder { get; }

        public string Name { get; set; }

        public OlItemType DefaultItemType { get; }

        /// <summary>
        /// The path from the store down, as "\\Store\Inbox\Sub".
        /// </summary>
        public string FolderPath
        {
            get { return parent == null ? "\\\\" + Name : parent.FolderPath + "\\" + Name; }
        }

        public Folders Folders
        {
            get { return folders; }
        }

        public Items Items
        {
            get { return items; }
        }
    }

    public class Folders : IEnumerable
    {
        private readonly MAPIFolder parent;
        private readonly List<MAPIFolder> list = new List<MAPIFolder>();

        internal Folders(MAPIFolder parent)
        {
            this.parent = parent;
        }

        public int Count
        {
            get { return list.Count; }
        }

        /// <summary>
        /// Adds a folder. Type is an OlDefaultFolders value that gives the kind of items it holds
        /// (mail when missing); the first folder of a kind is that kind's default folder.
        /// </summary>
        public MAPIFolder Add(string Name, object Type = null)
        {
            OlItemType itemType = OlItemType.olMailItem;
            OlDefaultFolders? defaultFolder = null;
            if (Type is OlDefaultFolders)
            {
                OlDefaultFolders kind = (OlDefaultFolders)Type;
                switch (kind)
                {
                    case OlDefaultFolders.olFolderCalendar: itemType = OlItemType.olAppointmentItem; break;
                    case OlDefaultFolders.olFolderContacts: itemType = OlItemType.olContactItem; break;
                    case OlDefaultFolders.olFolderTasks: itemType = OlItemType.olTaskItem; break;
                    case OlDefaultFolders.olFolderJournal: itemType = OlItemType.olJournalItem; break;
                    case OlDefaultFolders.olFolderNotes: itemType = OlItemType.olNoteItem; break;
                }
                try
                {
                    ApplicationClass.Profile.GetDefaultFolder(kind);
                }
                catch (COMException)
                {
                    defaultFolder = kind;
                }
            }
            MAPIFolder folder = new MAPIFolder(parent, Name, itemType, defaultFolder);
            list.Add(folder);
            return folder;
        }

        public IEnumerator GetEnumerator()
        {
            return list.ToArray().GetEnumerator();
        }
    }

    /// <summary>
    /// The items of a folder: mail, contacts, appointments or tasks.
    /// </summary>
    public class Items : IEnumerable
    {
        private readonly List<object> list = new List<object>();

        public int Count
        {
            get { return list.Count; }
        }

        /// <summary>
        /// Creates a new item of the given OlItemType in this folder.
        /// </summary>
        public object Add(object Type)
        {
            object item;
            switch (Type is OlItemType ? (OlItemType)Type : OlItemType.olMailItem)
            {
                case OlItemType.olAppointmentItem: item = new AppointmentItem(this); break;
                case OlItemType.olContactItem: item = new ContactItem(this); break;
                case OlItemType.olTaskItem: item = new TaskItem(this); break;
                default: item = new MailItem(this); break;
            }
            list.Add(item);
            return item;
        }

        internal void Remove(object item)
        {
            list.Remove(item);
        }

        public IEnumerator GetEnumerator()
        {
            return list.ToArray().GetEnumerator();
        }
    }
}
