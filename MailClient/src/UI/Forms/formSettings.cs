/*
 * Builds a tabbed options dialog whose controls are filled from the shared Settings instance when
 * it is constructed, and written back to it only when OK is clicked. Yes/no settings are bound
 * through the boolSettings map, so OK writes every check box made by addCheck in one loop. The
 * signatures page keeps two pieces of shown state: the signature in the editor and the account in
 * the account combo. Each show step first stores the previous state, so switching selection,
 * creating or deleting a signature, or pressing OK carries edits into the Signature and
 * MailConfiguration objects.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using MailClient.Accounts;
using MailClient.UI.Mail;

namespace MailClient.UI.Forms
{
	/// <summary>
	/// The preferences the program reads from its settings, on pages: general (0), reading (1),
	/// signatures (2) and calendar (6). OK writes them back; the page to show first is given by its
	/// number. The signatures are stored through SignatureList as they are made and deleted; their
	/// texts and the signatures each mail account puts under its messages are stored when another
	/// signature or account is chosen and on OK.
	/// </summary>
	public class formSettings : Form
	{
		/// <summary>
		/// The numbers of the pages, as callers name them.
		/// </summary>
		private const int GeneralPage = 0;
		private const int ReadingPage = 1;
		private const int SignaturesPage = 2;
		private const int CalendarPage = 6;

		/// <summary>
		/// The index is stored as CalendarFirstDayOfWeek, and the index plus one names the work-day
		/// keys; for example, Sunday at index 6 uses CalendarWorkDay7.
		/// </summary>
		private static readonly string[] dayNames = { "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday" };

		/// <summary>
		/// Values of ReturningRequestMode in the order of the receipt list: never, always, ask.
		/// </summary>
		private static readonly int[] receiptModes = { 0, 1, 2 };

		private readonly Settings.Settings settings = Settings.Settings.Instance;
		/// <summary>
		/// Only boxes made by addCheck are in this map; the seven work-day boxes are written
		/// separately in buttonOk_Click.
		/// </summary>
		private readonly Dictionary<CheckBox, string> boolSettings = new Dictionary<CheckBox, string>();
		private readonly SignatureList signatureList = new SignatureList();

		/// <summary>
		/// The signature whose text the page shows, and the account whose signatures for new
		/// messages, replies and forwards it shows.
		/// </summary>
		private Signature shownSignature;
		private MailAccount shownAccount;

		private TabControl tabs;
		private NumericUpDown numericMarkInterval;
		private ComboBox comboReceipts;
		private DateTimePicker timeWorkDayStart;
		private ComboBox comboFirstDay;
		private CheckBox[] checkWorkDays;
		private ListBox listSignatures;
		private Button buttonNewSignature;
		private Button buttonDeleteSignature;
		private Microsoft.ConsultingServices.HtmlEditor.HtmlEditorControl editorSignature;
		private ComboBox comboSignatureAccount;
		private ComboBox[] comboSignatureFor;
		private Button buttonOk;
		private Button buttonCancel;

		public formSettings(int page)
		{
			InitializeComponent();
			// This runs while shownAccount is null, so all three combos start on (none). Setting
			// index 0 next fires comboSignatureAccount_SelectedIndexChanged, which loads the first
			// account's choices.
			fillSignatures(null);
			if (comboSignatureAccount.Items.Count > 0)
				comboSignatureAccount.SelectedIndex = 0;

			foreach (TabPage tabPage in tabs.TabPages)
			{
				// Tag holds the number given to addPage. If no tab matches, the tab control keeps
				// its first tab selected.
				if ((int)tabPage.Tag == page)
					tabs.SelectedTab = tabPage;
			}
		}

		private void buttonOk_Click(object sender, EventArgs e)
		{
			foreach (KeyValuePair<CheckBox, string> pair in boolSettings)
				settings.SetBoolValue(pair.Value, pair.Key.Checked);

			settings.SetIntValue("MarkInterval", (int)numericMarkInterval.Value);
			// The list index is mapped through receiptModes; for example, "Ask me" at index 2
			// stores 2.
			settings.SetIntValue("ReturningRequestMode", receiptModes[comboReceipts.SelectedIndex]);

			// The invariant "H:mm" format writes half past eight as 8:30, which is the same format
			// InitializeComponent parses.
			settings.SetValue("WorkDayStart", timeWorkDayStart.Value.ToString("H:mm", CultureInfo.InvariantCulture));
			settings.SetIntValue("CalendarFirstDayOfWeek", comboFirstDay.SelectedIndex);
			for (int day = 0; day < 7; day++)
				settings.SetBoolValue("CalendarWorkDay" + (day + 1).ToString(CultureInfo.InvariantCulture), checkWorkDays[day].Checked);
			// The editor text and the account combos are otherwise stored only on selection
			// changes, so they are stored here as well.
			storeSignatureText();
			storeAccountSignatures();
		}

		#region Signatures

		/// <summary>
		/// Lists the stored signatures (selecting the one given) and offers them, besides none,
		/// for the account's new messages, replies and forwards.
		/// </summary>
		private void fillSignatures(Signature selected)
		{
			listSignatures.Items.Clear();
			foreach (ComboBox combo in comboSignatureFor)
			{
				combo.Items.Clear();
				// Index 0 of each combo is this string rather than a Signature, so
				// storeAccountSignatures turns it into null.
				combo.Items.Add("(none)");
			}
			foreach (Signature signature in signatureList)
			{
				listSignatures.Items.Add(signature);
				foreach (ComboBox combo in comboSignatureFor)
					combo.Items.Add(signature);
				// A selected signature whose ID is not found leaves the list without a selection,
				// so showSignature clears and disables the editor.
				if (selected != null && signature.ID == selected.ID)
					listSignatures.SelectedItem = signature;
			}
			showSignature();
			showAccountSignatures();
		}

		private void showSignature()
		{
			// This must run before shownSignature is replaced; otherwise unsaved editor text would
			// be lost when the list selection changes.
			storeSignatureText();
			shownSignature = listSignatures.SelectedItem as Signature;
			editorSignature.InnerHtml = shownSignature == null ? string.Empty : shownSignature.Body;
			editorSignature.Enabled = buttonDeleteSignature.Enabled = shownSignature != null;
		}

		private void storeSignatureText()
		{
			if (shownSignature != null && shownSignature.Body != editorSignature.InnerHtml)
				shownSignature.Body = editorSignature.InnerHtml;
		}

		private void showAccountSignatures()
		{
			// With no account shown, these three nulls keep every combo on (none).
			Signature[] chosen = new Signature[3];
			if (shownAccount != null)
				chosen = new Signature[] { shownAccount.MailConfiguration.SignatureForNew, shownAccount.MailConfiguration.SignatureForReplies, shownAccount.MailConfiguration.SignatureForForwards };
			for (int i = 0; i < comboSignatureFor.Length; i++)
			{
				// Each combo is reset to (none) first, so a chosen signature that is no longer
				// listed, such as one just deleted, shows as none.
				comboSignatureFor[i].SelectedIndex = 0;
				foreach (object item in comboSignatureFor[i].Items)
				{
					if (chosen[i] != null && item is Signature && ((Signature)item).ID == chosen[i].ID)
						comboSignatureFor[i].SelectedItem = item;
				}
			}
		}

		private void storeAccountSignatures()
		{
			if (shownAccount == null)
				return;
			shownAccount.MailConfiguration.SignatureForNew = comboSignatureFor[0].SelectedItem as Signature;
			shownAccount.MailConfiguration.SignatureForReplies = comboSignatureFor[1].SelectedItem as Signature;
			shownAccount.MailConfiguration.SignatureForForwards = comboSignatureFor[2].SelectedItem as Signature;
		}

		private void comboSignatureAccount_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The combos are stored before shownAccount changes, so their values go to the account
			// they were showing.
			storeAccountSignatures();
			shownAccount = comboSignatureAccount.SelectedItem as MailAccount;
			showAccountSignatures();
		}

		/// <summary>
		/// Asks the name of a new signature (formNewSignature) and stores it, empty, to be written.
		/// </summary>
		private void buttonNewSignature_Click(object sender, EventArgs e)
		{
			using (formNewSignature form = new formNewSignature())
			{
				// A cancelled dialog or a name that is blank after trimming adds nothing.
				if (form.ShowDialog(this) != DialogResult.OK || form.SignatureName.Trim().Length == 0)
					return;
				// Both stores run before fillSignatures rebuilds the list and combos, which
				// reloads their selections from the stored objects.
				storeSignatureText();
				storeAccountSignatures();
				// The signature is created with ID 0 and an empty body.
				Signature signature = new Signature(0, form.SignatureName.Trim(), string.Empty);
				signatureList.AddSignature(signature);
				// The new signature is passed so that fillSignatures can select it by ID.
				fillSignatures(signature);
			}
		}

		/// <summary>
		/// Deletes the selected signature; the accounts that put it under their messages put none.
		/// </summary>
		private void buttonDeleteSignature_Click(object sender, EventArgs e)
		{
			Signature signature = shownSignature;
			if (signature == null)
				return;
			// After the list is rebuilt, the deleted signature matches no combo item, so
			// showAccountSignatures shows (none) in its place.
			storeAccountSignatures();
			// shownSignature is cleared so that the showSignature inside fillSignatures does not
			// store the editor text into the deleted signature.
			shownSignature = null;
			signatureList.RemoveSignature(signature);
			fillSignatures(null);
		}

		#endregion

		#region Layout

		private TabPage addPage(string text, int number)
		{
			TabPage page = new TabPage(text);
			page.Tag = number;
			page.Padding = new Padding(8);
			tabs.TabPages.Add(page);
			return page;
		}

		/// <summary>
		/// A check box that shows and writes a yes/no setting.
		/// </summary>
		private CheckBox addCheck(Control parent, string text, string key, bool defaultValue, int x, int y)
		{
			CheckBox check = new CheckBox();
			check.AutoSize = true;
			check.Location = new Point(x, y);
			check.Text = text;
			check.Name = "check" + key;
			// The box starts from the stored value, or from defaultValue if the key is not set.
			check.Checked = settings.GetBoolValue(key, defaultValue);
			parent.Controls.Add(check);
			boolSettings.Add(check, key);
			return check;
		}

		private static ComboBox addCombo(Control parent, string name, int x, int y, int width)
		{
			ComboBox combo = new ComboBox();
			combo.DropDownStyle = ComboBoxStyle.DropDownList;
			combo.Location = new Point(x, y);
			combo.Size = new Size(width, 21);
			combo.Name = name;
			parent.Controls.Add(combo);
			return combo;
		}

		private static void addLabel(Control parent, string text, int x, int y)
		{
			Label label = new Label();
			label.AutoSize = true;
			// Moving the label down by 3 lines its text up with a control placed at the same y.
			label.Location = new Point(x, y + 3);
			label.Text = text;
			parent.Controls.Add(label);
		}

		/// <summary>
		/// Builds the pages and reads their current values. The mark interval is clamped to 0–600,
		/// so a stored 900 shows as 600. An unknown receipt mode falls back to index 0, and an
		/// unparsable start time falls back to 8:00. The first day is clamped to 0–6. Work-day
		/// boxes are laid out four per row, so Friday (index 4) sits at x 12, y 128. Only
		/// MailAccount entries from the local accounts are offered, and the account handler is
		/// attached without a selection, so the constructor's SelectedIndex is what first fires it.
		/// </summary>
		private void InitializeComponent()
		{
			this.tabs = new TabControl();
			this.buttonOk = new Button();
			this.buttonCancel = new Button();
			this.SuspendLayout();

			this.tabs.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom;
			this.tabs.Location = new Point(12, 12);
			this.tabs.Size = new Size(456, 300);
			this.tabs.Name = "tabs";

			TabPage general = addPage("General", GeneralPage);
			addCheck(general, "&Send messages immediately", "SendImmediately", true, 12, 16);
			addCheck(general, "&Play sounds", "PlaySound", true, 12, 42);
			addCheck(general, "Ask before &deleting a folder", "AskBeforeDeletingFolder", true, 12, 68);
			addCheck(general, "Ask before &emptying a folder", "AskBeforeEmptyingFolder", true, 12, 94);

			TabPage reading = addPage("Reading", ReadingPage);
			addCheck(reading, "Show messages as &plain text", "ReadInPlaintext", false, 12, 16);
			addLabel(reading, "&Mark as read after (seconds):", 12, 44);
			this.numericMarkInterval = new NumericUpDown();
			this.numericMarkInterval.Location = new Point(220, 42);
			this.numericMarkInterval.Size = new Size(60, 20);
			this.numericMarkInterval.Maximum = 600;
			this.numericMarkInterval.Name = "numericMarkInterval";
			this.numericMarkInterval.Value = Math.Max(0, Math.Min(600, settings.GetIntValue("MarkInterval", 5)));
			reading.Controls.Add(this.numericMarkInterval);
			addLabel(reading, "When a &read receipt is asked for:", 12, 74);
			this.comboReceipts = new ComboBox();
			this.comboReceipts.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboReceipts.Location = new Point(220, 72);
			this.comboReceipts.Size = new Size(200, 21);
			this.comboReceipts.Name = "comboReceipts";
			this.comboReceipts.Items.AddRange(new object[] { "Never send one", "Always send one", "Ask me" });
			this.comboReceipts.SelectedIndex = Math.Max(0, Array.IndexOf(receiptModes, settings.GetIntValue("ReturningRequestMode", 2)));
			reading.Controls.Add(this.comboReceipts);

			TabPage signatures = addPage("Signatures", SignaturesPage);
			this.listSignatures = new ListBox();
			this.listSignatures.Location = new Point(12, 12);
			this.listSignatures.Size = new Size(140, 108);
			this.listSignatures.Name = "listSignatures";
			this.listSignatures.SelectedIndexChanged += delegate { showSignature(); };
			signatures.Controls.Add(this.listSignatures);
			this.buttonNewSignature = new Button();
			this.buttonNewSignature.Location = new Point(12, 126);
			this.buttonNewSignature.Size = new Size(66, 23);
			this.buttonNewSignature.Name = "buttonNewSignature";
			this.buttonNewSignature.Text = "&New...";
			this.buttonNewSignature.Click += buttonNewSignature_Click;
			signatures.Controls.Add(this.buttonNewSignature);
			this.buttonDeleteSignature = new Button();
			this.buttonDeleteSignature.Location = new Point(86, 126);
			this.buttonDeleteSignature.Size = new Size(66, 23);
			this.buttonDeleteSignature.Name = "buttonDeleteSignature";
			this.buttonDeleteSignature.Text = "&Delete";
			this.buttonDeleteSignature.Click += buttonDeleteSignature_Click;
			signatures.Controls.Add(this.buttonDeleteSignature);
			this.editorSignature = new Microsoft.ConsultingServices.HtmlEditor.HtmlEditorControl();
			this.editorSignature.Location = new Point(164, 12);
			this.editorSignature.Size = new Size(264, 137);
			this.editorSignature.Name = "editorSignature";
			signatures.Controls.Add(this.editorSignature);
			addLabel(signatures, "&Account:", 12, 162);
			this.comboSignatureAccount = addCombo(signatures, "comboSignatureAccount", 164, 162, 264);
			foreach (IAccount account in Program.AccountManager.LocalAccounts)
			{
				if (account is MailAccount)
					this.comboSignatureAccount.Items.Add(account);
			}
			this.comboSignatureAccount.SelectedIndexChanged += comboSignatureAccount_SelectedIndexChanged;
			addLabel(signatures, "For new &messages:", 12, 190);
			addLabel(signatures, "For &replies:", 12, 216);
			addLabel(signatures, "For &forwards:", 12, 242);
			this.comboSignatureFor = new ComboBox[] { addCombo(signatures, "comboSignatureForNew", 164, 190, 264),
				addCombo(signatures, "comboSignatureForReplies", 164, 216, 264), addCombo(signatures, "comboSignatureForForwards", 164, 242, 264) };

			TabPage calendar = addPage("Calendar", CalendarPage);
			addLabel(calendar, "&Working day starts at:", 12, 16);
			this.timeWorkDayStart = new DateTimePicker();
			this.timeWorkDayStart.Format = DateTimePickerFormat.Custom;
			this.timeWorkDayStart.CustomFormat = "HH:mm";
			this.timeWorkDayStart.ShowUpDown = true;
			this.timeWorkDayStart.Location = new Point(180, 14);
			this.timeWorkDayStart.Size = new Size(80, 20);
			this.timeWorkDayStart.Name = "timeWorkDayStart";
			DateTime start;
			if (!DateTime.TryParseExact(settings.GetValue("WorkDayStart", "8:00"), "H:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out start))
				start = DateTime.Today.AddHours(8);
			this.timeWorkDayStart.Value = DateTime.Today + start.TimeOfDay;
			calendar.Controls.Add(this.timeWorkDayStart);
			addLabel(calendar, "&First day of the week:", 12, 46);
			this.comboFirstDay = new ComboBox();
			this.comboFirstDay.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboFirstDay.Location = new Point(180, 44);
			this.comboFirstDay.Size = new Size(140, 21);
			this.comboFirstDay.Name = "comboFirstDay";
			this.comboFirstDay.Items.AddRange(dayNames);
			this.comboFirstDay.SelectedIndex = Math.Max(0, Math.Min(6, settings.GetIntValue("CalendarFirstDayOfWeek", 0)));
			calendar.Controls.Add(this.comboFirstDay);
			addLabel(calendar, "Working days:", 12, 78);
			this.checkWorkDays = new CheckBox[7];
			for (int day = 0; day < 7; day++)
			{
				CheckBox check = new CheckBox();
				check.AutoSize = true;
				check.Location = new Point(12 + (day % 4) * 104, 102 + (day / 4) * 26);
				check.Text = dayNames[day];
				check.Name = "checkWorkDay" + (day + 1);
				// Monday to Friday are working days until set otherwise.
				check.Checked = settings.GetBoolValue("CalendarWorkDay" + (day + 1).ToString(CultureInfo.InvariantCulture), day < 5);
				calendar.Controls.Add(check);
				this.checkWorkDays[day] = check;
			}
			addCheck(calendar, "Show temperatures in &Celsius", "UseCelsiusWeatherFormat", false, 12, 164);

			this.buttonOk.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
			this.buttonOk.DialogResult = DialogResult.OK;
			this.buttonOk.Location = new Point(312, 322);
			this.buttonOk.Size = new Size(75, 23);
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.Text = "OK";
			this.buttonOk.Click += buttonOk_Click;

			this.buttonCancel.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new Point(393, 322);
			this.buttonCancel.Size = new Size(75, 23);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Text = "Cancel";

			this.AcceptButton = this.buttonOk;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new Size(480, 357);
			this.Controls.Add(this.tabs);
			this.Controls.Add(this.buttonOk);
			this.Controls.Add(this.buttonCancel);
			this.MinimizeBox = false;
			this.MaximizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Name = "formSettings";
			this.Text = "Options";
			this.ResumeLayout(false);
		}

		#endregion
	}
}
