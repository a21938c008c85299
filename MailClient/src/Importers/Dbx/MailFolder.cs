/*
 * Represents one folder of a mail store being imported, with its parent and subfolder links. When
 * the folder names a data file, the constructor opens it read-only, reads its file header and, if
 * the header has a non-zero root node pointer, builds the node tree over the same stream. The
 * constructor leaves parentFolder null and subFolders empty. InternalPath builds a
 * slash-terminated path by walking up the parent chain, and Items builds a new collection over
 * this folder on each read.
 */
using System;
using System.Collections.Generic;
using System.IO;

using MailClient.Accounts;
using System.Collections;
using MailClient.Mail;
using MailClient.Storage.Query;
using MailClient.Storage.Structure;
using MailClient.Utils;

namespace MailClient.Importers.Dbx
{
    internal class MailFolder
    {
        #region ==[ Variables ]==============================================
        internal FolderInfo folderInfo;
        private FileHeader fileHeader;
        internal TreeCollection tree;
        internal Stream stream;
        internal List<MailFolder> subFolders;
        internal MailFolder parentFolder;
        #endregion

        #region ==[ Properties ]=============================================
        /// <summary>
        /// E.g. a root with DataStore "LocalStore" gives "Local Folders/", and its child "Inbox"
        /// gives "Local Folders/Inbox/"; the LocalStore check replaces only a root's own name.
        /// </summary>
        public string InternalPath
        {
            get
            {
                if (parentFolder != null)
                    return parentFolder.InternalPath + folderInfo.Name + '/';

                if (folderInfo.DataStore == "LocalStore")
                    return "Local Folders/";

                return folderInfo.Name + '/';
            }
        }

        public string Name
        {
            get { return folderInfo.Name; }
        }

        public MailFolder ParentFolder
        {
            get { return parentFolder; }
        }

        public MailItemCollection Items
        {
            get { return new MailItemCollection(this); }
        }

        public IEnumerable<MailFolder> Subfolders
        {
            get { return subFolders.AsReadOnly(); }
        }

        /// <summary>
        /// Every folder reports the default local account, whatever store it came from.
        /// </summary>
        public MailClient.Accounts.IAccount Account
        {
            get { return AccountManager.Instance.DefaultLocalAccount; }
        }
        #endregion

        #region ==[ Construction ]===========================================
        internal MailFolder(string rootFolder, FolderInfo folderInfo)
        {
            this.folderInfo = folderInfo;
                        
            subFolders = new List<MailFolder>();

            // A folder without a file name gets no stream, header or tree; otherwise the stream
            // stays open and is shared with the tree.
            if (!String.IsNullOrEmpty(folderInfo.FileName))
            {
                stream = new FileStream(Path.Combine(rootFolder, folderInfo.FileName), FileMode.Open, FileAccess.Read, FileShare.Read);
                
                fileHeader = new FileHeader(stream);

                // A zero root pointer leaves tree null, so callers must handle a folder that has a
                // file but no tree.
                if (fileHeader.RootNodePtr != 0)
                    tree = new TreeCollection(stream, fileHeader.RootNodePtr);
            }
        }
        #endregion
    }
}
