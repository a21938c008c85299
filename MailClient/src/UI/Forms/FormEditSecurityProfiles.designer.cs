namespace MailClient.UI.Forms {
	partial class FormEditSecurityProfiles {
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormEditSecurityProfiles));
			this.tableLayoutProperties = new System.Windows.Forms.TableLayoutPanel();
			this.labelName = new System.Windows.Forms.Label();
			this.labelEncryptSettings = new System.Windows.Forms.Label();
			this.labelSignSettings = new System.Windows.Forms.Label();
			this.comboAlgorithmEncryption = new System.Windows.Forms.ComboBox();
			this.textCertificateEncryption = new System.Windows.Forms.TextBox();
			this.buttonSelectEncryptingCertificate = new System.Windows.Forms.Button();
			this.comboAlgorithmSign = new System.Windows.Forms.ComboBox();
			this.buttonSelectSigningCertificate = new System.Windows.Forms.Button();
			this.textCertificateSign = new System.Windows.Forms.TextBox();
			this.checkIncludeCertificates = new System.Windows.Forms.CheckBox();
			this.checkEncryptMessages = new System.Windows.Forms.CheckBox();
			this.checkSignMessages = new System.Windows.Forms.CheckBox();
			this.textName = new System.Windows.Forms.TextBox();
			this.buttonClearSigningCertificate = new System.Windows.Forms.Button();
			this.buttonClearEncryptingCertificate = new System.Windows.Forms.Button();
			this.groupProfileProperties = new System.Windows.Forms.GroupBox();
			this.flowFormOperations = new System.Windows.Forms.FlowLayoutPanel();
			this.button_Close = new System.Windows.Forms.Button();
			this.buttonOk = new System.Windows.Forms.Button();
			this.tableLayoutProfiles = new System.Windows.Forms.TableLayoutPanel();
			this.listSecurityProfiles = new System.Windows.Forms.ListBox();
			this.buttonAddProfile = new System.Windows.Forms.Button();
			this.buttonRemoveProfile = new System.Windows.Forms.Button();
			this.buttonSetAsDefault = new System.Windows.Forms.Button();
			this.tableLayoutProperties.SuspendLayout();
			this.groupProfileProperties.SuspendLayout();
			this.flowFormOperations.SuspendLayout();
			this.tableLayoutProfiles.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutProperties
			// 
			resources.ApplyResources(this.tableLayoutProperties, "tableLayoutProperties");
			this.tableLayoutProperties.Controls.Add(this.labelName, 0, 0);
			this.tableLayoutProperties.Controls.Add(this.labelEncryptSettings, 0, 6);
			this.tableLayoutProperties.Controls.Add(this.labelSignSettings, 0, 4);
			this.tableLayoutProperties.Controls.Add(this.comboAlgorithmEncryption, 1, 7);
			this.tableLayoutProperties.Controls.Add(this.textCertificateEncryption, 1, 6);
			this.tableLayoutProperties.Controls.Add(this.buttonSelectEncryptingCertificate, 2, 6);
			this.tableLayoutProperties.Controls.Add(this.comboAlgorithmSign, 1, 5);
			this.tableLayoutProperties.Controls.Add(this.buttonSelectSigningCertificate, 2, 4);
			this.tableLayoutProperties.Controls.Add(this.textCertificateSign, 1, 4);
			this.tableLayoutProperties.Controls.Add(this.checkIncludeCertificates, 1, 3);
			this.tableLayoutProperties.Controls.Add(this.checkEncryptMessages, 1, 2);
			this.tableLayoutProperties.Controls.Add(this.checkSignMessages, 1, 1);
			this.tableLayoutProperties.Controls.Add(this.textName, 1, 0);
			this.tableLayoutProperties.Controls.Add(this.buttonClearSigningCertificate, 3, 4);
			this.tableLayoutProperties.Controls.Add(this.buttonClearEncryptingCertificate, 3, 6);
			this.tableLayoutProperties.Name = "tableLayoutProperties";
			// 
			// labelName
			// 
			resources.ApplyResources(this.labelName, "labelName");
			this.labelName.Name = "labelName";
			// 
			// labelEncryptSettings
			// 
			resources.ApplyResources(this.labelEncryptSettings, "labelEncryptSettings");
			this.labelEncryptSettings.Name = "labelEncryptSettings";
			// 
			// labelSignSettings
			// 
			resources.ApplyResources(this.labelSignSettings, "labelSignSettings");
			this.labelSignSettings.Name = "labelSignSettings";
			// 
			// comboAlgorithmEncryption
			// 
			resources.ApplyResources(this.comboAlgorithmEncryption, "comboAlgorithmEncryption");
			this.comboAlgorithmEncryption.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboAlgorithmEncryption.FormattingEnabled = true;
			this.comboAlgorithmEncryption.Items.AddRange(new object[] {
            resources.GetString("comboAlgorithmEncryption.Items"),
            resources.GetString("comboAlgorithmEncryption.Items1"),
            resources.GetString("comboAlgorithmEncryption.Items2"),
            resources.GetString("comboAlgorithmEncryption.Items3"),
            resources.GetString("comboAlgorithmEncryption.Items4")});
			this.comboAlgorithmEncryption.Name = "comboAlgorithmEncryption";
			// 
			// textCertificateEncryption
			// 
			resources.ApplyResources(this.textCertificateEncryption, "textCertificateEncryption");
			this.textCertificateEncryption.Name = "textCertificateEncryption";
			// 
			// buttonSelectEncryptingCertificate
			// 
			resources.ApplyResources(this.buttonSelectEncryptingCertificate, "buttonSelectEncryptingCertificate");
			this.buttonSelectEncryptingCertificate.Name = "buttonSelectEncryptingCertificate";
			this.buttonSelectEncryptingCertificate.UseVisualStyleBackColor = true;
			this.buttonSelectEncryptingCertificate.Click += new System.EventHandler(this.buttonSelectEncryptingCertificate_Click);
			// 
			// comboAlgorithmSign
			// 
			resources.ApplyResources(this.comboAlgorithmSign, "comboAlgorithmSign");
			this.comboAlgorithmSign.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboAlgorithmSign.FormattingEnabled = true;
			this.comboAlgorithmSign.Items.AddRange(new object[] {
            resources.GetString("comboAlgorithmSign.Items"),
            resources.GetString("comboAlgorithmSign.Items1")});
			this.comboAlgorithmSign.Name = "comboAlgorithmSign";
			// 
			// buttonSelectSigningCertificate
			// 
			resources.ApplyResources(this.buttonSelectSigningCertificate, "buttonSelectSigningCertificate");
			this.buttonSelectSigningCertificate.Name = "buttonSelectSigningCertificate";
			this.buttonSelectSigningCertificate.UseVisualStyleBackColor = true;
			this.buttonSelectSigningCertificate.Click += new System.EventHandler(this.buttonSelectSigningCertificate_Click);
			// 
			// textCertificateSign
			// 
			resources.ApplyResources(this.textCertificateSign, "textCertificateSign");
			this.textCertificateSign.Name = "textCertificateSign";
			// 
			// checkIncludeCertificates
			// 
			resources.ApplyResources(this.checkIncludeCertificates, "checkIncludeCertificates");
			this.checkIncludeCertificates.Name = "checkIncludeCertificates";
			this.checkIncludeCertificates.UseVisualStyleBackColor = true;
			// 
			// checkEncryptMessages
			// 
			resources.ApplyResources(this.checkEncryptMessages, "checkEncryptMessages");
			this.checkEncryptMessages.Name = "checkEncryptMessages";
			this.checkEncryptMessages.UseVisualStyleBackColor = true;
			// 
			// checkSignMessages
			// 
			resources.ApplyResources(this.checkSignMessages, "checkSignMessages");
			this.checkSignMessages.Name = "checkSignMessages";
			this.checkSignMessages.UseVisualStyleBackColor = true;
			// 
			// textName
			// 
			resources.ApplyResources(this.textName, "textName");
			this.textName.Name = "textName";
			this.textName.TextChanged += new System.EventHandler(this.textName_TextChanged);
			// 
			// buttonClearSigningCertificate
			// 
			resources.ApplyResources(this.buttonClearSigningCertificate, "buttonClearSigningCertificate");
			this.buttonClearSigningCertificate.Name = "buttonClearSigningCertificate";
			this.buttonClearSigningCertificate.UseVisualStyleBackColor = true;
			this.buttonClearSigningCertificate.Click += new System.EventHandler(this.buttonClearSigningCertificate_Click);
			// 
			// buttonClearEncryptingCertificate
			// 
			resources.ApplyResources(this.buttonClearEncryptingCertificate, "buttonClearEncryptingCertificate");
			this.buttonClearEncryptingCertificate.Name = "buttonClearEncryptingCertificate";
			this.buttonClearEncryptingCertificate.UseVisualStyleBackColor = true;
			this.buttonClearEncryptingCertificate.Click += new System.EventHandler(this.buttonClearEncryptingCertificate_Click);
			// 
			// groupProfileProperties
			// 
			resources.ApplyResources(this.groupProfileProperties, "groupProfileProperties");
			this.groupProfileProperties.Controls.Add(this.tableLayoutProperties);
			this.groupProfileProperties.Name = "groupProfileProperties";
			this.groupProfileProperties.TabStop = false;
			// 
			// flowFormOperations
			// 
			resources.ApplyResources(this.flowFormOperations, "flowFormOperations");
			this.flowFormOperations.Controls.Add(this.button_Close);
			this.flowFormOperations.Controls.Add(this.buttonOk);
			this.flowFormOperations.Name = "flowFormOperations";
			// 
			// button_Close
			// 
			this.button_Close.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this.button_Close, "button_Close");
			this.button_Close.Name = "button_Close";
			this.button_Close.UseVisualStyleBackColor = true;
			// 
			// buttonOk
			// 
			this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			resources.ApplyResources(this.buttonOk, "buttonOk");
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.UseVisualStyleBackColor = true;
			this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
			// 
			// tableLayoutProfiles
			// 
			resources.ApplyResources(this.tableLayoutProfiles, "tableLayoutProfiles");
			this.tableLayoutProfiles.Controls.Add(this.listSecurityProfiles, 0, 0);
			this.tableLayoutProfiles.Controls.Add(this.buttonAddProfile, 1, 0);
			this.tableLayoutProfiles.Controls.Add(this.buttonRemoveProfile, 1, 1);
			this.tableLayoutProfiles.Controls.Add(this.buttonSetAsDefault, 1, 2);
			this.tableLayoutProfiles.Name = "tableLayoutProfiles";
			// 
			// listSecurityProfiles
			// 
			resources.ApplyResources(this.listSecurityProfiles, "listSecurityProfiles");
			this.listSecurityProfiles.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.listSecurityProfiles.FormattingEnabled = true;
			this.listSecurityProfiles.Name = "listSecurityProfiles";
			this.tableLayoutProfiles.SetRowSpan(this.listSecurityProfiles, 4);
			this.listSecurityProfiles.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.listSecurityProfiles_DrawItem);
			this.listSecurityProfiles.SelectedIndexChanged += new System.EventHandler(this.checkedListSecurityProfiles_SelectedIndexChanged);
			// 
			// buttonAddProfile
			// 
			resources.ApplyResources(this.buttonAddProfile, "buttonAddProfile");
			this.buttonAddProfile.Name = "buttonAddProfile";
			this.buttonAddProfile.UseVisualStyleBackColor = true;
			this.buttonAddProfile.Click += new System.EventHandler(this.buttonAddProfile_Click);
			// 
			// buttonRemoveProfile
			// 
			resources.ApplyResources(this.buttonRemoveProfile, "buttonRemoveProfile");
			this.buttonRemoveProfile.Name = "buttonRemoveProfile";
			this.buttonRemoveProfile.UseVisualStyleBackColor = true;
			this.buttonRemoveProfile.Click += new System.EventHandler(this.buttonRemoveProfile_Click);
			// 
			// buttonSetAsDefault
			// 
			resources.ApplyResources(this.buttonSetAsDefault, "buttonSetAsDefault");
			this.buttonSetAsDefault.Name = "buttonSetAsDefault";
			this.buttonSetAsDefault.UseVisualStyleBackColor = true;
			this.buttonSetAsDefault.Click += new System.EventHandler(this.buttonSetAsDefault_Click);
			// 
			// FormEditSecurityProfiles
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.tableLayoutProfiles);
			this.Controls.Add(this.groupProfileProperties);
			this.Controls.Add(this.flowFormOperations);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormEditSecurityProfiles";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.tableLayoutProperties.ResumeLayout(false);
			this.tableLayoutProperties.PerformLayout();
			this.groupProfileProperties.ResumeLayout(false);
			this.groupProfileProperties.PerformLayout();
			this.flowFormOperations.ResumeLayout(false);
			this.tableLayoutProfiles.ResumeLayout(false);
			this.tableLayoutProfiles.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.TableLayoutPanel tableLayoutProperties;
		private System.Windows.Forms.ComboBox comboAlgorithmEncryption;
		private System.Windows.Forms.ComboBox comboAlgorithmSign;
		private System.Windows.Forms.TextBox textCertificateEncryption;
		private System.Windows.Forms.TextBox textCertificateSign;
		private System.Windows.Forms.Button buttonSelectSigningCertificate;
		private System.Windows.Forms.Button buttonSelectEncryptingCertificate;
		private System.Windows.Forms.CheckBox checkIncludeCertificates;
		private System.Windows.Forms.CheckBox checkEncryptMessages;
		private System.Windows.Forms.CheckBox checkSignMessages;
		private System.Windows.Forms.GroupBox groupProfileProperties;
		private System.Windows.Forms.FlowLayoutPanel flowFormOperations;
		private System.Windows.Forms.Button button_Close;
		private System.Windows.Forms.Label labelSignSettings;
		private System.Windows.Forms.Label labelEncryptSettings;
		private System.Windows.Forms.Label labelName;
		private System.Windows.Forms.TableLayoutPanel tableLayoutProfiles;
		private System.Windows.Forms.Button buttonAddProfile;
		private System.Windows.Forms.Button buttonRemoveProfile;
		private System.Windows.Forms.TextBox textName;
		private System.Windows.Forms.Button buttonOk;
		private System.Windows.Forms.Button buttonSetAsDefault;
		private System.Windows.Forms.ListBox listSecurityProfiles;
		private System.Windows.Forms.Button buttonClearSigningCertificate;
		private System.Windows.Forms.Button buttonClearEncryptingCertificate;
	}
}
