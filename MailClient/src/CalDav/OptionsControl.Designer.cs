namespace MailClient.CalDav
{
	partial class OptionsControl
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

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OptionsControl));
			this.group_Server_Authentication = new System.Windows.Forms.GroupBox();
			this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
			this.label_LoginName = new System.Windows.Forms.Label();
			this.label_Password = new System.Windows.Forms.Label();
			this.text_Password = new System.Windows.Forms.TextBox();
			this.text_LoginName = new System.Windows.Forms.TextBox();
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.radio_Anonymous = new System.Windows.Forms.RadioButton();
			this.radio_UseIdentityCredentials = new System.Windows.Forms.RadioButton();
			this.radio_UseAccountCredentials = new System.Windows.Forms.RadioButton();
			this.group_Server_CalDAVLocation = new System.Windows.Forms.GroupBox();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.text_Location = new System.Windows.Forms.TextBox();
			this.label_Url = new System.Windows.Forms.Label();
			this.group_Folders = new System.Windows.Forms.GroupBox();
			this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
			this.text_DefaultCalendar = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.button_Select = new System.Windows.Forms.Button();
			this.check_EnableService = new System.Windows.Forms.CheckBox();
			this.table_Top = new System.Windows.Forms.TableLayoutPanel();
			this.group_Server_Authentication.SuspendLayout();
			this.tableLayoutPanel2.SuspendLayout();
			this.flowLayoutPanel1.SuspendLayout();
			this.group_Server_CalDAVLocation.SuspendLayout();
			this.tableLayoutPanel1.SuspendLayout();
			this.group_Folders.SuspendLayout();
			this.tableLayoutPanel3.SuspendLayout();
			this.table_Top.SuspendLayout();
			this.SuspendLayout();
			// 
			// group_Server_Authentication
			// 
			resources.ApplyResources(this.group_Server_Authentication, "group_Server_Authentication");
			this.group_Server_Authentication.Controls.Add(this.tableLayoutPanel2);
			this.group_Server_Authentication.Controls.Add(this.flowLayoutPanel1);
			this.group_Server_Authentication.Name = "group_Server_Authentication";
			this.group_Server_Authentication.TabStop = false;
			// 
			// tableLayoutPanel2
			// 
			resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
			this.tableLayoutPanel2.Controls.Add(this.label_LoginName, 0, 0);
			this.tableLayoutPanel2.Controls.Add(this.label_Password, 0, 1);
			this.tableLayoutPanel2.Controls.Add(this.text_Password, 1, 1);
			this.tableLayoutPanel2.Controls.Add(this.text_LoginName, 1, 0);
			this.tableLayoutPanel2.Name = "tableLayoutPanel2";
			// 
			// label_LoginName
			// 
			resources.ApplyResources(this.label_LoginName, "label_LoginName");
			this.label_LoginName.Name = "label_LoginName";
			this.label_LoginName.UseCompatibleTextRendering = true;
			// 
			// label_Password
			// 
			resources.ApplyResources(this.label_Password, "label_Password");
			this.label_Password.Name = "label_Password";
			this.label_Password.UseCompatibleTextRendering = true;
			// 
			// text_Password
			// 
			resources.ApplyResources(this.text_Password, "text_Password");
			this.text_Password.Name = "text_Password";
			// 
			// text_LoginName
			// 
			resources.ApplyResources(this.text_LoginName, "text_LoginName");
			this.text_LoginName.Name = "text_LoginName";
			// 
			// flowLayoutPanel1
			// 
			resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
			this.flowLayoutPanel1.Controls.Add(this.radio_Anonymous);
			this.flowLayoutPanel1.Controls.Add(this.radio_UseIdentityCredentials);
			this.flowLayoutPanel1.Controls.Add(this.radio_UseAccountCredentials);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			// 
			// radio_Anonymous
			// 
			resources.ApplyResources(this.radio_Anonymous, "radio_Anonymous");
			this.flowLayoutPanel1.SetFlowBreak(this.radio_Anonymous, true);
			this.radio_Anonymous.Name = "radio_Anonymous";
			this.radio_Anonymous.TabStop = true;
			this.radio_Anonymous.UseVisualStyleBackColor = true;
			this.radio_Anonymous.CheckedChanged += new System.EventHandler(this.radio_Authentication_CheckChanged);
			// 
			// radio_UseIdentityCredentials
			// 
			resources.ApplyResources(this.radio_UseIdentityCredentials, "radio_UseIdentityCredentials");
			this.flowLayoutPanel1.SetFlowBreak(this.radio_UseIdentityCredentials, true);
			this.radio_UseIdentityCredentials.Name = "radio_UseIdentityCredentials";
			this.radio_UseIdentityCredentials.TabStop = true;
			this.radio_UseIdentityCredentials.UseVisualStyleBackColor = true;
			this.radio_UseIdentityCredentials.CheckedChanged += new System.EventHandler(this.radio_Authentication_CheckChanged);
			// 
			// radio_UseAccountCredentials
			// 
			resources.ApplyResources(this.radio_UseAccountCredentials, "radio_UseAccountCredentials");
			this.flowLayoutPanel1.SetFlowBreak(this.radio_UseAccountCredentials, true);
			this.radio_UseAccountCredentials.Name = "radio_UseAccountCredentials";
			this.radio_UseAccountCredentials.TabStop = true;
			this.radio_UseAccountCredentials.UseVisualStyleBackColor = true;
			this.radio_UseAccountCredentials.CheckedChanged += new System.EventHandler(this.radio_Authentication_CheckChanged);
			// 
			// group_Server_CalDAVLocation
			// 
			this.group_Server_CalDAVLocation.Controls.Add(this.tableLayoutPanel1);
			resources.ApplyResources(this.group_Server_CalDAVLocation, "group_Server_CalDAVLocation");
			this.group_Server_CalDAVLocation.Name = "group_Server_CalDAVLocation";
			this.group_Server_CalDAVLocation.TabStop = false;
			this.group_Server_CalDAVLocation.UseCompatibleTextRendering = true;
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.text_Location, 1, 0);
			this.tableLayoutPanel1.Controls.Add(this.label_Url, 0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			// 
			// text_Location
			// 
			resources.ApplyResources(this.text_Location, "text_Location");
			this.text_Location.Name = "text_Location";
			// 
			// label_Url
			// 
			resources.ApplyResources(this.label_Url, "label_Url");
			this.label_Url.Name = "label_Url";
			this.label_Url.UseCompatibleTextRendering = true;
			// 
			// group_Folders
			// 
			this.group_Folders.Controls.Add(this.tableLayoutPanel3);
			resources.ApplyResources(this.group_Folders, "group_Folders");
			this.group_Folders.Name = "group_Folders";
			this.group_Folders.TabStop = false;
			// 
			// tableLayoutPanel3
			// 
			resources.ApplyResources(this.tableLayoutPanel3, "tableLayoutPanel3");
			this.tableLayoutPanel3.Controls.Add(this.text_DefaultCalendar, 1, 0);
			this.tableLayoutPanel3.Controls.Add(this.label1, 0, 0);
			this.tableLayoutPanel3.Controls.Add(this.button_Select, 2, 0);
			this.tableLayoutPanel3.Name = "tableLayoutPanel3";
			// 
			// text_DefaultCalendar
			// 
			resources.ApplyResources(this.text_DefaultCalendar, "text_DefaultCalendar");
			this.text_DefaultCalendar.Name = "text_DefaultCalendar";
			this.text_DefaultCalendar.ReadOnly = true;
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			this.label1.UseCompatibleTextRendering = true;
			// 
			// button_Select
			// 
			resources.ApplyResources(this.button_Select, "button_Select");
			this.button_Select.Name = "button_Select";
			this.button_Select.Click += new System.EventHandler(this.button_Select_Click);
			// 
			// check_EnableService
			// 
			resources.ApplyResources(this.check_EnableService, "check_EnableService");
			this.check_EnableService.Name = "check_EnableService";
			this.check_EnableService.UseVisualStyleBackColor = true;
			this.check_EnableService.CheckedChanged += new System.EventHandler(this.check_EnabledService_CheckedChanged);
			// 
			// table_Top
			// 
			resources.ApplyResources(this.table_Top, "table_Top");
			this.table_Top.Controls.Add(this.group_Server_CalDAVLocation, 0, 0);
			this.table_Top.Controls.Add(this.group_Server_Authentication, 0, 1);
			this.table_Top.Controls.Add(this.group_Folders, 0, 2);
			this.table_Top.Name = "table_Top";
			// 
			// $this
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.table_Top);
			this.Controls.Add(this.check_EnableService);
			this.Name = "OptionsControl";
			this.group_Server_Authentication.ResumeLayout(false);
			this.group_Server_Authentication.PerformLayout();
			this.tableLayoutPanel2.ResumeLayout(false);
			this.tableLayoutPanel2.PerformLayout();
			this.flowLayoutPanel1.ResumeLayout(false);
			this.flowLayoutPanel1.PerformLayout();
			this.group_Server_CalDAVLocation.ResumeLayout(false);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.group_Folders.ResumeLayout(false);
			this.tableLayoutPanel3.ResumeLayout(false);
			this.tableLayoutPanel3.PerformLayout();
			this.table_Top.ResumeLayout(false);
			this.table_Top.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.GroupBox group_Server_Authentication;
		private System.Windows.Forms.TextBox text_Password;
        private System.Windows.Forms.Label label_Password;
        private System.Windows.Forms.TextBox text_LoginName;
        private System.Windows.Forms.Label label_LoginName;
        private System.Windows.Forms.GroupBox group_Server_CalDAVLocation;
        private System.Windows.Forms.TextBox text_Location;
        private System.Windows.Forms.Label label_Url;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
		private System.Windows.Forms.RadioButton radio_Anonymous;
		private System.Windows.Forms.RadioButton radio_UseIdentityCredentials;
		private System.Windows.Forms.RadioButton radio_UseAccountCredentials;
		private System.Windows.Forms.GroupBox group_Folders;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
		private System.Windows.Forms.TextBox text_DefaultCalendar;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button button_Select;
		private System.Windows.Forms.CheckBox check_EnableService;
		private System.Windows.Forms.TableLayoutPanel table_Top;

	}
}
