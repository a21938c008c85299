namespace MailClient.UI.Forms {
    
    
    /// <summary>
    /// Represents form for selecting default emoticons
    /// </summary>
    public partial class FormSelectEmoticon : System.Windows.Forms.Form {
        private System.ComponentModel.IContainer components = null;
        
        /// <summary>
        /// Clean up any resources being used
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormSelectEmoticon));
            this.SuspendLayout();
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ControlBox = false;
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.Name = "FormSelectEmoticon";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Deactivate += new System.EventHandler(this.FormSelectEmoticon_Deactivate);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.FormSelectEmoticon_Paint);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.FormSelectEmoticon_MouseDown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormSelectEmoticon_FormClosing);
            this.ResumeLayout(false);

        }
    }
}
