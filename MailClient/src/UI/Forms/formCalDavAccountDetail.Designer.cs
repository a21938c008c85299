namespace MailClient.UI.Forms
{
    partial class formCalDavAccountDetail
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(formCalDavAccountDetail));
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOk = new System.Windows.Forms.Button();
            this.tabServer = new System.Windows.Forms.TabPage();
            this.group_Server_Authentication = new System.Windows.Forms.GroupBox();
            this.check_Server_Authenticate = new System.Windows.Forms.CheckBox();
            this.check_Server_RememberPassword = new System.Windows.Forms.CheckBox();
            this.text_Server_Password = new System.Windows.Forms.TextBox();
            this.label_Server_Password = new System.Windows.Forms.Label();
            this.text_Server_LoginName = new System.Windows.Forms.TextBox();
            this.label_Server_LoginName = new System.Windows.Forms.Label();
            this.group_Server_CalDAVLocation = new System.Windows.Forms.GroupBox();
            this.text_General_Location = new System.Windows.Forms.TextBox();
            this.label_Server_Url = new System.Windows.Forms.Label();
            this.tabGeneral = new System.Windows.Forms.TabPage();
            this.group_General_UserInformation = new System.Windows.Forms.GroupBox();
            this.text_General_Email = new System.Windows.Forms.TextBox();
            this.label_General_Email = new System.Windows.Forms.Label();
            this.text_General_Organization = new System.Windows.Forms.TextBox();
            this.label_General_Organization = new System.Windows.Forms.Label();
            this.text_General_UserName = new System.Windows.Forms.TextBox();
            this.label_General_Name = new System.Windows.Forms.Label();
            this.text_General_AccountName = new System.Windows.Forms.TextBox();
            this.label_General_AccountName = new System.Windows.Forms.Label();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabServer.SuspendLayout();
            this.group_Server_Authentication.SuspendLayout();
            this.group_Server_CalDAVLocation.SuspendLayout();
            this.tabGeneral.SuspendLayout();
            this.group_General_UserInformation.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseCompatibleTextRendering = true;
            // 
            // buttonOk
            // 
            this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this.buttonOk, "buttonOk");
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.UseCompatibleTextRendering = true;
            this.buttonOk.Click += new System.EventHandler(this.button3_Click);
            // 
            // tabServer
            // 
            this.tabServer.Controls.Add(this.group_Server_Authentication);
            this.tabServer.Controls.Add(this.group_Server_CalDAVLocation);
            resources.ApplyResources(this.tabServer, "tabServer");
            this.tabServer.Name = "tabServer";
            this.tabServer.UseVisualStyleBackColor = true;
            // 
            // group_Server_Authentication
            // 
            this.group_Server_Authentication.Controls.Add(this.check_Server_Authenticate);
            this.group_Server_Authentication.Controls.Add(this.check_Server_RememberPassword);
            this.group_Server_Authentication.Controls.Add(this.text_Server_Password);
            this.group_Server_Authentication.Controls.Add(this.label_Server_Password);
            this.group_Server_Authentication.Controls.Add(this.text_Server_LoginName);
            this.group_Server_Authentication.Controls.Add(this.label_Server_LoginName);
            resources.ApplyResources(this.group_Server_Authentication, "group_Server_Authentication");
            this.group_Server_Authentication.Name = "group_Server_Authentication";
            this.group_Server_Authentication.TabStop = false;
            // 
            // check_Server_Authenticate
            // 
            resources.ApplyResources(this.check_Server_Authenticate, "check_Server_Authenticate");
            this.check_Server_Authenticate.Name = "check_Server_Authenticate";
            this.check_Server_Authenticate.UseCompatibleTextRendering = true;
            this.check_Server_Authenticate.CheckedChanged += new System.EventHandler(this.cbAuthenticate_CheckedChanged);
            // 
            // check_Server_RememberPassword
            // 
            resources.ApplyResources(this.check_Server_RememberPassword, "check_Server_RememberPassword");
            this.check_Server_RememberPassword.Name = "check_Server_RememberPassword";
            this.check_Server_RememberPassword.UseCompatibleTextRendering = true;
            // 
            // text_Server_Password
            // 
            resources.ApplyResources(this.text_Server_Password, "text_Server_Password");
            this.text_Server_Password.Name = "text_Server_Password";
            // 
            // label_Server_Password
            // 
            resources.ApplyResources(this.label_Server_Password, "label_Server_Password");
            this.label_Server_Password.Name = "label_Server_Password";
            this.label_Server_Password.UseCompatibleTextRendering = true;
            // 
            // text_Server_LoginName
            // 
            resources.ApplyResources(this.text_Server_LoginName, "text_Server_LoginName");
            this.text_Server_LoginName.Name = "text_Server_LoginName";
            // 
            // label_Server_LoginName
            // 
            resources.ApplyResources(this.label_Server_LoginName, "label_Server_LoginName");
            this.label_Server_LoginName.Name = "label_Server_LoginName";
            this.label_Server_LoginName.UseCompatibleTextRendering = true;
            // 
            // group_Server_CalDAVLocation
            // 
            this.group_Server_CalDAVLocation.Controls.Add(this.text_General_Location);
            this.group_Server_CalDAVLocation.Controls.Add(this.label_Server_Url);
            resources.ApplyResources(this.group_Server_CalDAVLocation, "group_Server_CalDAVLocation");
            this.group_Server_CalDAVLocation.Name = "group_Server_CalDAVLocation";
            this.group_Server_CalDAVLocation.TabStop = false;
            this.group_Server_CalDAVLocation.UseCompatibleTextRendering = true;
            // 
            // text_General_Location
            // 
            resources.ApplyResources(this.text_General_Location, "text_General_Location");
            this.text_General_Location.Name = "text_General_Location";
            // 
            // label_Server_Url
            // 
            resources.ApplyResources(this.label_Server_Url, "label_Server_Url");
            this.label_Server_Url.Name = "label_Server_Url";
            this.label_Server_Url.UseCompatibleTextRendering = true;
            // 
            // tabGeneral
            // 
            this.tabGeneral.Controls.Add(this.group_General_UserInformation);
            this.tabGeneral.Controls.Add(this.text_General_AccountName);
            this.tabGeneral.Controls.Add(this.label_General_AccountName);
            resources.ApplyResources(this.tabGeneral, "tabGeneral");
            this.tabGeneral.Name = "tabGeneral";
            this.tabGeneral.UseVisualStyleBackColor = true;
            // 
            // group_General_UserInformation
            // 
            this.group_General_UserInformation.Controls.Add(this.text_General_Email);
            this.group_General_UserInformation.Controls.Add(this.label_General_Email);
            this.group_General_UserInformation.Controls.Add(this.text_General_Organization);
            this.group_General_UserInformation.Controls.Add(this.label_General_Organization);
            this.group_General_UserInformation.Controls.Add(this.text_General_UserName);
            this.group_General_UserInformation.Controls.Add(this.label_General_Name);
            resources.ApplyResources(this.group_General_UserInformation, "group_General_UserInformation");
            this.group_General_UserInformation.Name = "group_General_UserInformation";
            this.group_General_UserInformation.TabStop = false;
            this.group_General_UserInformation.UseCompatibleTextRendering = true;
            // 
            // text_General_Email
            // 
            resources.ApplyResources(this.text_General_Email, "text_General_Email");
            this.text_General_Email.Name = "text_General_Email";
            // 
            // label_General_Email
            // 
            resources.ApplyResources(this.label_General_Email, "label_General_Email");
            this.label_General_Email.Name = "label_General_Email";
            this.label_General_Email.UseCompatibleTextRendering = true;
            // 
            // text_General_Organization
            // 
            resources.ApplyResources(this.text_General_Organization, "text_General_Organization");
            this.text_General_Organization.Name = "text_General_Organization";
            // 
            // label_General_Organization
            // 
            resources.ApplyResources(this.label_General_Organization, "label_General_Organization");
            this.label_General_Organization.Name = "label_General_Organization";
            this.label_General_Organization.UseCompatibleTextRendering = true;
            // 
            // text_General_UserName
            // 
            resources.ApplyResources(this.text_General_UserName, "text_General_UserName");
            this.text_General_UserName.Name = "text_General_UserName";
            // 
            // label_General_Name
            // 
            resources.ApplyResources(this.label_General_Name, "label_General_Name");
            this.label_General_Name.Name = "label_General_Name";
            this.label_General_Name.UseCompatibleTextRendering = true;
            // 
            // text_General_AccountName
            // 
            resources.ApplyResources(this.text_General_AccountName, "text_General_AccountName");
            this.text_General_AccountName.Name = "text_General_AccountName";
            // 
            // label_General_AccountName
            // 
            resources.ApplyResources(this.label_General_AccountName, "label_General_AccountName");
            this.label_General_AccountName.Name = "label_General_AccountName";
            this.label_General_AccountName.UseCompatibleTextRendering = true;
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabGeneral);
            this.tabControl1.Controls.Add(this.tabServer);
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            // 
            // formCalDavAccountDetail
            // 
            this.AcceptButton = this.buttonOk;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.buttonCancel;
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.tabControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "formCalDavAccountDetail";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.formAccountDetail_Load);
            this.tabServer.ResumeLayout(false);
            this.group_Server_Authentication.ResumeLayout(false);
            this.group_Server_Authentication.PerformLayout();
            this.group_Server_CalDAVLocation.ResumeLayout(false);
            this.group_Server_CalDAVLocation.PerformLayout();
            this.tabGeneral.ResumeLayout(false);
            this.tabGeneral.PerformLayout();
            this.group_General_UserInformation.ResumeLayout(false);
            this.group_General_UserInformation.PerformLayout();
            this.tabControl1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonOk;
        private System.Windows.Forms.TabPage tabServer;
        private System.Windows.Forms.GroupBox group_Server_CalDAVLocation;
        private System.Windows.Forms.TextBox text_General_Location;
        private System.Windows.Forms.Label label_Server_Url;
        private System.Windows.Forms.TabPage tabGeneral;
        private System.Windows.Forms.GroupBox group_General_UserInformation;
        private System.Windows.Forms.TextBox text_General_Email;
        private System.Windows.Forms.Label label_General_Email;
        private System.Windows.Forms.TextBox text_General_Organization;
        private System.Windows.Forms.Label label_General_Organization;
        private System.Windows.Forms.TextBox text_General_UserName;
        private System.Windows.Forms.Label label_General_Name;
        private System.Windows.Forms.TextBox text_General_AccountName;
        private System.Windows.Forms.Label label_General_AccountName;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.GroupBox group_Server_Authentication;
        private System.Windows.Forms.CheckBox check_Server_Authenticate;
        private System.Windows.Forms.CheckBox check_Server_RememberPassword;
        private System.Windows.Forms.TextBox text_Server_Password;
        private System.Windows.Forms.Label label_Server_Password;
        private System.Windows.Forms.TextBox text_Server_LoginName;
        private System.Windows.Forms.Label label_Server_LoginName;
    }
}
