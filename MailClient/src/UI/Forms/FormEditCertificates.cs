/*
 * Shows every certificate known to the security manager in four grids, one per tab (personal,
 * others, authorities, root), and lets the user import, view, change the trust level of and remove
 * them. Each certificate is wrapped in a UICertificate and sorted into one or two bound lists by
 * getCertificateCollections; the same sorting is rerun on removal, so an item leaves exactly the
 * lists it was added to. The four grids share one set of handlers that act on
 * activeControlDatagrid, the grid of the selected tab, so that field must be set before any
 * handler runs. Removals go to the security manager as well, while imports come back from
 * CommonOperations and are only added to the lists here.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

using MailClient.Collections;
using MailClient.UI.Controls.ControlDataGrid;
using MailClient.UI.Security;
using MailClient.Security;

#endregion

namespace MailClient.UI.Forms
{
    /// <summary>
    /// Form for editing the certificates used by the program for signing, encyrption and other crytographic operations.
    /// </summary>
    public partial class FormEditCertificates : ThemeForm
	{
        #region Fields: Private

        /// <summary>
        /// Bound lists, one per tab, that act as data sources for the four grids; a certificate can
        /// appear in two of them at once, such as Personal and Root.
        /// </summary>
        private BindableList<UICertificate> collectionPersonal;
        private BindableList<UICertificate> collectionOthers;
        private BindableList<UICertificate> collectionAuthorities;
        private BindableList<UICertificate> collectionRoot;

        /// <summary>
        /// Grid on the currently selected tab; the import, view, trust level and remove handlers of
        /// all four tabs read it instead of their sender.
        /// </summary>
        private ControlDataGrid activeControlDatagrid;

        /// <summary>
        /// Shared security manager that supplies the certificates to list and receives removals.
        /// </summary>
        SecurityManager securityManager;

        #endregion

        #region Constructor

        /// <summary>
        /// Order matters: the designer controls must exist before the grids are configured, the
        /// lists must exist before loadCertificates fills them and before initializeDataGrids binds
        /// them, and the active grid is picked last so it is never null once the form can raise
        /// events.
        /// </summary>
        public FormEditCertificates()
        {
            securityManager = SecurityManager.Instance;

            this.InitializeComponent();
            this.initializeCollections();
            this.loadCertificates();
            this.initializeDataGrids();
            this.changeActiveControlDataGrid();
        }

        #endregion

        #region API

        /// <summary>
        /// Creates the four empty lists; calling it again would replace lists that the grids are
        /// already bound to.
        /// </summary>
        protected void initializeCollections()
        {
            collectionPersonal = new BindableList<UICertificate>();
            collectionOthers = new BindableList<UICertificate>();
            collectionAuthorities = new BindableList<UICertificate>();
            collectionRoot = new BindableList<UICertificate>();
        }
        /// <summary>
        /// Builds the columns of all four grids and then binds each grid to its list. Column
        /// bindings are property names on UICertificate, with paths such as Certificate.Subject
        /// reaching into the wrapped certificate. The Personal grid shows the subject emails
        /// second, while the other three show associated emails second and subject emails last.
        /// </summary>
        protected void initializeDataGrids()
        {
            DataGridColumn column;

            // Narrow status column drawing the StatusImage icon at a fixed width of 25, with no
            // title.
            column = new DataGridColumn("", 50);
            column.SetBindingImage("StatusImage");
            column.UseFixedWidth = true;
            column.FixedWidth = 25;
            column.ShowSortArrow = false;
            controlDataGrid_Personal_Certificates.Columns.Add(column);

            column = new DataGridColumn(Resources.UI.Forms.SubjectEmails, 100);
            column.Binding = "SubjectEmails";
            column.ShowSortArrow = false;
            controlDataGrid_Personal_Certificates.Columns.Add(column);

            column = new DataGridColumn(Resources.UI.Forms.Subject, 100);
            column.Binding = "Certificate.Subject";
            column.ShowSortArrow = false;
            controlDataGrid_Personal_Certificates.Columns.Add(column);

            column = new DataGridColumn(Resources.UI.Forms.Issuer, 100);
            column.Binding = "Certificate.Issuer";
            column.ShowSortArrow = false;
            controlDataGrid_Personal_Certificates.Columns.Add(column);

            column = new DataGridColumn(Resources.UI.Forms.Serial, 100);
            column.Binding = "Certificate.SerialNumber";
            column.ShowSortArrow = false;
            controlDataGrid_Personal_Certificates.Columns.Add(column);

            column = new DataGridColumn(Resources.UI.Forms.Thumbprint, 100);
            column.Binding = "Certificate.Thumbprint";
            column.ShowSortArrow = false;
            controlDataGrid_Personal_Certificates.Columns.Add(column);


            column = new DataGridColumn("", 50);
            column.SetBindingImage("StatusImage");
            column.UseFixedWidth = true;
            column.FixedWidth = 25;
            column.ShowSortArrow = false;
            controlDataGrid_Others_Certificates.Columns.Add(column);

            column = new DataGridColumn(Resources.UI.Forms.AssociatedEmails, 100);
            column.Binding = "AssociatedEmails";
            column.ShowSortArrow = false;
            controlDataGrid_Others_Certificates.Columns.Add(column);

            column = new DataGridColumn(Resources.UI.Forms.Subject, 100);
            column.Binding = "Certificate.Subject";
            column.ShowSortArrow = false;
            controlDataGrid_Others_Certificates.Columns.Add(column);

            column = new DataGridColumn(Resources.UI.Forms.Issuer, 100);
            column.Binding = "Certificate.Issuer";
            column.ShowSortArrow = false;
            controlDataGrid_Others_Certificates.Columns.Add(column);

            column = new DataGridColumn(Resources.UI.Forms.Serial, 100);
            column.Binding = "Certificate.SerialNumber";
            column.ShowSortArrow = false;
            controlDataGrid_Others_Certificates.Columns.Add(column);

            column = new DataGridColumn(Resources.UI.Forms.Thumbprint, 100);
            column.Binding = "Certificate.Thumbprint";
            column.ShowSortArrow = false;
            controlDataGrid_Others_Certificates.Columns.Add(column);

            column = new DataGridColumn(Resources.UI.Forms.SubjectEmails, 100);
            column.Binding = "SubjectEmails";
            column.ShowSortArrow = false;
            controlDataGrid_Others_Certificates.Columns.Add(column);


            column = new DataGridColumn("", 50);
            column.SetBindingImage("StatusImage");
            column.UseFixedWidth = true;
            column.FixedWidth = 25;
            column.ShowSortArrow = false;
            controlDataGrid_Authorities_Certificates.Columns.Add(column);

            column = new DataGridColumn(Resources.UI.Forms.AssociatedEmails, 100);
            column.Binding = "AssociatedEmails";
            column.ShowSortArrow = false;
            controlDataGrid_Authorities_Certificates.Columns.Add(column);

            column = new DataGridColumn(Resources.UI.Forms.Subject, 100);
            column.Binding = "Certificate.Subject";
            column.ShowSortArrow = false;
            controlDataGrid_Authorities_Certificates.Columns.Add(column);

            column = new DataGridColumn(Resources.UI.Forms.Issuer, 100);
            column.Binding = "Certificate.Issuer";
            column.ShowSortArrow = false;
            controlDataGrid_Authorities_Certificates.Columns.Add(column);

            column = new DataGridColumn(Resources.UI.Forms.Serial, 100);
            column.Binding = "Certificate.SerialNumber";
            column.ShowSortArrow = false;
            controlDataGrid_Authorities_Certificates.Columns.Add(column);

            column = new DataGridColumn(Resources.UI.Forms.Thumbprint, 100);
            column.Binding = "Certificate.Thumbprint";
            column.ShowSortArrow = false;
            controlDataGrid_Authorities_Certificates.Columns.Add(column);

            column = new DataGridColumn(Resources.UI.Forms.SubjectEmails, 100);
            column.Binding = "SubjectEmails";
            column.ShowSortArrow = false;
            controlDataGrid_Authorities_Certificates.Columns.Add(column);


            column = new DataGridColumn("", 50);
            column.SetBindingImage("StatusImage");
            column.FixedWidth = 25;
            column.UseFixedWidth = true;
            column.ShowSortArrow = false;
            controlDataGrid_Root_Certificates.Columns.Add(column);

            column = new DataGridColumn(Resources.UI.Forms.AssociatedEmails, 100);
            column.Binding = "AssociatedEmails";
            column.ShowSortArrow = false;
            controlDataGrid_Root_Certificates.Columns.Add(column);

            column = new DataGridColumn(Resources.UI.Forms.Subject, 100);
            column.Binding = "Certificate.Subject";
            column.ShowSortArrow = false;
            controlDataGrid_Root_Certificates.Columns.Add(column);

            column = new DataGridColumn(Resources.UI.Forms.Issuer, 100);
            column.Binding = "Certificate.Issuer";
            column.ShowSortArrow = false;
            controlDataGrid_Root_Certificates.Columns.Add(column);

            column = new DataGridColumn(Resources.UI.Forms.Serial, 100);
            column.Binding = "Certificate.SerialNumber";
            column.ShowSortArrow = false;
            controlDataGrid_Root_Certificates.Columns.Add(column);

            column = new DataGridColumn(Resources.UI.Forms.Thumbprint, 100);
            column.Binding = "Certificate.Thumbprint";
            column.ShowSortArrow = false;
            controlDataGrid_Root_Certificates.Columns.Add(column);

            column = new DataGridColumn(Resources.UI.Forms.SubjectEmails, 100);
            column.Binding = "SubjectEmails";
            column.ShowSortArrow = false;
            controlDataGrid_Root_Certificates.Columns.Add(column);


            // Binding comes after the columns exist, so the grids never show data without their
            // columns.
            controlDataGrid_Personal_Certificates.SetDataSource(collectionPersonal);
            controlDataGrid_Others_Certificates.SetDataSource(collectionOthers);
            controlDataGrid_Authorities_Certificates.SetDataSource(collectionAuthorities);
            controlDataGrid_Root_Certificates.SetDataSource(collectionRoot);
        }


        /// <summary>
        /// Lazily yields the lists a certificate belongs in, re-reading its properties on every
        /// enumeration. A certificate with a private key goes to Personal, otherwise one with a
        /// subject email goes to Others; independently, a self-signed one goes to Root, otherwise a
        /// CA goes to Authorities. If neither test placed it, it falls back to Others. Example: a
        /// self-signed cert with a private key yields Personal then Root; a plain cert with no key,
        /// no subject email and no CA flag yields only Others.
        /// </summary>
        private IEnumerable<BindableList<UICertificate>> getCertificateCollections(ICertificate certificate)
        {
            bool assigned = false;

            // The first yielded list is the one addCertificateItem checks for duplicates, so the
            // order of these tests matters.
            if (certificate.HasPrivateKey)
            {
                yield return collectionPersonal;
                assigned = true;
            }
            else if (certificate.HasSubjectEmail)
            {
                yield return collectionOthers;
                assigned = true;
            }

            if (certificate.IsSelfSigned)
            {
                yield return collectionRoot;
                assigned = true;
            }
            else if (certificate.IsCertificationAuthority)
            {
                yield return collectionAuthorities;
                assigned = true;
            }

            // Fallback so that every certificate lands in at least one list and shows up on some
            // tab.
            if (!assigned)
            {
                yield return collectionOthers;
            }
        }

        /// <summary>
        /// Initial fill; duplicates are not checked because the manager's list is taken as the
        /// full, distinct set.
        /// </summary>
        private void loadCertificates()
        {
            foreach (ICertificate certificate in securityManager.AllCertificates)
            {
                this.addCertificateItem(certificate, false);
            }
        }

        /// <summary>
        /// Wraps the certificate once and adds that same wrapper to every list it belongs in, so a
        /// change seen through one grid is the same object as in the other. When checkIfPresent is
        /// set, only the first list yielded is tested; if the certificate is already there, the
        /// method returns before adding it anywhere, otherwise it is added to all its lists.
        /// </summary>
        private void addCertificateItem(ICertificate certificateItem, bool checkIfPresent)
        {
            UICertificate item = new UICertificate(certificateItem);

            int iteration = 0;
            foreach (BindableList<UICertificate> collection in getCertificateCollections(certificateItem))
            {
                if(checkIfPresent)
                {
                    // The post-increment makes the test true only on the first pass, so later
                    // lists are not searched.
                    if (iteration++ == 0 && collection.Contains(item))
                    {
                        return;
                    }
                }
                collection.Add(item);
            }
        }

        /// <summary>
        /// Picks the file filter from the tab: tab 0 (Personal) uses the personal filter and any
        /// other tab the others filter. The imported certificate is then sorted by its own
        /// properties, so it may appear on a different tab than the one the user was on.
        /// </summary>
        private void importCertificate()
        {

            int tabIndex = tabCertificates.SelectedIndex;

            CommonOperations.CertificateFilter certificateFilter;
            if (tabIndex == 0)
            {
                certificateFilter = CommonOperations.CertificateFilter.personal;
            }
            else
            {
                certificateFilter = CommonOperations.CertificateFilter.others;
            }

            ICertificate certificate = CommonOperations.ImportCertificateFromFile(certificateFilter);

            // A null result adds nothing; otherwise duplicates are checked, since the certificate
            // may already be listed.
            if (certificate != null)
            {
                this.addCertificateItem(certificate, true);
            }



        }

        #endregion

        #region EventHandlers

        private void button_Import_Click(object sender, EventArgs e)
        {
            this.importCertificate();
        }

        private void button_Remove_Click(object sender, EventArgs e)
        {
            this.removeSelectedCertificates(activeControlDatagrid);
        }

        /// <summary>
        /// Delete removes the selection of the active grid and marks the key handled; all other
        /// keys pass through unchanged.
        /// </summary>
        private void controlDataGrid_Certificates_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Delete:
                    this.removeSelectedCertificates(activeControlDatagrid);
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Asks for confirmation, then removes each selected certificate from every list it was
        /// sorted into and from the security manager, and finally moves the focus to a valid row.
        /// Saying No leaves everything unchanged.
        /// </summary>
        private void removeSelectedCertificates(ControlDataGrid controlDataGrid)
        {
            if (MessageBox.Show(this, Resources.UI.Forms.DoYouReallyWantToRemoveSelectedCertificates, Resources.UI.Forms.RemoveCertificates, MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                int indexBeforeRemove = controlDataGrid.FocusedIndex;

                // Copies the selection into a separate list first, so removal walks a fixed
                // snapshot rather than the grid's live selection while the bound lists change.
                List<UICertificate> removeItems = new List<UICertificate>();
                foreach (UICertificate item in controlDataGrid.SelectedItems)
                {
                    removeItems.Add(item);
                }
                
                foreach (UICertificate item in removeItems)
                {
                    // Reruns the same sorting used when adding, so the item also leaves its second
                    // list, for example Personal and Root together.
                    foreach (BindableList<UICertificate> collection in getCertificateCollections(item.Certificate))
                    {
                        collection.Remove(item);
                    }

                    securityManager.RemoveCertificate(item.Certificate);
                }
                
                // Keeps the focus on the same row index if it still exists, else on the last row.
                // Example: 5 rows with focus on index 4, 2 removed, leaves 3 rows; 3 is not above
                // 4, so focus moves to index 2. With focus on index 1 it stays at 1. An emptied
                // grid keeps its focus untouched.
                if (controlDataGrid.DataSource.Count > 0)
                {
                    if (controlDataGrid.DataSource.Count > indexBeforeRemove)
                    {
                        controlDataGrid.FocusedIndex = indexBeforeRemove;
                    }
                    else
                    {
                        controlDataGrid.FocusedIndex = controlDataGrid.DataSource.Count - 1;
                    }
                }
            }
        }

              

        private void controlDataGrid_Certificates_DoubleClick(object sender, EventArgs e)
        {
            viewFocusedCertificate(activeControlDatagrid);
        }

        private void button_View_Click(object sender, EventArgs e)
        {
            viewFocusedCertificate(activeControlDatagrid);
        }

        /// <summary>
        /// Uses the focused row, not the selection, so with several rows selected only one
        /// certificate is shown; a grid with no focused row passes null and nothing happens.
        /// </summary>
        private void viewFocusedCertificate(ControlDataGrid dataGrid)
        {
            this.viewCertificate(dataGrid.FocusedItem as UICertificate);
        }

        /// <summary>
        /// Opens the standard Windows certificate dialog for the underlying X509 certificate, owned
        /// by this form's window handle.
        /// </summary>
        private void viewCertificate(UICertificate certificate)
        {
            if (certificate != null)
            {
                X509Certificate2UI.DisplayCertificate(certificate.Certificate.Certificate, this.Handle);
            }
        }

        private void controlDataGridCertificates_MouseClick(object sender, MouseEventArgs e)
        {
            // The grid opens its action menu (its ContextMenuStrip) itself on a right click, and
            // its DoubleClick event views the focused certificate, so a click needs nothing here.
        }


        /// <summary>
        /// Shows the trust level dialog modally for the certificate and disposes it afterwards.
        /// Only on OK is the active grid repainted, which re-reads StatusImage so the tick or cross
        /// reflects the new trust.
        /// </summary>
        private void viewTrustlevelCertificate(UICertificate certificate)
        {
            if (certificate != null)
            {
                using (FormCertificateTrustlevel formCertificateTrustlevel = new FormCertificateTrustlevel(certificate.Certificate))
                {
                    if(formCertificateTrustlevel.ShowDialog() == DialogResult.OK)
                    {
                        activeControlDatagrid.Invalidate();
                    }
                }
            }
        }


        /// <summary>
        /// Like View, this acts on the focused row of the active grid, not on every selected row.
        /// </summary>
        private void button_Trustlevel_Click(object sender, EventArgs e)
        {
            this.viewTrustlevelCertificate(activeControlDatagrid.FocusedItem as UICertificate);
        }


        /// <summary>
        /// Shows the action menu at the mouse position, converted to screen coordinates, only when
        /// the grid has a focused row, and stores the grid in the menu's Tag.
        /// </summary>
        private void displayCertificateToolStrip(ControlDataGrid dataGrid, MouseEventArgs e)
        {
            if (dataGrid.FocusedItem != null)
            {
                contextMenuStripCertificateActions.Tag = dataGrid;
                contextMenuStripCertificateActions.Show(dataGrid.PointToScreen(e.Location));
            }
        }

        private void toolStripMenuItemView_Click(object sender, EventArgs e)
        {
            this.viewFocusedCertificate(activeControlDatagrid);
        }

        private void toolStripMenuItemRemove_Click(object sender, EventArgs e)
        {
            this.removeSelectedCertificates(activeControlDatagrid);
        }

        private void toolStripMenuItemTrustlevel_Click(object sender, EventArgs e)
        {
            this.viewTrustlevelCertificate(activeControlDatagrid.FocusedItem as UICertificate);
        }

        private void toolStripMenuItemImport_Click(object sender, EventArgs e)
        {
            this.importCertificate();
        }



        /// <summary>
        /// Enables View, Trust level and Remove while at least one row is selected and disables
        /// them otherwise; Import stays enabled so an empty tab can still be filled. The three
        /// handlers below do the same for their own tabs.
        /// </summary>
        private void controlDataGrid_Personal_Certificates_SelectedIndicesChanged(object sender, EventArgs e)
        {
            if (controlDataGrid_Personal_Certificates.SelectedItemsCount > 0)
            {
                button_Personal_View.Enabled = true;
                button_Personal_Trustlevel.Enabled = true;
                button_Personal_Remove.Enabled = true;
            }
            else
            {
                button_Personal_View.Enabled = false;
                button_Personal_Trustlevel.Enabled = false;
                button_Personal_Remove.Enabled = false;
            }
        }

        private void controlDataGrid_Others_Certificates_SelectedIndicesChanged(object sender, EventArgs e)
        {
            if (controlDataGrid_Others_Certificates.SelectedItemsCount > 0)
            {
                button_Others_View.Enabled = true;
                button_Others_Trustlevel.Enabled = true;
                button_Others_Remove.Enabled = true;
            }
            else
            {
                button_Others_View.Enabled = false;
                button_Others_Trustlevel.Enabled = false;
                button_Others_Remove.Enabled = false;
            }
        }

        private void controlDataGrid_Authorities_Certificates_SelectedIndicesChanged(object sender, EventArgs e)
        {
            if (controlDataGrid_Authorities_Certificates.SelectedItemsCount > 0)
            {
                button_Authorities_View.Enabled = true;
                button_Authorities_Trustlevel.Enabled = true;
                button_Authorities_Remove.Enabled = true;
            }
            else
            {
                button_Authorities_View.Enabled = false;
                button_Authorities_Trustlevel.Enabled = false;
                button_Authorities_Remove.Enabled = false;
            }
        }

        private void controlDataGrid_Root_Certificates_SelectedIndicesChanged(object sender, EventArgs e)
        {
            if (controlDataGrid_Root_Certificates.SelectedItemsCount > 0)
            {
                button_Root_View.Enabled = true;
                button_Root_Trustlevel.Enabled = true;
                button_Root_Remove.Enabled = true;
            }
            else
            {
                button_Root_View.Enabled = false;
                button_Root_Trustlevel.Enabled = false;
                button_Root_Remove.Enabled = false;
            }
        }


      

        private void button_Close_Click(object sender, EventArgs e)
        {
            base.Close();
        }


        private void tabCertificates_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.changeActiveControlDataGrid();
        }

        /// <summary>
        /// Maps the tab index to its grid; the cases follow the order in which the designer adds
        /// the tab pages. A tab added without a matching case throws as soon as it is selected,
        /// including during construction.
        /// </summary>
        private void changeActiveControlDataGrid()
        {
            switch (tabCertificates.SelectedIndex)
            {
                case 0:
                    activeControlDatagrid = controlDataGrid_Personal_Certificates;
                    break;
                case 1:
                    activeControlDatagrid = controlDataGrid_Others_Certificates;
                    break;
                case 2:
                    activeControlDatagrid = controlDataGrid_Authorities_Certificates;
                    break;
                case 3:
                    activeControlDatagrid = controlDataGrid_Root_Certificates;
                    break;
                default:
                    throw new NotImplementedException("FormEditCertificates: Switched to Unknown Tab");
            }
        }
        #endregion

        #region Classes

        /// <summary>
        /// Row object for the grids: wraps a certificate and exposes display properties for column
        /// bindings. Equality and hash code come from the wrapped certificate, so a new wrapper for
        /// the same certificate counts as equal to one already listed.
        /// </summary>
        protected class UICertificate
        {
            #region Fields: Private

            private ICertificate certificate;
            /// <summary>
            /// Caches for the joined email strings, filled on first read and never cleared, so
            /// later changes to the certificate's emails are not shown by this wrapper.
            /// </summary>
            private string associatedEmailCache;
            private string subjectEmailCache;

            #endregion

            #region Constructors

            public UICertificate(ICertificate certificate)
            {
                this.certificate = certificate;
            }

            #endregion

            #region Properties

            /// <summary>
            /// Computed on every read, so a repaint picks up trust changes. Revocation wins over
            /// trust: a revoked and trusted certificate shows the cross; one that is neither shows
            /// no icon.
            /// </summary>
            public Image StatusImage
            {
                get
                {
                    if (this.Certificate.IsRevocated)
                    {
                        return Properties.Resources.cross;
                    }
                    else if (this.Certificate.IsTrusted)
                    {
                        return Properties.Resources.tick;
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            /// <summary>
            /// Joins the distinct email addresses of the certificate's email pairs with a comma and
            /// space, keeping first-seen order. Example: pairs with addresses A, B, A give "A, B".
            /// No pairs give an empty string, which is still cached since it is not null.
            /// </summary>
            public string AssociatedEmails
            {
                get
                {
                    if (associatedEmailCache == null)
                    {
                        List<string> emails = new List<string>();
                        foreach (ICertificateEmailPair emailPair in this.Certificate.EmailPairs)
                        {
                            if (!emails.Contains(emailPair.Email))
                            {
                                emails.Add(emailPair.Email);
                            }
                        }
                        associatedEmailCache = String.Join(", ", emails.ToArray());
                    }
                    return associatedEmailCache;
                }
            }

            /// <summary>
            /// Joins the subject emails with a comma and space in their given order, without
            /// removing duplicates; the result is cached like AssociatedEmails.
            /// </summary>
            public string SubjectEmails
            {
                get
                {
                    if (this.subjectEmailCache == null)
                    {
                        List<string> emails = new List<string>();
                        foreach (string emailPair in this.Certificate.SubjectEmails)
                        {
                            emails.Add(emailPair);
                        }
                        subjectEmailCache = String.Join(", ", emails.ToArray());
                    }
                    return subjectEmailCache;
                }
            }
            public ICertificate Certificate
            {
                get
                {
                    return certificate;
                }
            }


            #endregion

            #region Overrides

            /// <summary>
            /// Kept consistent with Equals so that hash-based lookups treat wrappers of equal
            /// certificates as one.
            /// </summary>
            public override int GetHashCode()
            {
                return this.Certificate.GetHashCode();
            }

            /// <summary>
            /// Anything that is not a UICertificate, including null, is unequal; otherwise the
            /// wrapped certificates decide.
            /// </summary>
            public override bool Equals(object obj)
            {
                UICertificate item = obj as UICertificate;

                return (item != null) && this.Certificate.Equals(item.Certificate);
            }

            #endregion

        }
        
        #endregion 
    }
}
