using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using jabber.protocol.x;

namespace MailClient.UI.Controls
{
	/// <summary>
	/// Shows what a Jabber service asks for to register: a data form (XEP-0004), the standard
	/// user name and password, or the plain fields of XEP-0077, one row per field, and writes the
	/// user's answers back.
	/// </summary>
	public class ControlJabberXForm : UserControl
	{
		private const int LabelWidth = 120;
		private const int RowHeight = 26;

		private readonly Dictionary<string, Control> fieldControls = new Dictionary<string, Control>();
		private bool isStandardLoginScreen;
		private int nextTop;

		public ControlJabberXForm()
		{
			this.AutoScroll = true;
			this.Size = new Size(380, 260);
		}

		/// <summary>
		/// Whether the controls are the standard user name and password (no data form).
		/// </summary>
		public bool IsStandardLoginScreen
		{
			get { return isStandardLoginScreen; }
		}

		public string Username
		{
			get { return GetValue("username"); }
		}

		public string Password
		{
			get { return GetValue("password"); }
		}

		/// <summary>
		/// The answer typed for a field, or null when the field is not shown.
		/// </summary>
		public string GetValue(string var)
		{
			Control control;
			if (!fieldControls.TryGetValue(var, out control))
				return null;
			CheckBox check = control as CheckBox;
			if (check != null)
				return check.Checked ? "1" : "0";
			ComboBox combo = control as ComboBox;
			if (combo != null)
				return combo.SelectedItem == null ? null : ((Option)combo.SelectedItem).Value;
			return control.Text;
		}

		public void CreateStandardLoginControls(string instructions)
		{
			clear(instructions);
			isStandardLoginScreen = true;
			addText("username", "User name:", string.Empty, false, false);
			addText("password", "Password:", string.Empty, true, false);
		}

		/// <summary>
		/// One text row per field of XEP-0077 that the service asked for.
		/// </summary>
		public void CreateLegacyControls(string instructions, IEnumerable<string> fields)
		{
			clear(instructions);
			isStandardLoginScreen = false;
			foreach (string field in fields)
				addText(field, char.ToUpperInvariant(field[0]) + field.Substring(1) + ":", string.Empty, field == "password", false);
		}

		public void LoadForm(jabber.protocol.x.Data x)
		{
			clear(x.Instructions);
			isStandardLoginScreen = false;
			foreach (Field field in x.GetFields())
			{
				if (field.Var == null && field.Type != FieldType.fixed_)
					continue;
				string label = (field.Label ?? field.Var) + (field.IsRequired ? " *" : string.Empty);
				switch (field.Type)
				{
					case FieldType.hidden:
						break;
					case FieldType.fixed_:
						addLabel(field.Val ?? string.Empty);
						break;
					case FieldType.boolean:
						CheckBox check = new CheckBox();
						check.Text = label;
						check.Checked = field.Val == "1" || field.Val == "true";
						check.Location = new Point(6, nextTop);
						check.Size = new Size(this.Width - 30, 20);
						add(field.Var, check);
						break;
					case FieldType.list_single:
						ComboBox combo = new ComboBox();
						combo.DropDownStyle = ComboBoxStyle.DropDownList;
						foreach (KeyValuePair<string, string> option in field.GetOptions())
						{
							int index = combo.Items.Add(new Option(option.Key, option.Value));
							if (option.Value == field.Val)
								combo.SelectedIndex = index;
						}
						addRow(label, field.Var, combo);
						break;
					default:
						addText(field.Var, label, field.Val ?? string.Empty, field.Type == FieldType.text_private, field.Type == FieldType.text_multi);
						break;
				}
			}
		}

		/// <summary>
		/// Writes the answers into the fields of the form; hidden and fixed fields keep their
		/// values.
		/// </summary>
		public void FillInResponse(jabber.protocol.x.Data x)
		{
			foreach (Field field in x.GetFields())
			{
				if (field.Var == null)
					continue;
				string value = GetValue(field.Var);
				if (value != null)
					field.Val = value;
			}
		}

		private void clear(string instructions)
		{
			this.SuspendLayout();
			this.Controls.Clear();
			fieldControls.Clear();
			nextTop = 6;
			if (!string.IsNullOrEmpty(instructions))
				addLabel(instructions);
			this.ResumeLayout();
		}

		private void addLabel(string text)
		{
			Label label = new Label();
			label.Text = text;
			label.Location = new Point(6, nextTop);
			label.Size = new Size(this.Width - 30, 40);
			this.Controls.Add(label);
			nextTop += 44;
		}

		private void addText(string var, string label, string value, bool password, bool multiline)
		{
			TextBox text = new TextBox();
			text.Text = value;
			text.Multiline = multiline;
			// After Multiline, whose setter clears the password character.
			text.UseSystemPasswordChar = password;
			if (multiline)
				text.Height = 60;
			addRow(label, var, text);
		}

		private void addRow(string label, string var, Control control)
		{
			Label caption = new Label();
			caption.Text = label;
			caption.Location = new Point(6, nextTop + 3);
			caption.Size = new Size(LabelWidth, 18);
			this.Controls.Add(caption);
			control.Location = new Point(LabelWidth + 12, nextTop);
			control.Width = this.Width - LabelWidth - 36;
			add(var, control);
		}

		private void add(string var, Control control)
		{
			this.Controls.Add(control);
			fieldControls[var] = control;
			nextTop += Math.Max(RowHeight, control.Height + 6);
		}

		/// <summary>
		/// A choice of a list field, shown by its label.
		/// </summary>
		private class Option
		{
			public readonly string Label;
			public readonly string Value;

			public Option(string label, string value)
			{
				this.Label = label;
				this.Value = value;
			}

			public override string ToString()
			{
				return Label ?? Value;
			}
		}
	}
}
