/*
 * Builds a privacy item from a type, resource identifier and flags given to the constructor. Type
 * and identifier stay fixed, while Flags can still be changed through its setter.
 */
using System;

namespace MailClient.IM
{
    public class PrivacyItemComposer : IPrivacyItem
    {
        private PrivacyItemType type;
        private string resourceIdentifier;
        private PrivacyItemFlags flags;
        
        public PrivacyItemType Type
        {
            get
            {
                return type;
            }
        }
        
        public string ResourceIdentifier
        {
            get
            {
                return resourceIdentifier;
            }
        }
        
        public PrivacyItemFlags Flags
        {
            get
            {
                return flags;
            }
            set
            {
                flags = value;
            }
        }
        
        public PrivacyItemComposer(PrivacyItemType type, string resourceIdentifier,
             PrivacyItemFlags flags)
        {
            this.type = type;
            this.resourceIdentifier = resourceIdentifier;
            this.flags = flags;
        }

        /// <summary>
        /// Always null, so an item built here is not attached to any privacy list.
        /// </summary>
        public IPrivacyList ParentPrivacyList
        {
            get { return null; }
        }
    }
}
