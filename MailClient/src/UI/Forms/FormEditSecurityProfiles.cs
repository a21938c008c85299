/*
 * Edits the security profiles held by SecurityManager and holds every change until OK is pressed.
 * Each list entry pairs a stored profile, or null for a new one, with a TemporarySecurityProfile
 * copy. When the selection changes, the form controls are written into the outgoing entry's copy
 * and then filled from the incoming entry's copy. saveChanges flushes the visible controls,
 * creates or updates each stored profile from its copy, sets the default, and then removes the
 * profiles queued for deletion. Helper methods translate between combo indexes and algorithm OIDs
 * plus key lengths. Choosing or clearing a certificate enables or disables the matching sign or
 * encrypt options.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Cryptography;
using MailClient.Security;
using MailClient.Storage.Application.Security;
using MailClient.UI.Forms;

namespace MailClient.UI.Forms {
	public partial class FormEditSecurityProfiles : ThemeForm {
		private SecurityManager securityManager;
		/// <summary>
		/// Entries removed from the list. They reach SecurityManager only in saveChanges, so
		/// closing with Cancel leaves the stored profiles untouched.
		/// </summary>
		private List<SecurityProfileListItem> itemsToDelete;
		/// <summary>
		/// The entry whose data the controls currently show. It can differ from activeItem, the
		/// list selection, and changeActiveProfile compares the two to decide whether the controls
		/// must be saved first.
		/// </summary>
		private SecurityProfileListItem activeProfile;

		public FormEditSecurityProfiles() : this(null) { }

		public FormEditSecurityProfiles(ISecurityProfile selectedProfile) {
			InitializeComponent();

			// The list is owner-drawn with fixed item height, so the height is scaled for the
			// display here rather than derived from the font.
			this.listSecurityProfiles.ItemHeight = DisplaySettingsManager.Instance.Scale(17);

			this.securityManager = SecurityManager.Instance;
			this.itemsToDelete = new List<SecurityProfileListItem>();

			// Selecting index 0 raises SelectedIndexChanged, which loads that entry into the
			// controls. A matching selectedProfile then swaps to its entry through the same
			// handler.
			this.loadSecurityProfiles();

			// select first item
			this.listSecurityProfiles.SelectedIndex = 0;

			if (selectedProfile != null) {
				foreach (SecurityProfileListItem item in this.listSecurityProfiles.Items) {
					// Matches use Equals against the stored profile, so new entries, whose
					// SecurityProfile is null, are never matched.
					if (item.SecurityProfile.Equals(selectedProfile)) {
						this.listSecurityProfiles.SelectedItem = item;
						break;
					}
				}
			}
			this.resizeButtons();
		}

		/// <summary>
		/// Adds one entry per profile in the order AllSecurityProfiles returns them. Each entry
		/// snapshots its profile into a temporary copy at this point.
		/// </summary>
		private void loadSecurityProfiles() {
			SecurityProfileListItem item;
			foreach (var profile in this.securityManager.AllSecurityProfiles) {
				item = new SecurityProfileListItem(profile);
				this.listSecurityProfiles.Items.Add(item);
			}
		}

		private SecurityProfileListItem activeItem {
			get { return this.listSecurityProfiles.SelectedItem as SecurityProfileListItem; }
		}

		private void checkedListSecurityProfiles_SelectedIndexChanged(object sender, EventArgs e) {
			this.changeActiveProfile();
		}

		/// <summary>
		/// The controls are saved only when the previous entry differs from the new selection, so
		/// reselecting the same entry does not overwrite or reload it. The save must come before
		/// activeProfile is reassigned, because afterwards it refers to the new entry.
		/// </summary>
		private void changeActiveProfile() {
			SecurityProfileListItem newItem = this.activeItem;

			if (this.activeProfile != null && this.activeProfile != newItem) {				
				this.saveDataToTemporaryItem(this.activeProfile.TemporaryProfile);				
			}

			if (this.activeProfile != newItem) {
				this.activeProfile = newItem;
				this.loadDataFromTemporaryItem(this.activeProfile.TemporaryProfile);
			}

			this.updateRemoveEnabled();
		}

		/// <summary>
		/// Certificate text boxes use the string properties, which give empty text when no
		/// certificate is set. updateOptionalProperties reads activeItem, not temp, so temp is
		/// expected to belong to the selected entry.
		/// </summary>
		private void loadDataFromTemporaryItem(TemporarySecurityProfile temp) {
			//basic security indormation
			this.textName.Text = temp.Name;
			this.comboAlgorithmEncryption.SelectedIndex = this.getAsymetricAlgorithmIndex(temp.EncryptionAlgorithm, temp.EncryptionAlgorithmKeyLength);
			this.textCertificateEncryption.Text = temp.EncryptionCertificateString;
			this.comboAlgorithmSign.SelectedIndex = this.getHashFunctionIndex(temp.SignatureAlgorithm);
			this.textCertificateSign.Text = temp.SignatureCertificateString;
			this.checkIncludeCertificates.Checked = temp.SendCertificatesWithSignedMessage;
			this.checkEncryptMessages.Checked = temp.EncryptOutgoingMessage;
			this.checkSignMessages.Checked = temp.SignOutgoingMessage;

			this.updateOptionalProperties();
		}

		/// <summary>
		/// Certificates are not read back here because the certificate buttons write them straight
		/// into the active copy. Both encryption fields come from one combo index; for example,
		/// index 2 stores OID "1.2.840.113549.3.2" with key length 64.
		/// </summary>
		private void saveDataToTemporaryItem(TemporarySecurityProfile temp) {
			//basic security indormation
			temp.Name = textName.Text;
			temp.SignatureAlgorithm = this.getHashFunctionOid(this.comboAlgorithmSign.SelectedIndex);
			temp.EncryptionAlgorithm = this.getAsymetricAlgorithmOid(this.comboAlgorithmEncryption.SelectedIndex);
			temp.EncryptionAlgorithmKeyLength = this.getAsymetricAlgorithmKeyLength(this.comboAlgorithmEncryption.SelectedIndex);
			temp.SendCertificatesWithSignedMessage = this.checkIncludeCertificates.Checked;
			temp.EncryptOutgoingMessage = this.checkEncryptMessages.Checked;
			temp.SignOutgoingMessage = this.checkSignMessages.Checked;
		}

		/// <summary>
		/// Writes the name into the copy immediately and repaints the owner-drawn list, so the
		/// entry's label follows the typing.
		/// </summary>
		private void textName_TextChanged(object sender, EventArgs e) {
			this.activeProfile.TemporaryProfile.Name = this.textName.Text;
			this.listSecurityProfiles.Invalidate();
		}

		private void buttonOk_Click(object sender, EventArgs e) {
			this.saveChanges();
		}

		private void saveChanges() {
			// The selected entry's controls have not been saved since it was selected, so they are
			// flushed before any copy is read.
			this.saveDataToTemporaryItem(this.activeItem.TemporaryProfile);

			ISecurityProfile profile;

			foreach (SecurityProfileListItem item in this.listSecurityProfiles.Items) {
				// A null stored profile marks an entry added in this dialog; a new
				// SecurityProfileItem is built from its copy and registered. Existing profiles are
				// updated field by field in place.
				if (item.SecurityProfile == null) {
					profile = new SecurityProfileItem(item.TemporaryProfile.Name,
					item.TemporaryProfile.EncryptionAlgorithm, item.TemporaryProfile.EncryptionAlgorithmKeyLength, item.TemporaryProfile.EncryptionCertificate,
					item.TemporaryProfile.SignatureAlgorithm, item.TemporaryProfile.SignatureCertificate, item.TemporaryProfile.SignOutgoingMessage, item.TemporaryProfile.EncryptOutgoingMessage, item.TemporaryProfile.SendCertificatesWithSignedMessage);
					this.securityManager.AddSecurityProfile(profile);
				}
				else {
					profile = item.SecurityProfile;
					item.SecurityProfile.Name = item.TemporaryProfile.Name;
					item.SecurityProfile.EncryptionAlgorithm = item.TemporaryProfile.EncryptionAlgorithm;
					item.SecurityProfile.EncryptionAlgorithmKeyLength = item.TemporaryProfile.EncryptionAlgorithmKeyLength;
					item.SecurityProfile.EncryptionCertificate = item.TemporaryProfile.EncryptionCertificate;
					item.SecurityProfile.SignatureAlgorithm = item.TemporaryProfile.SignatureAlgorithm;
					item.SecurityProfile.SignatureCertificate = item.TemporaryProfile.SignatureCertificate;
					item.SecurityProfile.SignMessageSettings = item.TemporaryProfile.SignOutgoingMessage;
					item.SecurityProfile.EncryptMessageSettings = item.TemporaryProfile.EncryptOutgoingMessage;
					item.SecurityProfile.SendCertificatesWithSignedMessage = item.TemporaryProfile.SendCertificatesWithSignedMessage;
				}

				// Any entry whose copy carries the default flag becomes SecurityManager's default.
				// buttonSetAsDefault clears the flag on every other entry.
				if (item.TemporaryProfile.DefaultProfile) {
					this.securityManager.DefaultSecurityProfile = profile;
				}
			}

			// Deletions run after the updates. Entries added and removed in the same session have
			// no stored profile, so there is nothing to remove for them.
			foreach (SecurityProfileListItem item in this.itemsToDelete) {
				if (item.SecurityProfile != null) {
					this.securityManager.RemoveSecurityProfile(item.SecurityProfile); 
				}
			}
		}

		/// <summary>
		/// A chosen signing certificate also fills an empty encryption certificate;
		/// buttonSelectEncryptingCertificate_Click mirrors this. updateOptionalProperties then
		/// enables the controls that now have a certificate.
		/// </summary>
		private void buttonSelectSigningCertificate_Click(object sender, EventArgs e) {
			using (FormSelectCertificate form = new FormSelectCertificate(FormSelectCertificate.SelectionFilter.Personal)) {
				if (form.ShowDialog() == DialogResult.OK) {
					activeItem.TemporaryProfile.SignatureCertificate = form.SelectedCertificate;
					this.textCertificateSign.Text = activeItem.TemporaryProfile.SignatureCertificateString;

					if (activeItem.TemporaryProfile.EncryptionCertificate == null) {
						activeItem.TemporaryProfile.EncryptionCertificate = form.SelectedCertificate;
						this.textCertificateEncryption.Text = activeItem.TemporaryProfile.EncryptionCertificateString;
					}

					this.updateOptionalProperties();
				}
			}
		}
		
		/// <summary>
		/// Clearing leaves the other certificate as it is and disables only the sign-related
		/// options.
		/// </summary>
		private void buttonClearSigningCertificate_Click(object sender, EventArgs e) {
			activeItem.TemporaryProfile.SignatureCertificate = null;
			this.textCertificateSign.Text = activeItem.TemporaryProfile.SignatureCertificateString;

			this.updateOptionalProperties();
		}

		private void buttonSelectEncryptingCertificate_Click(object sender, EventArgs e) {
			using (FormSelectCertificate form = new FormSelectCertificate(FormSelectCertificate.SelectionFilter.Personal)) {
				if (form.ShowDialog() == DialogResult.OK) {
					activeItem.TemporaryProfile.EncryptionCertificate = form.SelectedCertificate;
					this.textCertificateEncryption.Text = activeItem.TemporaryProfile.EncryptionCertificateString;

					if (activeItem.TemporaryProfile.SignatureCertificate == null) {
						activeItem.TemporaryProfile.SignatureCertificate = form.SelectedCertificate;
						this.textCertificateSign.Text = activeItem.TemporaryProfile.SignatureCertificateString;
					}

					this.updateOptionalProperties();
				}
			}
		}

		private void buttonClearEncryptingCertificate_Click(object sender, EventArgs e) {
			activeItem.TemporaryProfile.EncryptionCertificate = null;
			this.textCertificateEncryption.Text = activeItem.TemporaryProfile.EncryptionCertificateString;

			this.updateOptionalProperties();
		}

		/// <summary>
		/// Maps a signature OID to its comboAlgorithmSign index. Any OID other than the index-1
		/// value falls to 0, so saving it back stores the index-0 OID.
		/// </summary>
		protected int getHashFunctionIndex(Oid oid) {
			switch (oid.Value) {
				case "1.2.840.113549.2.5":
					return 1;
				case "1.3.14.3.2.26":
				default:
					return 0;
			}
		}

		/// <summary>
		/// Inverse of getHashFunctionIndex. Any index other than 1 yields the index-0 OID.
		/// </summary>
		protected Oid getHashFunctionOid(int index) {
			switch (index) {
				case 1:
					return new Oid("1.2.840.113549.2.5");
				case 0:
				default:
					return new Oid("1.3.14.3.2.26");
			}
		}

		/// <summary>
		/// Maps an OID and key length to one of the five comboAlgorithmEncryption entries. One OID
		/// covers indexes 1, 2 and 4, told apart by key length: 128 gives 1, 64 gives 2, 40 gives
		/// 4, and any other length gives 1. A new profile's OID "1.3.6.1.4.1.4929.1.6" matches no
		/// case, so it shows as index 0.
		/// </summary>
		protected int getAsymetricAlgorithmIndex(Oid oid, int keyLength) {
			switch (oid.Value) {
				case "1.2.840.113549.3.2":
					switch (keyLength) {
						case 64:
							return 2;
						case 40:
							return 4;
						case 128:
						default:
							return 1;
					}
				case "1.3.14.3.2.7":
					return 3;
				case "1.2.840.113549.3.7":
				default:
					return 0;
			}
		}

		/// <summary>
		/// Inverse of getAsymetricAlgorithmIndex for the OID part. Indexes 1, 2 and 4 share one
		/// OID, and unknown indexes fall back to the index-0 OID.
		/// </summary>
		protected Oid getAsymetricAlgorithmOid(int index) {
			switch (index) {
				case 1:
				case 2:
				case 4:
					return new Oid("1.2.840.113549.3.2");
				case 3:
					return new Oid("1.3.14.3.2.7");
				case 0:
				default:
					return new Oid("1.2.840.113549.3.7");
			}
		}

		/// <summary>
		/// Key length paired with each combo index. Indexes 0 and 3, and any unknown index, give 0.
		/// </summary>
		protected int getAsymetricAlgorithmKeyLength(int index) {
			switch (index) {
				case 1:
					return 128;
				case 2:
					return 64;
				case 4:
					return 40;
				case 0:
				case 3:
				default:
					return 0;
			}
		}

		/// <summary>
		/// The new entry starts from TemporarySecurityProfile's null-profile defaults. Selecting it
		/// saves the previous entry and loads those defaults into the controls.
		/// </summary>
		private void buttonAddProfile_Click(object sender, EventArgs e) {
			this.listSecurityProfiles.Items.Add(new SecurityProfileListItem(null));
			this.listSecurityProfiles.SelectedIndex = this.listSecurityProfiles.Items.Count - 1;
		}

		/// <summary>
		/// The default entry cannot be removed. For any other entry, the selection is moved before
		/// RemoveAt, so the change handler saves the outgoing entry while it is still listed and
		/// then loads a neighbour. The next entry is preferred; removing index 2 of three selects
		/// index 1.
		/// </summary>
		private void buttonRemoveProfile_Click(object sender, EventArgs e) {
			int selectedIndex = this.listSecurityProfiles.SelectedIndex;
			if (selectedIndex >= 0) {
				SecurityProfileListItem item = (SecurityProfileListItem)this.listSecurityProfiles.Items[selectedIndex];
				if (!item.TemporaryProfile.DefaultProfile) {
					this.itemsToDelete.Add(item);
					if (selectedIndex < this.listSecurityProfiles.Items.Count - 1) {
						this.listSecurityProfiles.SelectedIndex = selectedIndex + 1;
					}
					else {
						this.listSecurityProfiles.SelectedIndex = selectedIndex - 1;
					}
					this.listSecurityProfiles.Items.RemoveAt(selectedIndex);
				}
				else {
					MessageBox.Show(this, MailClient.Resources.UI.Forms.CannotRemoveDefaultSecurityProfile, MailClient.Resources.UI.Forms.RemovingError, MessageBoxButtons.OK);
				}
			}
		}

		/// <summary>
		/// Clears the flag on every entry before setting it on the selection, so at most one copy
		/// is marked. The repaint updates the default labels, and Remove is disabled for the new
		/// default.
		/// </summary>
		private void buttonSetAsDefault_Click(object sender, EventArgs e) {
			foreach (SecurityProfileListItem item in this.listSecurityProfiles.Items) {
				item.TemporaryProfile.DefaultProfile = false;
			}
			(this.listSecurityProfiles.SelectedItem as SecurityProfileListItem).TemporaryProfile.DefaultProfile = true;
			this.listSecurityProfiles.Invalidate();
			this.updateRemoveEnabled();
		}

		/// <summary>
		/// Gives all four certificate buttons the width of the widest one.
		/// </summary>
		private void resizeButtons() {
			int maxSize = Math.Max(Math.Max(this.buttonClearEncryptingCertificate.Width, this.buttonClearSigningCertificate.Width), Math.Max(this.buttonSelectEncryptingCertificate.Width, this.buttonSelectSigningCertificate.Width));

			this.buttonClearEncryptingCertificate.Width = maxSize;
			this.buttonClearSigningCertificate.Width = maxSize;
			this.buttonSelectEncryptingCertificate.Width = maxSize;
			this.buttonSelectSigningCertificate.Width = maxSize;
		}

		/// <summary>
		/// Remove is disabled when nothing is active or when the active entry is the default.
		/// </summary>
		private void updateRemoveEnabled() {
			this.buttonRemoveProfile.Enabled = (this.activeProfile != null && !this.activeProfile.TemporaryProfile.DefaultProfile);
		}

		/// <summary>
		/// Sign options are enabled only while a signing certificate is set, and encryption options
		/// only while an encryption certificate is set.
		/// </summary>
		private void updateOptionalProperties() {
			this.setSignRelatedEnabled(this.activeItem.TemporaryProfile.SignatureCertificate != null);
			this.setEncryptionRelatedEnabled(this.activeItem.TemporaryProfile.EncryptionCertificate != null);
		}

		/// <summary>
		/// Each Enabled property is assigned only when it differs from the requested state.
		/// </summary>
		private void setEncryptionRelatedEnabled(bool enabled) {
			if (this.checkEncryptMessages.Enabled != enabled)
				this.checkEncryptMessages.Enabled = enabled;
			if (this.comboAlgorithmEncryption.Enabled != enabled)
				this.comboAlgorithmEncryption.Enabled = enabled;
		}

		private void setSignRelatedEnabled(bool enabled) {
			if (this.checkSignMessages.Enabled != enabled)
				this.checkSignMessages.Enabled = enabled;
			if (this.checkIncludeCertificates.Enabled != enabled)
				this.checkIncludeCertificates.Enabled = enabled;
			if (this.comboAlgorithmSign.Enabled != enabled)
				this.comboAlgorithmSign.Enabled = enabled;
		}

		/// <summary>
		/// Owner drawing; e.Index is -1 when there is no item to draw. The text comes from
		/// ToString, so the default marker and the unnamed placeholder appear, and NoPrefix keeps
		/// '&amp;' literal.
		/// </summary>
		private void listSecurityProfiles_DrawItem(object sender, DrawItemEventArgs e) {
			if (e.Index != -1) {
				SecurityProfileListItem item = this.listSecurityProfiles.Items[e.Index] as SecurityProfileListItem;
				e.DrawBackground();

				TextRenderer.DrawText(
					e.Graphics,
					item.ToString(),
					e.Font,
					e.Bounds,
					e.ForeColor,
					TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter | TextFormatFlags.LeftAndRightPadding
				);
			}
		}

		#region HelpClasses

		/// <summary>
		/// List entry linking a stored profile, or null, to the editable copy that all edits go to
		/// until saveChanges.
		/// </summary>
		private class SecurityProfileListItem {
			private ISecurityProfile securityProfile;
			private TemporarySecurityProfile temporaryProfile;

			public SecurityProfileListItem(ISecurityProfile securityProfile) {
				this.securityProfile = securityProfile;
				this.temporaryProfile = new TemporarySecurityProfile(securityProfile);
			}

			/// <summary>
			/// An empty name shows the unnamed placeholder. A default entry formats the name
			/// through the Default resource string.
			/// </summary>
			public override string ToString() {
				string profileName = string.IsNullOrEmpty(this.temporaryProfile.Name) ? MailClient.Resources.UI.Forms.UnnamedSecurityProfile : this.temporaryProfile.Name;
				if (this.temporaryProfile.DefaultProfile) {
					return string.Format(MailClient.Resources.UI.Forms.Default, profileName);
				}
				else {
					return profileName;
				}
			}

			public ISecurityProfile SecurityProfile {
				get { return this.securityProfile; }
			}

			public TemporarySecurityProfile TemporaryProfile {
				get { return this.temporaryProfile; }
			}
		}

		/// <summary>
		/// Editable snapshot of a profile's settings. With a null profile it starts with an empty
		/// name, no certificates, signing and encryption off, certificates included with signed
		/// messages, and not default.
		/// </summary>
		private class TemporarySecurityProfile {
			private string name;
			private Oid encryptionAlgorithm;
			private int encryptionAlgorithmKeyLength;
			private ICertificate encryptionCertificate;
			private Oid signatureAlgorithm;
			private ICertificate signatureCertificate;
			private bool signOutgoingMessage;
			private bool encryptOutgoingMessage;
			private bool sendCertificatesWithSignedMessage;
			private bool defaultProfile;

			public TemporarySecurityProfile(ISecurityProfile securityProfile) {
				if (securityProfile == null) {
					this.name = string.Empty;
					this.encryptionAlgorithm = new Oid("1.3.6.1.4.1.4929.1.6");
					this.encryptionAlgorithmKeyLength = 0;
					this.encryptionCertificate = null;
					this.signatureAlgorithm = new Oid("1.3.14.3.2.26");
					this.signatureCertificate = null;
					this.signOutgoingMessage = false;
					this.encryptOutgoingMessage = false;
					this.sendCertificatesWithSignedMessage = true;
					this.defaultProfile = false;
				}
				else {
					this.name = securityProfile.Name;
					this.encryptionAlgorithm = securityProfile.EncryptionAlgorithm;
					this.encryptionCertificate = securityProfile.EncryptionCertificate;
					this.encryptionAlgorithmKeyLength = securityProfile.EncryptionAlgorithmKeyLength;
					this.signatureAlgorithm = securityProfile.SignatureAlgorithm;
					this.signatureCertificate = securityProfile.SignatureCertificate;
					this.signOutgoingMessage = securityProfile.SignMessageSettings;
					this.encryptOutgoingMessage = securityProfile.EncryptMessageSettings;
					this.sendCertificatesWithSignedMessage = securityProfile.SendCertificatesWithSignedMessage;
					this.defaultProfile = securityProfile.DefaultProfile;
				}
			}

			public string Name {
				get { return this.name; }
				set { this.name = value; }
			}

			public Oid EncryptionAlgorithm {
				get { return this.encryptionAlgorithm; }
				set { this.encryptionAlgorithm = value; }
			}

			public int EncryptionAlgorithmKeyLength {
				get { return this.encryptionAlgorithmKeyLength; }
				set { this.encryptionAlgorithmKeyLength = value; }
			}

			public ICertificate EncryptionCertificate {
				get { return this.encryptionCertificate; }
				set { this.encryptionCertificate = value; }
			}

			/// <summary>
			/// Empty string when no certificate is set; otherwise the certificate's ToString, as
			/// shown in the text box.
			/// </summary>
			public string EncryptionCertificateString {
				get {
					if (this.EncryptionCertificate == null) {
						return string.Empty;
					}
					else {
						return this.EncryptionCertificate.ToString();
					}
				}
			}

			public Oid SignatureAlgorithm {
				get { return this.signatureAlgorithm; }
				set { this.signatureAlgorithm = value; }
			}

			public ICertificate SignatureCertificate {
				get { return this.signatureCertificate; }
				set { this.signatureCertificate = value; }
			}

			public string SignatureCertificateString {
				get {
					if (this.SignatureCertificate == null) {
						return string.Empty;
					}
					else {
						return this.SignatureCertificate.ToString();
					}
				}
			}

			public bool SignOutgoingMessage {
				get { return this.signOutgoingMessage; }
				set { this.signOutgoingMessage = value; }
			}

			public bool EncryptOutgoingMessage {
				get { return this.encryptOutgoingMessage; }
				set { this.encryptOutgoingMessage = value; }
			}

			public bool SendCertificatesWithSignedMessage {
				get { return this.sendCertificatesWithSignedMessage; }
				set { this.sendCertificatesWithSignedMessage = value; }
			}

			public bool DefaultProfile {
				get { return this.defaultProfile; }
				set { this.defaultProfile = value; }
			}
		}

		private class ComboItem {
			private int index;
			private string name;

			public ComboItem(string name, int index) {
				this.name = name;
				this.index = index;
			}

			public string Name {
				get { return this.name; }
			}

			public int Index {
				get { return this.index; }
			}

			public override string ToString() {
				return this.Name;
			}
		}

		#endregion
	}
}
