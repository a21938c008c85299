/*
 * Shows a small fixed dialog where the user picks an account type from a drop-down list. Loading
 * the form selects the first entry. Clicking OK maps the chosen index to an AccountType, and the
 * form then exposes that choice. Cancel closes the dialog without touching the stored value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Security.Permissions;

namespace MailClient.UI.Forms
{
    /// <summary>
    /// Dialog for picking the kind of new account; read SelectedAccountType after it closes with
    /// OK.
    /// </summary>
    public class formNewAccount : System.Windows.Forms.Form
    {
        #region winForms Designer
        private System.ComponentModel.IContainer components;

        #endregion

        #region Label
        private System.Windows.Forms.Label labelSelectType;
        #endregion

        #region Button
        private System.Windows.Forms.Button buttonOk;
        private System.Windows.Forms.Button buttonCancel;
        #endregion

        #region ComboBox
        private System.Windows.Forms.ComboBox comboType;
        #endregion

        /// <summary>
        /// Releases the component container only on an explicit dispose, not during finalization,
        /// then lets the base form release its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        #region Enumerations

        /// <summary>
        /// Order must match the combo items, because the OK handler maps the selected index to
        /// these values by position.
        /// </summary>
        public enum AccountType
        {
            POP3,
            Imap,
            CalDav,
            Jabber
        }

        #endregion

        /// <summary>
        /// Texts, sizes and the four combo entries all come from the form's resources. Layout is
        /// suspended while the controls are built, so it runs once at the end. OK and Cancel carry
        /// DialogResult values, so either button closes a modal dialog by itself, and Enter and
        /// Escape reach them through AcceptButton and CancelButton.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(formNewAccount));
            this.labelSelectType = new System.Windows.Forms.Label();
            this.buttonOk = new System.Windows.Forms.Button();
            this.comboType = new System.Windows.Forms.ComboBox();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelSelectType
            // 
            resources.ApplyResources(this.labelSelectType, "labelSelectType");
            this.labelSelectType.Name = "labelSelectType";
            // 
            // buttonOk
            // 
            this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this.buttonOk, "buttonOk");
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Click += new System.EventHandler(this.button1_Click);
            // 
            // comboType
            // 
            this.comboType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboType.FormattingEnabled = true;
            this.comboType.Items.AddRange(new object[] {
            resources.GetString("comboType.Items"),
            resources.GetString("comboType.Items1"),
            resources.GetString("comboType.Items2"),
            resources.GetString("comboType.Items3")});
            resources.ApplyResources(this.comboType, "comboType");
            this.comboType.Name = "comboType";
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.Name = "buttonCancel";
            // 
            // formNewAccount
            // 
            this.AcceptButton = this.buttonOk;
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.SystemColors.Control;
            this.CancelButton = this.buttonCancel;
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.comboType);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.labelSelectType);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "formNewAccount";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.formNewCategory_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion Windows Form Designer generated code

        private AccountType selectedAccountType;

        /// <summary>
        /// Read-only. Only the OK handler writes it, so after Cancel it still holds any earlier OK
        /// choice.
        /// </summary>
        public AccountType SelectedAccountType
        {
            get
            {
                return this.selectedAccountType;
            }
        }

        public formNewAccount()
        {
            //
            // Required for Windows Form Designer support
            //
            this.InitializeComponent();
        }

        /// <summary>
        /// Runs as part of the click, so the field is set by the time ShowDialog returns OK.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            // With no matching case the field keeps its previous value, POP3 at first.
            switch (this.comboType.SelectedIndex)
            {
                case 0:
                    this.selectedAccountType = AccountType.POP3;
                    break;
                case 1:
                    this.selectedAccountType = AccountType.Imap;
                    break;
                case 2:
                    this.selectedAccountType = AccountType.CalDav;
                    break;
                case 3:
                    this.selectedAccountType = AccountType.Jabber;
                    break;
            }
            
        }

        private void formNewCategory_Load(object sender, EventArgs e)
        {
            // Preselects the first entry so the OK handler always sees index 0 to 3, never -1.
            this.comboType.SelectedIndex = 0;
        }
    }
}
