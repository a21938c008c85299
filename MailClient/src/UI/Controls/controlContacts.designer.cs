namespace MailClient.UI.Controls
{
    partial class controlContacts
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(controlContacts));
            this.imageListContacts = new System.Windows.Forms.ImageList(this.components);
            this.SuspendLayout();
            // 
            // listView
            // 
            resources.ApplyResources(this.listView, "listView");
            // 
            // imageListContacts
            // 
            this.imageListContacts.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListContacts.ImageStream")));
            this.imageListContacts.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListContacts.Images.SetKeyName(0, "");
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Name = "controlContacts";
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ImageList imageListContacts;
    }
}
