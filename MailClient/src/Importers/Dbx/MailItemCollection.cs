/*
 * Presents a folder's messages as an enumerable sequence of MailItem, working from the folder's
 * tree of long values and its folderInfo counters. GetEnumerator hands out a MailEnumerator that
 * walks the tree, builds a MailItem from each value and skips any whose Deleted flag is set. Count
 * and CountUnseen come from the folder record's counters and do not walk the tree.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace MailClient.Importers.Dbx
{
    class MailItemCollection
    {
        private readonly MailFolder folder;

        protected MailFolder Folder
        {
            get { return folder; }
        }

        public int CountUnseen 
        {
            get 
            { 
                // A stored counter of uint.MaxValue is reported as 0, because a plain cast to int
                // would turn it into -1.
                if (folder.folderInfo.CountUnseen == uint.MaxValue)
                {
                    return 0;
                }
                return (int)folder.folderInfo.CountUnseen; 
            }
        }

        public int Count
        {
            get 
            {
                if (folder.folderInfo.Count == uint.MaxValue)
                {
                    return 0;
                }
                return (int)folder.folderInfo.Count; 
            }
        }

        internal MailItemCollection(MailFolder folder)
        {
            this.folder = folder;
        }

        public IEnumerator<MailItem> GetEnumerator()
        {
            return new MailEnumerator(folder);
        }

        public class MailEnumerator : IEnumerator<MailItem>
        {
            private readonly MailFolder enumeratedFolder;
            private readonly IEnumerator<long> treeEnumerator;

            public MailEnumerator(MailFolder enumeratedFolder)
            {
                this.enumeratedFolder = enumeratedFolder;
                // When the folder has no tree, treeEnumerator stays null, and MoveNext returns
                // false at once without touching it.
                if (this.enumeratedFolder.tree != null)
                {
                    this.treeEnumerator = enumeratedFolder.tree.GetEnumerator();
                }
            }

            ~MailEnumerator()
            {
                this.Dispose();
            }

            #region Disposing

            public virtual void Dispose()
            {
                GC.SuppressFinalize(this);
            }

            #endregion

            #region IEnumerator<MailItem> Members

            public MailItem Current
            {
                // Every read of Current builds a new MailItem from the current tree value, so the
                // Deleted check in MoveNext and the caller's own read get separate objects.
                get { return new MailItem(enumeratedFolder, treeEnumerator.Current); }
            }

            #endregion

            #region IEnumerator Members

            object IEnumerator.Current
            {
                get { return this.Current; }
            }

            public void Reset()
            {
                if (enumeratedFolder.tree != null)
                {
                    treeEnumerator.Reset();
                }
            }

            public bool MoveNext()
            {
                if (enumeratedFolder.tree == null)
                {
                    return false;
                }
                // Loops past deleted entries: it returns true only when positioned on a
                // non-deleted item, and false once the tree is exhausted.
                while (true)
                {
                    if (!treeEnumerator.MoveNext())
                    {
                        return false;
                    }
                    if (!Current.Deleted)
	                {
	                    break;
	                }
                } 
                return true;
            }

            #endregion
        }
    }
}
