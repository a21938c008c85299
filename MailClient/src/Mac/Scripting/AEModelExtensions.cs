/*
 * Keeps the scripting object model in step with the app's live objects. Most Update methods take
 * the wrapper array from an earlier call and the current originals, keep the wrappers whose
 * original is still present, and build wrappers for new originals through the matching New helper.
 * They return a fresh mutable array with kept wrappers first, in their old order, then new ones.
 * UpdateMailAttachments instead follows the current attachment order. New wrappers get their
 * container and property name so they can be addressed from scripts.
 */
using MailClient.Accounts;
using MailClient.Mail;
using MailClient.Protocols.Imap;
using MailClient.Protocols.Pop3;
using MailClient.Protocols.Smtp;
using MailClient.Storage.Application.Mail;
using MailClient.UI.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AppKit;
using Foundation;

namespace MailClient.Mac.Scripting
{
    static class AEModelExtensions
    {
        /// <summary>
        /// Accounts are matched by reference, so a replacement instance of the same account gets a
        /// new wrapper. Example: wrappers for [A, B] with current [B, C] return [B's wrapper, a new
        /// wrapper for C].
        /// </summary>
        public static NSMutableArray UpdateReceivingAccounts(this NSObject container, NSMutableArray wrappers, IEnumerable<IAccount> current, string property)
        {
            var currentList = current.ToList();
            var keptWrappers = wrappers.Select(w => (EMFMailAccount)w).Where(w => currentList.Any(c => c == w.underlyingAccount)).ToList();
            // The wrapper type follows the account's runtime type; any other type throws
            // InvalidOperationException and the whole update fails.
            var newWrappers = currentList.Where(c => !wrappers.Select(w => (EMFMailAccount)w).Any(w => w.underlyingAccount == c)).Select(c => c switch
            {
                ImapAccount imap => (EMFMailAccount)new EMFIMAPAccount(imap),
                Pop3Account pop3 => new EMFPOPAccount(pop3),
                SmtpAccount smtp => new EMFSMTPAccount(smtp),
                _ => throw new InvalidOperationException($"Unexpected account type: {c.GetType()}")
            }).ToList();
            // Only new wrappers are given a container and property here; kept wrappers keep what
            // they had.
            foreach (var wrapper in newWrappers) wrapper.SetContainerAndProperty(container, property);
            var array = (NSMutableArray)NSArray.FromObjects(keptWrappers.Concat(newWrappers).Cast<NSObject>().ToArray()).MutableCopy();
            return array;
        }

        /// <summary>
        /// Any section value without a case throws ArgumentOutOfRangeException.
        /// </summary>
        public static formMain.DisplayItemType ToDisplayItemType(this UISection type)
        {
            return type switch
            {
                UISection.Mail => formMain.DisplayItemType.Mail,
                UISection.Calenadar => formMain.DisplayItemType.Event,
                UISection.Tasks => formMain.DisplayItemType.Task,
                UISection.Contacts => formMain.DisplayItemType.Contact,
                UISection.Attachment => formMain.DisplayItemType.IndexedAttachment,
                UISection.Notes => formMain.DisplayItemType.Note,
                UISection.Chat => formMain.DisplayItemType.Chat,
                UISection.Widgets => formMain.DisplayItemType.Widget,
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
            };
        }
        
        /// <summary>
        /// Returns the first form of type T in the collection's enumeration order, or null when
        /// none has that type.
        /// </summary>
        public static T First<T>(this FormCollection fc) where T : Form
        {
            foreach (var f in fc)
            {
                if (f is T tf)
                    return tf;
            }
            return null;
        }

        public static NSMutableArray UpdateRecipients(this NSObject container, NSArray wrappers, IEnumerable<MailAddress> originals, string property)
        {
            // Addresses are compared with EqualAddress, not by reference. A wrapper with a null
            // original never matches and so is dropped. Each element of wrappers must be an
            // EMFMessageAddressee or the cast throws.
            var keptWrappers = wrappers.Where(b => originals.Any(a => ((EMFMessageAddressee)b).original?.EqualAddress(a) ?? false)).ToList();
            var newWrappers = originals.Where(a => !wrappers.Any(b => ((EMFMessageAddressee)b).original?.EqualAddress(a) ?? false)).ToList().Select(a => NewRecipient(container, a, property));
            var allWrappers = keptWrappers.Concat(newWrappers).ToList();
            // Indexes are renumbered on each update to match positions in the result. Example:
            // wrappers [A, B] with originals [B, C] give B index 0 and C index 1.
            for (int i = 0; i < allWrappers.Count; i++)
                ((EMFMessageAddressee)allWrappers[i]).index = i;
            var array = (NSMutableArray)NSArray.FromObjects(allWrappers.ToArray()).MutableCopy();
            return array;
        }

        public static EMFMessageAddressee NewRecipient(this NSObject container, MailAddress address, string property)
        {
            // A null display string becomes an empty NSString.
            var wrapper = new EMFMessageAddressee
            {
                DisplayName = (NSString)(address.ToDisplayString() ?? string.Empty),
                Address = (NSString)address.Address,
                original = address
            };
            wrapper.SetContainerAndProperty(container, property);
            return wrapper;
        }

        /// <summary>
        /// Compose windows are matched by form reference: a wrapper whose form is no longer listed
        /// is dropped, and a listed form without one gets a new wrapper.
        /// </summary>
        public static NSMutableArray UpdateComposeMessages(this NSApplication container, NSMutableArray wrappers, IEnumerable<formSendMail> originals, string property)
        {
            var keptWrappers = wrappers.Where(b => originals.Any(a => ((RENRILIOOutgoingMessage)b).form == a)).ToList();
            var newWrappers = originals.Where(a => !wrappers.Any(b => ((RENRILIOOutgoingMessage)b).form == a)).ToList().Select(a => NewOutgoingMessage(container, a, property));
            var array = (NSMutableArray)NSArray.FromObjects(keptWrappers.Concat(newWrappers).Cast<NSObject>().ToArray()).MutableCopy();
            return array;
        }

        public static RENRILIOOutgoingMessage NewOutgoingMessage(this NSObject container, formSendMail form, string property)
        {
            var wrapper = new RENRILIOOutgoingMessage(form);
            wrapper.SetContainerAndProperty(container, property);
            return wrapper;
        }

        public static NSMutableArray UpdateMainForms(this NSApplication container, NSMutableArray wrappers, IEnumerable<formMain> originals, string property)
        {
            var keptWrappers = wrappers.Where(b => originals.Any(a => ((RENRILIOMainForm)b).form == a)).ToList();
            var newWrappers = originals.Where(a => !wrappers.Any(b => ((RENRILIOMainForm)b).form == a)).ToList().Select(a => NewMainForm(container, a, property));
            var array = (NSMutableArray)NSArray.FromObjects(keptWrappers.Concat(newWrappers).Cast<NSObject>().ToArray()).MutableCopy();
            return array;
        }

        public static RENRILIOMainForm NewMainForm(this NSObject container, formMain form, string property)
        {
            var wrapper = new RENRILIOMainForm(form);
            wrapper.SetContainerAndProperty(container, property);
            return wrapper;
        }

        public static NSMutableArray UpdateControls(this RENRILIOControl container, NSMutableArray wrappers, IEnumerable<Control> originals, string property)
        {
            var keptWrappers = wrappers.Where(b => originals.Any(a => ((RENRILIOControl)b).control == a)).ToList();
            var newWrappers = originals.Where(a => !wrappers.Any(b => ((RENRILIOControl)b).control == a)).ToList().Select(a => NewControl(container, a, property));
            var array = (NSMutableArray)NSArray.FromObjects(keptWrappers.Concat(newWrappers).Cast<NSObject>().ToArray()).MutableCopy();
            return array;
        }

        public static RENRILIOControl NewControl(this NSObject container, Control control, string property)
        {
            var wrapper = new RENRILIOControl(control);
            wrapper.SetContainerAndProperty(container, property);
            return wrapper;
        }

        /// <summary>
        /// Messages are matched by their data object's Oid, so a reloaded MailItem for the same
        /// stored message keeps its wrapper. OfType skips elements that are not EMFMessage instead
        /// of throwing.
        /// </summary>
        public static NSMutableArray UpdateMessages(this EMFMailbox container, NSMutableArray wrappers, IEnumerable<MailItem> current, string property)
        {
            var currentList = current.ToList();
            var keptWrappers = wrappers.OfType<EMFMessage>().Where(w => currentList.Any(m => m.DataObject.Oid == w.mailItem.DataObject.Oid)).Cast<NSObject>().ToList();
            var newWrappers = currentList.Where(m => !wrappers.OfType<EMFMessage>().Any(w => w.mailItem.DataObject.Oid == m.DataObject.Oid)).Select(m => (NSObject)new EMFMessage(m, container, property)).ToList();
            var array = (NSMutableArray)NSArray.FromObjects(keptWrappers.Concat(newWrappers).Cast<NSObject>().ToArray()).MutableCopy();
            return array;
        }

        public static NSMutableArray UpdateMailAttachments(this EMFMessage container, NSMutableArray wrappers, MailItem mailItem, string property)
        {
            // Wrappers for attachments no longer on the item are left out.
            var current = new MailView(mailItem).Attachments;
            var array = new NSMutableArray();
            for (int i = 0; i < current.Count; i++)
            {
                // A wrapper is reused when its Attachment equals the current one. Otherwise a new
                // one is built for this message and property, and either way its index is set to
                // the position.
                var wrapper = wrappers.OfType<EMFAttachment>().FirstOrDefault(w => w.Attachment == current[i]) ?? new EMFAttachment(current[i], mailItem, container, property);
                wrapper.index = i;
                array.Add(wrapper);
            }
            return array;
        }
    }
}
