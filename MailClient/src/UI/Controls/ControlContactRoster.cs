/*
 * Shows a folder's contacts in a two-column grid (status picture and caption) and keeps the grid
 * current. Setting ActiveFolder creates a view of the folder ordered by caption. Every change of
 * that view, and every change of ShowOnlyOnline or SortByOnlineStatus, runs refill, which rebuilds
 * the list the grid is bound to. The status picture comes from the contact's first messenger,
 * while filtering and sorting use the highest status over all its messengers. Double-clicking a
 * cell passes the focused contact to formContact.ShowContactForm.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MailClient.Collections;
using MailClient.Contact;
using MailClient.IM;
using MailClient.Storage;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Contact;
using MailClient.UI.Controls.ControlDataGrid;
using MailClient.UI.Forms;
using MailClient.UI.IM;

namespace MailClient.UI.Controls
{
    /// <summary>
    /// The contacts of a folder as the sidebar shows them: each with the status picture of its
    /// messenger, by name, or the most available first. It can hide the contacts that are not
    /// online. The list follows the folder's changes.
    /// </summary>
    public class ControlContactRoster : UserControl, IUIDispatcher
    {
        private readonly ControlDataGrid.ControlDataGrid dataGrid;
        /// <summary>
        /// The grid reads its rows from this list through SetDataSource, and refill clears and
        /// refills it on each change.
        /// </summary>
        private readonly BindableList<ContactItem> shown = new BindableList<ContactItem>();
        private Folder activeFolder;
        /// <summary>
        /// This is the folder view the control owns. It is unsubscribed and disposed when the
        /// folder changes and when the control is disposed, and it is null while no folder is set.
        /// </summary>
        private IItemCollectionView<ContactItem> view;
        private bool showOnlyOnline;
        private bool sortByOnlineStatus;

        public event EventHandler FocusedContactChanged;

        public event EventHandler ShowOnlineChanged;

        public event EventHandler SortingChanged;

        public ControlContactRoster()
        {
            dataGrid = new ControlDataGrid.ControlDataGrid();
            dataGrid.Dock = DockStyle.Fill;
            dataGrid.ShowColumnHeader = false;
            dataGrid.Editable = false;
            dataGrid.MultiSelect = false;
            dataGrid.AutomaticallyResizeColumnsToFit = true;

            // The status column has no bound value, so the grid asks for its picture through
            // CellNeedImage. Its width is fixed at 20.
            DataGridColumn status = new DataGridColumn("Status", String.Empty, 20);
            status.DisplayMode = DataGridColumn.DisplayModeType.ImageOnly;
            status.UseFixedWidth = true;
            status.FixedWidth = 20;
            status.SetBindingImage((string)null);
            DataGridColumn name = new DataGridColumn("Name", String.Empty, 150);
            name.Binding = "Caption";
            dataGrid.Columns.Add(status);
            dataGrid.Columns.Add(name);

            dataGrid.CellNeedImage += delegate(object sender, DataGridCellNeedValueEventArgs e)
            {
                // A row whose item is not a ContactItem, or whose contact has no messenger, gets
                // no picture.
                IContactIM im = firstMessenger(e.BoundObject as ContactItem);
                e.Value = im == null ? null : OnlineStatusManager.GetOnlineStatusBitmap(im);
            };
            dataGrid.FocusedIndexChanged += delegate
            {
                if (FocusedContactChanged != null)
                {
                    FocusedContactChanged(this, EventArgs.Empty);
                }
            };
            dataGrid.CellDoubleClicked += delegate
            {
                // A form opens only when the focused row holds a ContactItem.
                if (FocusedContact != null)
                {
                    formContact.ShowContactForm(FocusedContact);
                }
            };
            // The grid's key presses and wheel turns are forwarded, so handlers attached to this
            // control receive them too.
            dataGrid.KeyPress += delegate(object sender, KeyPressEventArgs e) { OnKeyPress(e); };
            dataGrid.MouseWheel += delegate(object sender, MouseEventArgs e) { OnMouseWheel(e); };
            dataGrid.SetDataSource(shown);
            this.Controls.Add(dataGrid);
        }

        [Browsable(false)]
        public ControlDataGrid.ControlDataGrid DataGrid
        {
            get { return dataGrid; }
        }

        [Browsable(false)]
        public ContactItem FocusedContact
        {
            get { return dataGrid.FocusedItem as ContactItem; }
        }

        /// <summary>
        /// The folder whose contacts are listed.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Folder ActiveFolder
        {
            get { return activeFolder; }
            set
            {
                // The old view is released before a new one is made, so changes in the old folder
                // stop reaching refill. Setting the same folder again still builds a fresh view,
                // and null leaves the list empty.
                activeFolder = value;
                if (view != null)
                {
                    view.CollectionChanged -= view_CollectionChanged;
                    view.Dispose();
                    view = null;
                }
                if (activeFolder != null)
                {
                    // The view receives this control as its IUIDispatcher, whose Dispatch posts
                    // onto this control's thread.
                    view = activeFolder.CreateView<ContactItem>(this, ContactSort.Caption);
                    view.CollectionChanged += view_CollectionChanged;
                }
                refill();
            }
        }

        /// <summary>
        /// Lists only the contacts whose messenger is online (available, away or busy).
        /// </summary>
        [DefaultValue(false)]
        public bool ShowOnlyOnline
        {
            get { return showOnlyOnline; }
            set
            {
                // The list is rebuilt before ShowOnlineChanged is raised, so handlers see the new
                // rows. The event is raised even when the value did not change.
                showOnlyOnline = value;
                refill();
                if (ShowOnlineChanged != null)
                {
                    ShowOnlineChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Lists the most available contacts first, then by name; otherwise by name only.
        /// </summary>
        [DefaultValue(false)]
        public bool SortByOnlineStatus
        {
            get { return sortByOnlineStatus; }
            set
            {
                // As with ShowOnlyOnline, the list is rebuilt first and the event is raised even
                // when the value is unchanged.
                sortByOnlineStatus = value;
                refill();
                if (SortingChanged != null)
                {
                    SortingChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Opens a new contact of the listed folder.
        /// </summary>
        public void AddNewContact()
        {
            // The folder itself is passed, and it is null when no folder is set.
            formContact.ShowContactForm(activeFolder);
        }

        /// <summary>
        /// Returns the first messenger in the contact's enumeration order, or null for a null
        /// contact or one without messengers.
        /// </summary>
        private static IContactIM firstMessenger(ContactItem contact)
        {
            if (contact != null)
            {
                foreach (IContactIM im in contact.InstantMessengers)
                {
                    return im;
                }
            }
            return null;
        }

        private static OnlineStatus statusOf(ContactItem contact)
        {
            // The result is the highest OnlineStatus value over all messengers, starting from
            // Unknown, so a contact without messengers gets Unknown.
            OnlineStatus best = OnlineStatus.Unknown;
            foreach (IContactIM im in contact.InstantMessengers)
            {
                if (im.Status > best)
                {
                    best = im.Status;
                }
            }
            return best;
        }

        private void view_CollectionChanged(object sender, EventArgs e)
        {
            refill();
        }

        /// <summary>
        /// Lists the folder's contacts again under the current filter and order.
        /// </summary>
        private void refill()
        {
            List<ContactItem> contacts = new List<ContactItem>();
            if (view != null)
            {
                foreach (ContactItem contact in view)
                {
                    // With the filter on, a contact is kept only when its best status compares
                    // above Invisible.
                    if (!showOnlyOnline || statusOf(contact) > OnlineStatus.Invisible)
                    {
                        contacts.Add(contact);
                    }
                }
            }
            if (sortByOnlineStatus)
            {
                // A stable sort keeps the view's order by name within one status.
                List<ContactItem> byName = new List<ContactItem>(contacts);
                // Statuses compare in reverse so the highest comes first. Ties fall back to each
                // contact's position in byName, a copy taken before sorting, because List.Sort
                // alone does not keep equal items in order. Example: names A, B, C with statuses
                // low, high, low end as B, A, C.
                contacts.Sort(delegate(ContactItem x, ContactItem y)
                {
                    int result = statusOf(y).CompareTo(statusOf(x));
                    return result != 0 ? result : byName.IndexOf(x).CompareTo(byName.IndexOf(y));
                });
            }

            dataGrid.BeginUpdate();
            shown.Clear();
            foreach (ContactItem contact in contacts)
            {
                shown.Add(contact);
            }
            dataGrid.EndUpdate();
        }

        void IUIDispatcher.Dispatch(Delegate methodDelegate, params object[] parameters)
        {
            // Calls arriving before the handle exists or after disposal are dropped silently.
            // Otherwise they are queued with BeginInvoke and run later on the control's thread,
            // without the caller waiting.
            if (IsHandleCreated && !IsDisposed)
            {
                BeginInvoke(methodDelegate, parameters);
            }
        }

        bool IUIDispatcher.CheckAccess()
        {
            // This is true when the caller already runs on the thread that owns the control.
            return !InvokeRequired;
        }

        protected override void Dispose(bool disposing)
        {
            // The view is released the same way the ActiveFolder setter does it, so a later folder
            // change cannot call refill on a disposed control.
            if (disposing && view != null)
            {
                view.CollectionChanged -= view_CollectionChanged;
                view.Dispose();
                view = null;
            }
            base.Dispose(disposing);
        }
    }
}
