/*
 * Shows a Jabber registration form in ControlJabberXForm, built either from a data form or from
 * legacy instructions and field names. A data form's title replaces the default "Registration".
 * After the dialog closes with OK, the caller either calls FillInResponse to copy the entered
 * values into a data form, or reads the properties, each of which fetches one field by its
 * registration name.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using MailClient.UI.Controls;

namespace MailClient.UI.Forms
{
	/// <summary>
	/// The registration dialog of a Jabber service: its data form, or the plain fields it asked
	/// for (XEP-0077), with OK and Cancel.
	/// </summary>
	public class XDataForm : Form
	{
		private ControlJabberXForm controlForm;
		private Button buttonOk;
		private Button buttonCancel;

		public XDataForm(jabber.protocol.x.Data form)
		{
			InitializeComponent();
			// An empty or missing title keeps "Registration".
			if (!string.IsNullOrEmpty(form.Title))
				this.Text = form.Title;
			this.controlForm.LoadForm(form);
		}

		public XDataForm(string instructions, List<string> fields)
		{
			InitializeComponent();
			this.controlForm.CreateLegacyControls(instructions, fields);
		}

		public void FillInResponse(jabber.protocol.x.Data form)
		{
			this.controlForm.FillInResponse(form);
		}

		/// <summary>
		/// Each property asks controlForm for one field by name; what it returns for a field the
		/// form lacks is up to GetValue.
		/// </summary>
		public string Username { get { return controlForm.GetValue("username"); } }
		public string Nick { get { return controlForm.GetValue("nick"); } }
		public string Password { get { return controlForm.GetValue("password"); } }
		/// <summary>The "name" field of the registration (not the control name).</summary>
		public new string Name { get { return controlForm.GetValue("name"); } }
		public string FirstName { get { return controlForm.GetValue("first"); } }
		public string LastName { get { return controlForm.GetValue("last"); } }
		public string Email { get { return controlForm.GetValue("email"); } }
		public string Address { get { return controlForm.GetValue("address"); } }
		public string City { get { return controlForm.GetValue("city"); } }
		public string State { get { return controlForm.GetValue("state"); } }
		public string Zip { get { return controlForm.GetValue("zip"); } }
		public string Phone { get { return controlForm.GetValue("phone"); } }
		public string Url { get { return controlForm.GetValue("url"); } }
		public string Date { get { return controlForm.GetValue("date"); } }
		public string Misc { get { return controlForm.GetValue("misc"); } }
		public string UserText { get { return controlForm.GetValue("text"); } }
		public string Key { get { return controlForm.GetValue("key"); } }

		/// <summary>
		/// The form is sizable: the field area grows with it, and the buttons stay at the bottom
		/// right.
		/// </summary>
		private void InitializeComponent()
		{
			this.controlForm = new ControlJabberXForm();
			this.buttonOk = new Button();
			this.buttonCancel = new Button();
			this.SuspendLayout();

			this.controlForm.Location = new Point(6, 6);
			this.controlForm.Size = new Size(388, 300);
			this.controlForm.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

			this.buttonOk.Text = "OK";
			this.buttonOk.DialogResult = DialogResult.OK;
			this.buttonOk.Location = new Point(238, 314);
			this.buttonOk.Size = new Size(75, 23);
			this.buttonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new Point(319, 314);
			this.buttonCancel.Size = new Size(75, 23);
			this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

			this.AcceptButton = this.buttonOk;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new Size(400, 344);
			this.Controls.AddRange(new Control[] { this.controlForm, this.buttonOk, this.buttonCancel });
			this.FormBorderStyle = FormBorderStyle.Sizable;
			this.MinimizeBox = false;
			this.MaximizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Registration";
			this.ResumeLayout(false);
		}
	}
}
