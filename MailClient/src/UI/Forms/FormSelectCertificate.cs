/*
 * Shows a dialog that lists certificates from the security manager, restricted by the chosen
 * filter, and lets the user pick one or import one from a file. Each certificate is wrapped in a
 * UICertificate bound to the data grid, and the trust state of each wrapper is filled in lazily on
 * a background worker that repaints the grid as it goes. The protected constructor must run first
 * to build the grid, the list and the worker, and only then does the public constructor fill the
 * list and start validation. An OK close re-checks the focused certificate and asks before
 * accepting an untrusted one, and any close cancels the worker.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;
using MailClient.Security;
using MailClient.UI.Controls.ControlDataGrid;
using MailClient.UI.Security;
using MailClient.Collections;
using MailClient.Resources.UI;
using MailClient.Properties;

namespace MailClient.UI.Forms
{
	/// <summary>
	/// Form for selecting a certificate.
	/// </summary>
	public class FormSelectCertificate : ThemeForm
	{
		#region Types

		/// <summary>
		/// Class for UI wrapping of a certificate.
		/// </summary>
		protected class UICertificate
		{
			#region Fields

			private ICertificate certificate;
			/// <summary>
			/// Stays null until SubjectEmails is first read, and then holds the joined string for
			/// the life of the wrapper.
			/// </summary>
			private string subjectEmailCache = null;
			private TrustedState trusted = TrustedState.unknown;

			#endregion

			#region Constructors

			/// <summary>
			/// Constructor.
			/// </summary>
			/// <param name="certificate">The wrapped certificate.</param>
			public UICertificate(ICertificate certificate)
			{
				this.certificate = certificate;

                // A revoked certificate starts as no, so Validate skips its expensive check and
                // the cross icon shows at once.
                if (certificate.IsRevocated)
                    this.trusted = TrustedState.no;
			}

			#endregion

			#region Properties

			/// <summary>
			/// Gets the status image.
			/// </summary>
			public Image StatusImage
			{
				get
				{
					// The unknown state yields a null image, so the status cell stays blank until
					// Validate has set a result.
					switch (Trusted)
					{
						case TrustedState.yes:
						return MailClient.Properties.Resources.tick;

						case TrustedState.no:
						return MailClient.Properties.Resources.cross;

						default:
						return null;
					}
				}
			}

			/// <summary>
			/// Gets the subject emails as comma separated emails.
			/// </summary>
			public string SubjectEmails
			{
				get
				{
					// The string is built only once. A certificate with no subject emails yields
					// an empty string, which is not null, so it is not rebuilt either. Two entries
					// become "first, second".
					if (this.subjectEmailCache == null)
					{
						List<string> emails = new List<string>();
						foreach (string email in this.Certificate.SubjectEmails)
							emails.Add(email);

						this.subjectEmailCache = String.Join(", ", emails.ToArray());
					}

					return this.subjectEmailCache;
				}
			}

			/// <summary>
			/// The wrapped certificate.
			/// </summary>
			public ICertificate Certificate
			{
				get { return this.certificate; }
			}

			#endregion

			#region Equals

            /// <summary>
            /// Checks for equality.
            /// </summary>
            /// <param name="obj">Object to check</param>
            /// <returns>If the object is equal to the other object.</returns>
			public override bool Equals(object obj)
			{
				// Equality and the hash both defer to the wrapped certificate, so two wrappers
				// around the same certificate match; buttonImport_Click relies on this through
				// Contains to skip duplicates.
				UICertificate other = obj as UICertificate;

                return other != null && this.Certificate.Equals(other.Certificate);
			}

			/// <summary>
			/// Calculates a hash.
			/// </summary>
			/// <returns>Hash code.</returns>
			public override int GetHashCode()
			{
				return this.Certificate.GetHashCode();
			}

			#endregion

			#region Methods

			/// <summary>
			/// The state if a certificate has been checked.
			/// </summary>
			public TrustedState Trusted
			{
				get { return this.trusted; }
				protected set { this.trusted = value; }
			}

			/// <summary>
			/// Validates the certificate. 
			/// This has to be done, because building certificates is expensive, 
			/// so we delay that until it is really needed.
			/// </summary>
			public void Validate()
			{
                // The check runs only while the state is unknown. A null result from
                // Certificate.Validate(true) means trusted, and any non-null result means not
                // trusted.
                if (this.Trusted == TrustedState.unknown)
				{
                    if (this.Certificate.Validate(true) == null)
						this.Trusted = TrustedState.yes;
					else
						this.Trusted = TrustedState.no;
				}
			}

			#endregion

			#region Types

			/// <summary>
			/// State if a certificate is trusted.
			/// </summary>
			public enum TrustedState
			{
				unknown,
				yes,
				no
			}

			#endregion
		}

		/// <summary>
		/// Filter to select certificates
		/// </summary>
		public enum SelectionFilter
		{
			/// <summary>
			/// No filter, just return all certificates
			/// </summary>
			All,
			/// <summary>
			/// Only show certificates having a private key
			/// </summary>
			Personal,
			/// <summary>
			/// Only show certificates that have no private keys
			/// </summary>
			Other
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="filter">Set the selection filter</param>
		public FormSelectCertificate(SelectionFilter filter) : this()
		{
			// The filter is kept so that buttonImport_Click applies the same restriction to
			// imported certificates.
			this.filter = filter;

			switch (filter)
			{
				case SelectionFilter.Other:
					this.fillList(SecurityManager.Instance.OtherCertificates);
					break;

				case SelectionFilter.Personal:
					this.fillList(SecurityManager.Instance.PersonalCertificates);
					break;

				default:
					this.fillList(SecurityManager.Instance.AllCertificates);
					break;
			}
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		protected FormSelectCertificate()
		{
			// The grid control is created here, so this call must come before initDatagrid adds
			// columns to it.
			this.InitializeComponent();

			this.initDatagrid();

			this.uiCertificates = new BindableList<UICertificate>();

			this.worker = new BackgroundWorker();
			this.worker.WorkerSupportsCancellation = true;
			this.worker.DoWork += new DoWorkEventHandler(this.worker_DoWork);
			this.worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.worker_RunWorkerCompleted);
		}

		#endregion

		#region Methods

		/// <summary>
		/// Initializes the GUI.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormSelectCertificate));
			this.flowLayoutActionButtons = new System.Windows.Forms.FlowLayoutPanel();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonOk = new System.Windows.Forms.Button();
			this.controlDataGridCertificates = new MailClient.UI.Controls.ControlDataGrid.ControlDataGrid();
			this.buttonImport = new System.Windows.Forms.Button();
			this.flowLayoutActionButtons.SuspendLayout();
			this.SuspendLayout();
			// 
			// flowLayoutActionButtons
			// 
			resources.ApplyResources(this.flowLayoutActionButtons, "flowLayoutActionButtons");
			this.flowLayoutActionButtons.Controls.Add(this.buttonCancel);
			this.flowLayoutActionButtons.Controls.Add(this.buttonOk);
			this.flowLayoutActionButtons.Name = "flowLayoutActionButtons";
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this.buttonCancel, "buttonCancel");
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			// 
			// buttonOk
			// 
			this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			resources.ApplyResources(this.buttonOk, "buttonOk");
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.UseVisualStyleBackColor = true;
			// 
			// controlDataGridCertificates
			// 
			resources.ApplyResources(this.controlDataGridCertificates, "controlDataGridCertificates");
			this.controlDataGridCertificates.AutoHeight = false;
			this.controlDataGridCertificates.AutomaticallyResizeColumnsToFit = false;
			this.controlDataGridCertificates.BackColor = System.Drawing.SystemColors.Window;
			this.controlDataGridCertificates.BindingFontSelectionProperty = null;
			this.controlDataGridCertificates.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.controlDataGridCertificates.CacheVisibleItems = false;
			this.controlDataGridCertificates.CellSpacing = new System.Windows.Forms.Padding(4, 1, 4, 1);
			this.controlDataGridCertificates.ColumnHeaderContextMenuStrip = null;
			this.controlDataGridCertificates.ColumnHeaderHeight = 20;
			this.controlDataGridCertificates.ColumnHeaderSpacing = new System.Windows.Forms.Padding(4, 1, 4, 1);
			this.controlDataGridCertificates.Editable = false;
			this.controlDataGridCertificates.FocusedIndex = -1;
			this.controlDataGridCertificates.FocusedItem = null;
			this.controlDataGridCertificates.FullRowSelect = false;
			this.controlDataGridCertificates.HideSelection = false;
			this.controlDataGridCertificates.HighlightedFontStyle = System.Drawing.FontStyle.Bold;
			this.controlDataGridCertificates.HoveredIndex = -1;
			this.controlDataGridCertificates.HoveredItem = null;
			this.controlDataGridCertificates.HoverSelection = false;
			this.controlDataGridCertificates.MaxAutoHeightRows = 5;
			this.controlDataGridCertificates.MultiLine = false;
			this.controlDataGridCertificates.MultilineHorizontalMargin = 2;
			this.controlDataGridCertificates.MultilineLineHeight = 17;
			this.controlDataGridCertificates.MultilineMaxNumberOfLines = 2;
			this.controlDataGridCertificates.MultilineVerticalMargin = 2;
			this.controlDataGridCertificates.MultiSelect = false;
			this.controlDataGridCertificates.Name = "controlDataGridCertificates";
			this.controlDataGridCertificates.NoDataContextMenuStrip = null;
			this.controlDataGridCertificates.OwnerDraw = false;
			this.controlDataGridCertificates.RowCount = 0;
			this.controlDataGridCertificates.RowHeight = 17;
			this.controlDataGridCertificates.ScrollDownWithNewItems = true;
			this.controlDataGridCertificates.ShowColumnHeader = true;
			this.controlDataGridCertificates.ShowFocusRectangle = true;
			this.controlDataGridCertificates.ShowGrid = false;
			this.controlDataGridCertificates.ShowGridInMultilineMode = true;
			this.controlDataGridCertificates.SortColumn = null;
			this.controlDataGridCertificates.SortOrder = System.Windows.Forms.SortOrder.None;
			this.controlDataGridCertificates.UseBindingFontSelection = false;
			this.controlDataGridCertificates.UseDoubleBuffering = true;
			this.controlDataGridCertificates.UseLetterLookup = false;
			this.controlDataGridCertificates.UseSorting = true;
			this.controlDataGridCertificates.DoubleClick += new System.EventHandler(this.controlDataGridCertificates_DoubleClick);
			this.controlDataGridCertificates.KeyDown += new System.Windows.Forms.KeyEventHandler(this.controlDataGridCertificates_KeyDown);
			// 
			// buttonImport
			// 
			resources.ApplyResources(this.buttonImport, "buttonImport");
			this.buttonImport.Name = "buttonImport";
			this.buttonImport.UseVisualStyleBackColor = true;
			this.buttonImport.Click += new System.EventHandler(this.buttonImport_Click);
			// 
			// $this
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.buttonImport);
			this.Controls.Add(this.controlDataGridCertificates);
			this.Controls.Add(this.flowLayoutActionButtons);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormSelectCertificate";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormSelectCertificate_FormClosed);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormSelectCertificate_FormClosing);
			this.flowLayoutActionButtons.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Fills the UI list.
		/// </summary>
		/// <param name="certificates">Certificates to fill.</param>
		protected void fillList(IEnumerable<ICertificate> certificates)
		{
			// Items are appended to the existing list. The method starts the worker at the end,
			// and a BackgroundWorker throws if started while busy, so it must not be called again
			// while validation is running.
			foreach (ICertificate certificate in certificates)
				this.uiCertificates.Add(new UICertificate(certificate));

			this.controlDataGridCertificates.SetDataSource(this.uiCertificates);
			this.worker.RunWorkerAsync();
		}

		/// <summary>
		/// Inits the datagrid, by adding the columns.
		/// </summary>
		protected void initDatagrid()
		{
			DataGridColumn column;

			// This is the trust icon column, bound to StatusImage and held at a fixed width of 25.
			column = new DataGridColumn("", 50);
			column.SetBindingImage("StatusImage");
			column.UseFixedWidth = true;
			column.FixedWidth = 25;
			column.ShowSortArrow = false;
			this.controlDataGridCertificates.Columns.Add(column);

			column = new DataGridColumn(MailClient.Resources.UI.Forms.Subject, 100);
			// Dotted bindings such as this one read through the wrapper's Certificate property.
			column.Binding = "Certificate.Subject";
			column.ShowSortArrow = false;
			this.controlDataGridCertificates.Columns.Add(column);

			column = new DataGridColumn(MailClient.Resources.UI.Forms.Issuer, 100);
			column.Binding = "Certificate.Issuer";
			column.ShowSortArrow = false;
			this.controlDataGridCertificates.Columns.Add(column);

			column = new DataGridColumn(MailClient.Resources.UI.Forms.Serial, 100);
			column.Binding = "Certificate.SerialNumber";
			column.ShowSortArrow = false;
			this.controlDataGridCertificates.Columns.Add(column);

			column = new DataGridColumn(MailClient.Resources.UI.Forms.SubjectEmails, 100);
			column.Binding = "SubjectEmails";
			column.ShowSortArrow = false;
			this.controlDataGridCertificates.Columns.Add(column);

			column = new DataGridColumn(MailClient.Resources.UI.Forms.NotBefore, 100);
			column.Binding = "Certificate.NotBefore";
			column.ShowSortArrow = false;
			this.controlDataGridCertificates.Columns.Add(column);

			column = new DataGridColumn(MailClient.Resources.UI.Forms.NotAfter, 100);
			column.Binding = "Certificate.NotAfter";
			column.ShowSortArrow = false;
			this.controlDataGridCertificates.Columns.Add(column);

			column = new DataGridColumn(MailClient.Resources.UI.Forms.Thumbprint, 100);
			column.Binding = "Certificate.Thumbprint";
			column.ShowSortArrow = false;
			this.controlDataGridCertificates.Columns.Add(column);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Selected certificate.
		/// </summary>
		public ICertificate SelectedCertificate
		{
			get
			{
				// The selection comes from the focused row. The result is null when no row is
				// focused or when the row is not a UICertificate.
				UICertificate cert = this.controlDataGridCertificates.FocusedItem as UICertificate;

				if (cert != null)
					return cert.Certificate;

				return null;
			}
		}

		#endregion

		#region Events

		#region Worker

		private void worker_DoWork(object sender, DoWorkEventArgs e)
		{
			// Repaints are throttled against this time stamp so the grid is not invalidated after
			// every certificate.
			DateTime lastInvalidate = DateTime.Now;

			foreach (UICertificate cert in this.uiCertificates)
			{
				// Cancellation is checked once per certificate, so a cancel takes effect only
				// after the current Validate call returns.
				if (this.worker.CancellationPending)
				{
					e.Cancel = true;
					return;
				}

				cert.Validate();

				// This tests the seconds component of the elapsed span. For example, 1.2 s since
				// the last repaint gives 1 and triggers a repaint, while 0.8 s gives 0 and does
				// not.
				if (DateTime.Now.Subtract(lastInvalidate).Seconds > 0)
				{
					// The grid is a UI control, so the repaint is marshalled to the UI thread
					// instead of being called from the worker thread.
					this.SafeBeginInvoke(new MethodInvoker(() => this.controlDataGridCertificates.Invalidate()));
					lastInvalidate = DateTime.Now;
				}
			}
		}

		private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// A cancelled run means the form has already closed, so the grid is left alone.
			if (e.Cancelled)
				return;

			// This final repaint shows the icons for certificates validated since the last
			// throttled repaint.
			this.controlDataGridCertificates.Invalidate();
		}

		#endregion

		#region Datagrid

		private void controlDataGridCertificates_DoubleClick(object sender, EventArgs e)
		{
			// Setting DialogResult closes the modal dialog as OK, which goes through the trust
			// check in FormSelectCertificate_FormClosing.
			this.DialogResult = DialogResult.OK;
		}

		private void controlDataGridCertificates_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
				this.DialogResult = DialogResult.Cancel;
		}

		#endregion

		/// <summary>
		/// Checks if the selected certificate is trusted. 
		/// If not, prompt user for accept.
		/// </summary>
		private void FormSelectCertificate_FormClosing(object sender, FormClosingEventArgs e)
		{
			// The check applies only to an OK close that the dialog started itself. Cancel, Escape
			// and closes by the system or the user pass straight through.
			if (this.DialogResult != DialogResult.OK || e.CloseReason != CloseReason.None)
				return;

			ICertificate cert = this.SelectedCertificate;

			if (cert == null)
				return;

            // The certificate is validated again here, synchronously, whatever the worker has
            // reached. Answering No cancels the close and keeps the dialog open.
            if (cert.Validate(true) != null)
				if (MessageBox.Show(MailClient.Resources.UI.Forms.TheSelectedCertificateIsNotTrusted, MailClient.Resources.UI.Forms.UntrustedCertificate, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
					e.Cancel = true;
		}

		/// <summary>
		/// Cancels building of certificates.
		/// </summary>
		private void FormSelectCertificate_FormClosed(object sender, FormClosedEventArgs e)
		{
			// The worker sees the cancel request before its next certificate and then reports a
			// cancelled result.
			if (this.worker.IsBusy)
				this.worker.CancelAsync();
		}

		/// <summary>
		/// Opens filepicker to import a certificate.
		/// </summary>
		private void buttonImport_Click(object sender, EventArgs e)
		{
			// the import button should only import a certificat with the appropriated filter
			// but should also check for the strict case

			ICertificate cert = null;
			// The file picker's certificate filter follows the dialog's selection filter.
			switch (this.filter)
			{
			case SelectionFilter.Other:
				cert = CommonOperations.ImportCertificateFromFile(CommonOperations.CertificateFilter.others);
				break;
			case SelectionFilter.Personal:
				cert = CommonOperations.ImportCertificateFromFile(CommonOperations.CertificateFilter.personal);
				break;
			default:
				cert = CommonOperations.ImportCertificateFromFile(CommonOperations.CertificateFilter.all);
				break;
			}

			// check for strict case
			if (cert != null)
			{
				// Personal requires a private key and Other forbids one; a mismatch discards the
				// import. All accepts any certificate.
				switch (this.filter)
				{
				case SelectionFilter.Other:
					if(cert.HasPrivateKey)
						cert = null;
					break;
				case SelectionFilter.Personal:
					if(! cert.HasPrivateKey)
						cert =null;
					break;
				}
			}

			if (cert != null)
			{
				UICertificate uiCert = new UICertificate(cert);
				// A certificate already in the list is ignored. A new one is validated at once on
				// the UI thread so that its icon is correct when the row appears.
				if (!this.uiCertificates.Contains(uiCert))
				{
					uiCert.Validate();
					this.uiCertificates.Add(uiCert);
				}
			}
		}
		#endregion

		#region Member

		private IContainer components;
		private FlowLayoutPanel flowLayoutActionButtons;
		private Button buttonOk;
		private Button buttonCancel;
		private ControlDataGrid controlDataGridCertificates;
		private Button buttonImport;

		/// <summary>
		/// This list is shared by the grid binding, the worker's loop and the import handler.
		/// </summary>
		private BindableList<UICertificate> uiCertificates;

		private BackgroundWorker worker;

		private SelectionFilter filter;

		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();

			base.Dispose(disposing);
		}
	}
}
