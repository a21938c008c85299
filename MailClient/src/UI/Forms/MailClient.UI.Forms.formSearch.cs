/*
 * A search dialog with a simple mode and an advanced mode. It switches between them by showing one
 * of two panels and resizing the form to fit that panel. The current mode, the search text, an
 * advanced query tree and the checked folders are exposed as properties. AdvancedQuery reads the
 * advanced controls and joins each filled-in criterion to the ones before it. A single
 * folder-picker dialog is created in the constructor, feeds both Browse and Folders, and is
 * disposed with this form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MailClient.Storage;
using MailClient.Storage.Application;
using MailClient.Storage.Core;
using MailClient.Storage.Query;
using MailClient.UI.Controls;

namespace MailClient.UI.Forms
{
	public class formSearch : ThemeForm
	{
		public enum SearchTypeEnum
		{
			Simple,
			Advanced
		}

		/// <summary>
		/// Starts as Simple, the enum's default value, and is changed only by the two mode-switch
		/// handlers. SearchString uses it to decide which control to read.
		/// </summary>
		private formSearch.SearchTypeEnum searchType;

		private controlContactTextBox text_Advanced_Standard_To;

		private controlContactTextBox text_Advanced_Standard_From;

		private IContainer components;

		private Panel panelSimple;

		private Label labelSearchWordPhrase;

		private TextBox textSearch;

		private Button buttonAdvanced;

		private Button buttonSearch;

		private Button buttonCancel;

		private Panel panelAdvanced;

		private TabControl tabControl1;

		private TabPage tabStandard;

		private ComboBox combo_Advanced_Standard_Time;

		private Label label_Advanced_Standard_Time;

		private Panel panel_Advanced_Standard_Separator2;

		private Button button_Advanced_Standard_To;

		private Button button_Advanced_Standard_From;

		private Panel panel_Advanced_Standard_Separator1;

		private ComboBox combo_Advanced_Standard_Where;

		private Label label_Advanced_Standard_Where;

		private ComboBox combo_Advanced_Standard_Words;

		private Label label_Advanced_Standard_SearchWords;

		private TabPage tabOther;

		private CheckBox check_Advanced_Other_Flag;

		private CheckBox check_Advanced_Other_Importance;

		private CheckBox combo_Advanced_Other_OnlyItems;

		private CheckBox check_Advanced_Other_OnlyItems1;

		private CheckBox check_Advanced_Other_CaseSensitive;

		private ComboBox combo_Advanced_Other_Flag;

		private ComboBox combo_Advanced_Other_Importance;

		private ComboBox combo_Advanced_Other_IsRead;

		private ComboBox combo_Advanced_Other_HasAttachment;

		private Button button_Advanced_Browse;

		private TextBox text_Advanced_Folders;

		private Label label_Advanced_Folder;

		private Button buttonAdvancedSimple;

		private Button buttonAdvancedCancel;

		private Button buttonAdvancedSearch;

		/// <summary>
		/// One picker is kept for the form's lifetime, so folders checked in an earlier Browse stay
		/// checked and Folders can read them later.
		/// </summary>
		private formSelectFolder formSelectFolder;

		/// <summary>
		/// Advanced mode reads the words combo box; simple mode reads the plain text box.
		/// </summary>
		public string SearchString
		{
			get
			{
				if (this.searchType == formSearch.SearchTypeEnum.Advanced)
				{
					return this.combo_Advanced_Standard_Words.Text;
				}
				return this.textSearch.Text;
			}
		}

		/// <summary>
		/// Criteria are added in a fixed order: words, From, To, time, read state, flag. Each one
		/// present is wrapped together with the accumulated condition in a BooleanQuery whose first
		/// argument is true. The alternatives inside a single criterion use false. If no criterion
		/// applies, the QueryDefinition is built around a null condition.
		/// </summary>
		public QueryDefinition AdvancedQuery
		{
			get
			{
				FieldQuery fieldQuery;
				FieldQuery fieldQuery2;
				QueryCondition queryCondition = null;
				QueryCondition queryCondition2 = null;
				if (this.combo_Advanced_Standard_Words.Text.Length > 0)
				{
					switch (this.combo_Advanced_Standard_Where.SelectedIndex)
					{
					case 0:
						queryCondition2 = new BooleanQuery(false, new QueryCondition[]
						{
							new FieldQuery("subject", this.combo_Advanced_Standard_Words.Text, FieldQuery.QueryMatchType.Contains),
							new FieldQuery("body", this.combo_Advanced_Standard_Words.Text),
							new MailAddressQuery(MailAddressType.To, this.combo_Advanced_Standard_Words.Text.Trim(new char[]
							{
								';'
							}), null, true),
							new MailAddressQuery(MailAddressType.To, null, this.combo_Advanced_Standard_Words.Text.Trim(new char[]
							{
								';'
							}), true),
							new MailAddressQuery(MailAddressType.From, this.combo_Advanced_Standard_Words.Text.Trim(new char[]
							{
								';'
							}), null, true),
							new MailAddressQuery(MailAddressType.From, null, this.combo_Advanced_Standard_Words.Text.Trim(new char[]
							{
								';'
							}), true)
						});
						break;
					case 1:
						// Subject uses the Contains match type explicitly, while body uses
						// FieldQuery's default match type.
						queryCondition2 = new BooleanQuery(false, new QueryCondition[]
						{
							new FieldQuery("subject", this.combo_Advanced_Standard_Words.Text, FieldQuery.QueryMatchType.Contains),
							new FieldQuery("body", this.combo_Advanced_Standard_Words.Text)
						});
						break;
					case 2:
						queryCondition2 = new FieldQuery("subject", this.combo_Advanced_Standard_Words.Text);
						break;
					// SelectedIndex is -1 when nothing is selected. The constructor selects 0, so
					// this branch, which returns no QueryDefinition at all, needs the selection to
					// have been cleared later.
					default:
						return null;
					}
					queryCondition = queryCondition2;
				}
				// An empty From box adds nothing to the query.
				if (this.text_Advanced_Standard_From.Text != "")
				{
					queryCondition2 = new BooleanQuery(false, new QueryCondition[]
					{
						new MailAddressQuery(MailAddressType.From, this.text_Advanced_Standard_From.Text.Trim(new char[]
						{
							';'
						}), null, true),
						new MailAddressQuery(MailAddressType.From, null, this.text_Advanced_Standard_From.Text.Trim(new char[]
						{
							';'
						}), true)
					});
					if (queryCondition != null)
					{
						queryCondition = new BooleanQuery(true, new QueryCondition[]
						{
							queryCondition,
							queryCondition2
						});
					}
					else
					{
						queryCondition = queryCondition2;
					}
				}
				if (this.text_Advanced_Standard_To.Text != "")
				{
					queryCondition2 = new BooleanQuery(false, new QueryCondition[]
					{
						new MailAddressQuery(MailAddressType.To, this.text_Advanced_Standard_To.Text.Trim(new char[]
						{
							';'
						}), null, true),
						new MailAddressQuery(MailAddressType.To, null, this.text_Advanced_Standard_To.Text.Trim(new char[]
						{
							';'
						}), true)
					});
					if (queryCondition != null)
					{
						queryCondition = new BooleanQuery(true, new QueryCondition[]
						{
							queryCondition,
							queryCondition2
						});
					}
					else
					{
						queryCondition = queryCondition2;
					}
				}
				// The skip test compares the displayed text, while the date range is chosen by
				// SelectedIndex.
				if (this.combo_Advanced_Standard_Time.Text != "Anytime")
				{
					switch (this.combo_Advanced_Standard_Time.SelectedIndex)
					{
					case 1:
						// Runs from midnight today with no upper bound.
						queryCondition2 = new DateQuery("date", DateTime.Now.Date, DateTime.MaxValue);
						break;
					case 2:
						// Runs from yesterday's midnight up to today's midnight.
						queryCondition2 = new DateQuery("date", DateTime.Now.Date.AddDays(-1.0), DateTime.Now.Date);
						break;
					case 3:
						// Today and the seven days before it: on 15 May the range starts at 8 May.
						queryCondition2 = new DateQuery("date", DateTime.Now.Date.AddDays(-7.0), DateTime.MaxValue);
						break;
					case 4:
						// DayOfWeek counts Sunday as 0, so the range starts at the latest Sunday.
						// On a Wednesday (3) it goes back 3 days.
						queryCondition2 = new DateQuery("date", DateTime.Now.Date.AddDays(-(int)DateTime.Now.DayOfWeek), DateTime.MaxValue);
						break;
					case 5:
						// Covers the week before the current Sunday-based week. On a Wednesday it
						// runs from 10 days back up to 3 days back.
						queryCondition2 = new DateQuery("date", DateTime.Now.Date.AddDays(-(int)DateTime.Now.DayOfWeek - 7), DateTime.Now.Date.AddDays(-(int)DateTime.Now.DayOfWeek));
						break;
					case 6:
						// Subtracting Day less one lands on the first day of this month. On 15 May,
						// that gives 1 May.
						queryCondition2 = new DateQuery("date", DateTime.Now.Date.AddDays(1 - DateTime.Now.Day), DateTime.MaxValue);
						break;
					case 7:
						// On 15 May, this runs from 1 April up to 1 May.
						queryCondition2 = new DateQuery("date", DateTime.Now.Date.AddDays(1 - DateTime.Now.Day).AddMonths(-1), DateTime.Now.Date.AddDays(1 - DateTime.Now.Day));
						break;
					}
					if (queryCondition != null)
					{
						queryCondition = new BooleanQuery(true, new QueryCondition[]
						{
							queryCondition,
							queryCondition2
						});
					}
					else
					{
						queryCondition = queryCondition2;
					}
				}
				if (this.check_Advanced_Other_OnlyItems1.Checked)
				{
					// The read state is tested as bit value 2 of "flags" with BitAnd. Combo index
					// 0 keeps the test, and any other index negates it through NotQuery.
					fieldQuery = new FieldQuery("flags", 2.ToString(), FieldQuery.QueryMatchType.BitAnd);
					if (this.combo_Advanced_Other_IsRead.SelectedIndex == 0)
					{
						queryCondition2 = fieldQuery;
					}
					else
					{
						queryCondition2 = new NotQuery(fieldQuery);
					}
					if (queryCondition != null)
					{
						queryCondition = new BooleanQuery(true, new QueryCondition[]
						{
							queryCondition,
							queryCondition2
						});
					}
					else
					{
						queryCondition = queryCondition2;
					}
				}
				if (this.check_Advanced_Other_Flag.Checked)
				{
					// Same pattern as the read state, using bit value 4 of "flags" and the flag
					// combo box.
					fieldQuery2 = new FieldQuery("flags", 4.ToString(), FieldQuery.QueryMatchType.BitAnd);
					if (this.combo_Advanced_Other_Flag.SelectedIndex == 0)
					{
						queryCondition2 = fieldQuery2;
					}
					else
					{
						queryCondition2 = new NotQuery(fieldQuery2);
					}
					if (queryCondition != null)
					{
						queryCondition = new BooleanQuery(true, new QueryCondition[]
						{
							queryCondition,
							queryCondition2
						});
					}
					else
					{
						queryCondition = queryCondition2;
					}
				}
				return new QueryDefinition(queryCondition);
			}
		}

		/// <summary>
		/// Yields lazily, so the folders come from the picker's checked set as it stands when the
		/// caller enumerates, not when the dialog closed.
		/// </summary>
		public IEnumerable<Folder> Folders
		{
			get
			{
				foreach (Folder f in this.formSelectFolder.CheckedFolders)
				{
					yield return f;
				}
			}
		}

		public formSearch.SearchTypeEnum SearchType
		{
			get
			{
				return this.searchType;
			}
		}

		/// <summary>
		/// Selecting index 0 in every drop-down keeps SelectedIndex away from -1, which
		/// AdvancedQuery would otherwise turn into a null result for the Where list. The picker
		/// must exist before Browse or Folders is used.
		/// </summary>
		public formSearch()
		{
			this.InitializeComponent();
			this.combo_Advanced_Other_Flag.SelectedIndex = 0;
			this.combo_Advanced_Other_HasAttachment.SelectedIndex = 0;
			this.combo_Advanced_Other_IsRead.SelectedIndex = 0;
			this.combo_Advanced_Other_Importance.SelectedIndex = 0;
			this.combo_Advanced_Standard_Where.SelectedIndex = 0;
			this.combo_Advanced_Standard_Time.SelectedIndex = 0;
			this.formSelectFolder = new formSelectFolder(null, FolderType.Mail, true, true);
		}

		/// <summary>
		/// The picker is disposed even when disposing is false, because it is not held in
		/// components.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			this.formSelectFolder.Dispose();
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Enter in the simple text box closes the dialog with OK, the same result the Search
		/// button gives.
		/// </summary>
		private void textBoxSearchString_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				base.DialogResult = DialogResult.OK;
			}
		}

		/// <summary>
		/// Copies the advanced words into the simple box so the typed text carries over. The
		/// searchType update keeps SearchString reading the visible control.
		/// </summary>
		private void buttonAdvancedSimple_Click(object sender, EventArgs e)
		{
			this.panelSimple.Visible = true;
			this.panelAdvanced.Visible = false;
			base.ClientSize = this.panelSimple.Size;
			base.Text = MailClient.Resources.UI.Forms.Search;
			this.textSearch.Text = this.combo_Advanced_Standard_Words.Text;
			base.ActiveControl = this.textSearch;
			this.searchType = formSearch.SearchTypeEnum.Simple;
		}

		/// <summary>
		/// Mirror of the switch to simple mode: it carries the text over, sizes the form to the
		/// advanced panel and makes the words box active.
		/// </summary>
		private void buttonAdvanced_Click_1(object sender, EventArgs e)
		{
			this.panelAdvanced.Visible = true;
			this.panelSimple.Visible = false;
			base.ClientSize = this.panelAdvanced.Size;
			base.Text = MailClient.Resources.UI.Forms.AdvancedSearch;
			this.combo_Advanced_Standard_Words.Text = this.textSearch.Text;
			base.ActiveControl = this.combo_Advanced_Standard_Words;
			this.searchType = formSearch.SearchTypeEnum.Advanced;
		}

		/// <summary>
		/// On OK, rebuilds the folder box as display names joined by ';', for example "Inbox;Sent".
		/// On cancel it leaves the previous text. The search button checks only this box's text.
		/// </summary>
		private void buttonBrowse_Click(object sender, EventArgs e)
		{
			if (this.formSelectFolder.ShowDialog(this) == DialogResult.OK)
			{
				this.text_Advanced_Folders.Text = "";
				foreach (Folder folder in this.formSelectFolder.CheckedFolders)
				{
					if (this.text_Advanced_Folders.Text.Length > 0)
					{
						this.text_Advanced_Folders.Text += ";";
					}
					this.text_Advanced_Folders.Text += folder.DisplayName;
				}
			}
		}

		/// <summary>
		/// Seeds the contact picker with the current From text and copies the picker's text back
		/// only when it closes with OK.
		/// </summary>
		private void buttonAdvancedFrom_Click(object sender, EventArgs e)
		{
			formSelectContact formSelectContact = new formSelectContact(formSelectContact.SelectContactType.ChooseEmail, false);
			formSelectContact.textUsers.Text = this.text_Advanced_Standard_From.Text;
			if (formSelectContact.ShowDialog() == DialogResult.OK)
			{
				this.text_Advanced_Standard_From.Text = formSelectContact.textUsers.Text;
			}
		}

		/// <summary>
		/// Works the same way for the To box.
		/// </summary>
		private void buttonAdvancedTo_Click(object sender, EventArgs e)
		{
			formSelectContact formSelectContact = new formSelectContact(formSelectContact.SelectContactType.ChooseEmail, false);
			formSelectContact.textUsers.Text = this.text_Advanced_Standard_To.Text;
			if (formSelectContact.ShowDialog() == DialogResult.OK)
			{
				this.text_Advanced_Standard_To.Text = formSelectContact.textUsers.Text;
			}
		}

		/// <summary>
		/// Shared by the From and To boxes. Casting sender sends the suggestions to whichever box
		/// raised the event.
		/// </summary>
		private void textAdvancedTo_SuggestionNeeded(object sender, controlContactTextBox.SuggestionNeededEventArgs e)
		{
			controlContactTextBox controlContactTextBox = (controlContactTextBox)sender;
			controlContactTextBox.SetContactsSuggestions(e.Text);
		}

		/// <summary>
		/// The dialog closes with OK only once at least one folder has been picked through Browse;
		/// until then it stays open.
		/// </summary>
		private void buttonAdvancedSearch_Click(object sender, EventArgs e)
		{
			if (this.text_Advanced_Folders.Text.Length == 0)
			{
				// Setting None keeps the dialog open after the message box; the Search button has
				// no DialogResult of its own to close it.
				base.DialogResult = DialogResult.None;
				MessageBox.Show(MailClient.Resources.UI.Forms.YouHavenTSelectedAnyFolders, MailClient.Resources.UI.Forms.NoFoldersSelected, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			else
			{
				base.DialogResult = DialogResult.OK;
			}
		}

		/// <summary>
		/// Loads layout and captions from resources and adds both panels to the form. AcceptButton
		/// and CancelButton point at the simple panel's buttons. The time, Where and other
		/// drop-downs get their items here, in the order that AdvancedQuery's index switches rely
		/// on.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(formSearch));
			this.panelSimple = new Panel();
			this.labelSearchWordPhrase = new Label();
			this.textSearch = new TextBox();
			this.buttonAdvanced = new Button();
			this.buttonSearch = new Button();
			this.buttonCancel = new Button();
			this.panelAdvanced = new Panel();
			this.buttonAdvancedSimple = new Button();
			this.buttonAdvancedCancel = new Button();
			this.buttonAdvancedSearch = new Button();
			this.tabControl1 = new TabControl();
			this.tabStandard = new TabPage();
			this.text_Advanced_Standard_From = new controlContactTextBox();
			this.text_Advanced_Standard_To = new controlContactTextBox();
			this.button_Advanced_Standard_To = new Button();
			this.combo_Advanced_Standard_Time = new ComboBox();
			this.label_Advanced_Standard_Time = new Label();
			this.panel_Advanced_Standard_Separator2 = new Panel();
			this.label_Advanced_Standard_SearchWords = new Label();
			this.panel_Advanced_Standard_Separator1 = new Panel();
			this.button_Advanced_Standard_From = new Button();
			this.combo_Advanced_Standard_Where = new ComboBox();
			this.label_Advanced_Standard_Where = new Label();
			this.combo_Advanced_Standard_Words = new ComboBox();
			this.tabOther = new TabPage();
			this.check_Advanced_Other_Flag = new CheckBox();
			this.check_Advanced_Other_Importance = new CheckBox();
			this.combo_Advanced_Other_OnlyItems = new CheckBox();
			this.check_Advanced_Other_OnlyItems1 = new CheckBox();
			this.check_Advanced_Other_CaseSensitive = new CheckBox();
			this.combo_Advanced_Other_Flag = new ComboBox();
			this.combo_Advanced_Other_Importance = new ComboBox();
			this.combo_Advanced_Other_IsRead = new ComboBox();
			this.combo_Advanced_Other_HasAttachment = new ComboBox();
			this.button_Advanced_Browse = new Button();
			this.text_Advanced_Folders = new TextBox();
			this.label_Advanced_Folder = new Label();
			this.panelSimple.SuspendLayout();
			this.panelAdvanced.SuspendLayout();
			this.tabControl1.SuspendLayout();
			this.tabStandard.SuspendLayout();
			this.tabOther.SuspendLayout();
			base.SuspendLayout();
			componentResourceManager.ApplyResources(this.panelSimple, "panelSimple");
			this.panelSimple.Controls.Add(this.labelSearchWordPhrase);
			this.panelSimple.Controls.Add(this.textSearch);
			this.panelSimple.Controls.Add(this.buttonAdvanced);
			this.panelSimple.Controls.Add(this.buttonSearch);
			this.panelSimple.Controls.Add(this.buttonCancel);
			this.panelSimple.Name = "panelSimple";
			componentResourceManager.ApplyResources(this.labelSearchWordPhrase, "labelSearchWordPhrase");
			this.labelSearchWordPhrase.Name = "labelSearchWordPhrase";
			componentResourceManager.ApplyResources(this.textSearch, "textSearch");
			this.textSearch.Name = "textSearch";
			this.textSearch.KeyDown += new KeyEventHandler(this.textBoxSearchString_KeyDown);
			componentResourceManager.ApplyResources(this.buttonAdvanced, "buttonAdvanced");
			this.buttonAdvanced.Name = "buttonAdvanced";
			this.buttonAdvanced.Click += new EventHandler(this.buttonAdvanced_Click_1);
			this.buttonSearch.DialogResult = DialogResult.OK;
			componentResourceManager.ApplyResources(this.buttonSearch, "buttonSearch");
			this.buttonSearch.Name = "buttonSearch";
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			componentResourceManager.ApplyResources(this.buttonCancel, "buttonCancel");
			this.buttonCancel.Name = "buttonCancel";
			componentResourceManager.ApplyResources(this.panelAdvanced, "panelAdvanced");
			this.panelAdvanced.Controls.Add(this.buttonAdvancedSimple);
			this.panelAdvanced.Controls.Add(this.buttonAdvancedCancel);
			this.panelAdvanced.Controls.Add(this.buttonAdvancedSearch);
			this.panelAdvanced.Controls.Add(this.tabControl1);
			this.panelAdvanced.Controls.Add(this.button_Advanced_Browse);
			this.panelAdvanced.Controls.Add(this.text_Advanced_Folders);
			this.panelAdvanced.Controls.Add(this.label_Advanced_Folder);
			this.panelAdvanced.Name = "panelAdvanced";
			componentResourceManager.ApplyResources(this.buttonAdvancedSimple, "buttonAdvancedSimple");
			this.buttonAdvancedSimple.Name = "buttonAdvancedSimple";
			this.buttonAdvancedSimple.UseVisualStyleBackColor = true;
			this.buttonAdvancedSimple.Click += new EventHandler(this.buttonAdvancedSimple_Click);
			this.buttonAdvancedCancel.DialogResult = DialogResult.Cancel;
			componentResourceManager.ApplyResources(this.buttonAdvancedCancel, "buttonAdvancedCancel");
			this.buttonAdvancedCancel.Name = "buttonAdvancedCancel";
			this.buttonAdvancedCancel.UseVisualStyleBackColor = true;
			componentResourceManager.ApplyResources(this.buttonAdvancedSearch, "buttonAdvancedSearch");
			this.buttonAdvancedSearch.Name = "buttonAdvancedSearch";
			this.buttonAdvancedSearch.UseVisualStyleBackColor = true;
			this.buttonAdvancedSearch.Click += new EventHandler(this.buttonAdvancedSearch_Click);
			this.tabControl1.Controls.Add(this.tabStandard);
			this.tabControl1.Controls.Add(this.tabOther);
			componentResourceManager.ApplyResources(this.tabControl1, "tabControl1");
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabStandard.Controls.Add(this.text_Advanced_Standard_From);
			this.tabStandard.Controls.Add(this.text_Advanced_Standard_To);
			this.tabStandard.Controls.Add(this.button_Advanced_Standard_To);
			this.tabStandard.Controls.Add(this.combo_Advanced_Standard_Time);
			this.tabStandard.Controls.Add(this.label_Advanced_Standard_Time);
			this.tabStandard.Controls.Add(this.panel_Advanced_Standard_Separator2);
			this.tabStandard.Controls.Add(this.label_Advanced_Standard_SearchWords);
			this.tabStandard.Controls.Add(this.panel_Advanced_Standard_Separator1);
			this.tabStandard.Controls.Add(this.button_Advanced_Standard_From);
			this.tabStandard.Controls.Add(this.combo_Advanced_Standard_Where);
			this.tabStandard.Controls.Add(this.label_Advanced_Standard_Where);
			this.tabStandard.Controls.Add(this.combo_Advanced_Standard_Words);
			componentResourceManager.ApplyResources(this.tabStandard, "tabStandard");
			this.tabStandard.Name = "tabStandard";
			this.tabStandard.UseVisualStyleBackColor = true;
			componentResourceManager.ApplyResources(this.text_Advanced_Standard_From, "text_Advanced_Standard_From");
			this.text_Advanced_Standard_From.MaxEntries = 5;
			this.text_Advanced_Standard_From.Name = "text_Advanced_Standard_From";
			this.text_Advanced_Standard_From.SuggestionNeeded += new EventHandler<controlContactTextBox.SuggestionNeededEventArgs>(this.textAdvancedTo_SuggestionNeeded);
			componentResourceManager.ApplyResources(this.text_Advanced_Standard_To, "text_Advanced_Standard_To");
			this.text_Advanced_Standard_To.MaxEntries = 5;
			this.text_Advanced_Standard_To.Name = "text_Advanced_Standard_To";
			this.text_Advanced_Standard_To.SuggestionNeeded += new EventHandler<controlContactTextBox.SuggestionNeededEventArgs>(this.textAdvancedTo_SuggestionNeeded);
			componentResourceManager.ApplyResources(this.button_Advanced_Standard_To, "button_Advanced_Standard_To");
			this.button_Advanced_Standard_To.Name = "button_Advanced_Standard_To";
			this.button_Advanced_Standard_To.UseVisualStyleBackColor = true;
			this.button_Advanced_Standard_To.Click += new EventHandler(this.buttonAdvancedTo_Click);
			this.combo_Advanced_Standard_Time.DropDownStyle = ComboBoxStyle.DropDownList;
			this.combo_Advanced_Standard_Time.FormattingEnabled = true;
			this.combo_Advanced_Standard_Time.Items.AddRange(new object[]
			{
				componentResourceManager.GetString("combo_Advanced_Standard_Time.Items"),
				componentResourceManager.GetString("combo_Advanced_Standard_Time.Items1"),
				componentResourceManager.GetString("combo_Advanced_Standard_Time.Items2"),
				componentResourceManager.GetString("combo_Advanced_Standard_Time.Items3"),
				componentResourceManager.GetString("combo_Advanced_Standard_Time.Items4"),
				componentResourceManager.GetString("combo_Advanced_Standard_Time.Items5"),
				componentResourceManager.GetString("combo_Advanced_Standard_Time.Items6"),
				componentResourceManager.GetString("combo_Advanced_Standard_Time.Items7")
			});
			componentResourceManager.ApplyResources(this.combo_Advanced_Standard_Time, "combo_Advanced_Standard_Time");
			this.combo_Advanced_Standard_Time.Name = "combo_Advanced_Standard_Time";
			componentResourceManager.ApplyResources(this.label_Advanced_Standard_Time, "label_Advanced_Standard_Time");
			this.label_Advanced_Standard_Time.Name = "label_Advanced_Standard_Time";
			this.panel_Advanced_Standard_Separator2.BorderStyle = BorderStyle.FixedSingle;
			componentResourceManager.ApplyResources(this.panel_Advanced_Standard_Separator2, "panel_Advanced_Standard_Separator2");
			this.panel_Advanced_Standard_Separator2.Name = "panel_Advanced_Standard_Separator2";
			componentResourceManager.ApplyResources(this.label_Advanced_Standard_SearchWords, "label_Advanced_Standard_SearchWords");
			this.label_Advanced_Standard_SearchWords.Name = "label_Advanced_Standard_SearchWords";
			this.panel_Advanced_Standard_Separator1.BorderStyle = BorderStyle.FixedSingle;
			componentResourceManager.ApplyResources(this.panel_Advanced_Standard_Separator1, "panel_Advanced_Standard_Separator1");
			this.panel_Advanced_Standard_Separator1.Name = "panel_Advanced_Standard_Separator1";
			componentResourceManager.ApplyResources(this.button_Advanced_Standard_From, "button_Advanced_Standard_From");
			this.button_Advanced_Standard_From.Name = "button_Advanced_Standard_From";
			this.button_Advanced_Standard_From.UseVisualStyleBackColor = true;
			this.button_Advanced_Standard_From.Click += new EventHandler(this.buttonAdvancedFrom_Click);
			this.combo_Advanced_Standard_Where.DropDownStyle = ComboBoxStyle.DropDownList;
			this.combo_Advanced_Standard_Where.FormattingEnabled = true;
			this.combo_Advanced_Standard_Where.Items.AddRange(new object[]
			{
				componentResourceManager.GetString("combo_Advanced_Standard_Where.Items"),
				componentResourceManager.GetString("combo_Advanced_Standard_Where.Items1"),
				componentResourceManager.GetString("combo_Advanced_Standard_Where.Items2")
			});
			componentResourceManager.ApplyResources(this.combo_Advanced_Standard_Where, "combo_Advanced_Standard_Where");
			this.combo_Advanced_Standard_Where.Name = "combo_Advanced_Standard_Where";
			componentResourceManager.ApplyResources(this.label_Advanced_Standard_Where, "label_Advanced_Standard_Where");
			this.label_Advanced_Standard_Where.Name = "label_Advanced_Standard_Where";
			this.combo_Advanced_Standard_Words.FormattingEnabled = true;
			componentResourceManager.ApplyResources(this.combo_Advanced_Standard_Words, "combo_Advanced_Standard_Words");
			this.combo_Advanced_Standard_Words.Name = "combo_Advanced_Standard_Words";
			this.tabOther.Controls.Add(this.check_Advanced_Other_Flag);
			this.tabOther.Controls.Add(this.check_Advanced_Other_Importance);
			this.tabOther.Controls.Add(this.combo_Advanced_Other_OnlyItems);
			this.tabOther.Controls.Add(this.check_Advanced_Other_OnlyItems1);
			this.tabOther.Controls.Add(this.check_Advanced_Other_CaseSensitive);
			this.tabOther.Controls.Add(this.combo_Advanced_Other_Flag);
			this.tabOther.Controls.Add(this.combo_Advanced_Other_Importance);
			this.tabOther.Controls.Add(this.combo_Advanced_Other_IsRead);
			this.tabOther.Controls.Add(this.combo_Advanced_Other_HasAttachment);
			componentResourceManager.ApplyResources(this.tabOther, "tabOther");
			this.tabOther.Name = "tabOther";
			this.tabOther.UseVisualStyleBackColor = true;
			componentResourceManager.ApplyResources(this.check_Advanced_Other_Flag, "check_Advanced_Other_Flag");
			this.check_Advanced_Other_Flag.Name = "check_Advanced_Other_Flag";
			this.check_Advanced_Other_Flag.UseVisualStyleBackColor = true;
			componentResourceManager.ApplyResources(this.check_Advanced_Other_Importance, "check_Advanced_Other_Importance");
			this.check_Advanced_Other_Importance.Name = "check_Advanced_Other_Importance";
			this.check_Advanced_Other_Importance.UseVisualStyleBackColor = true;
			componentResourceManager.ApplyResources(this.combo_Advanced_Other_OnlyItems, "combo_Advanced_Other_OnlyItems");
			this.combo_Advanced_Other_OnlyItems.Name = "combo_Advanced_Other_OnlyItems";
			this.combo_Advanced_Other_OnlyItems.UseVisualStyleBackColor = true;
			componentResourceManager.ApplyResources(this.check_Advanced_Other_OnlyItems1, "check_Advanced_Other_OnlyItems1");
			this.check_Advanced_Other_OnlyItems1.Name = "check_Advanced_Other_OnlyItems1";
			this.check_Advanced_Other_OnlyItems1.UseVisualStyleBackColor = true;
			componentResourceManager.ApplyResources(this.check_Advanced_Other_CaseSensitive, "check_Advanced_Other_CaseSensitive");
			this.check_Advanced_Other_CaseSensitive.Name = "check_Advanced_Other_CaseSensitive";
			this.check_Advanced_Other_CaseSensitive.UseVisualStyleBackColor = true;
			this.combo_Advanced_Other_Flag.DropDownStyle = ComboBoxStyle.DropDownList;
			this.combo_Advanced_Other_Flag.FormattingEnabled = true;
			this.combo_Advanced_Other_Flag.Items.AddRange(new object[]
			{
				componentResourceManager.GetString("combo_Advanced_Other_Flag.Items"),
				componentResourceManager.GetString("combo_Advanced_Other_Flag.Items1")
			});
			componentResourceManager.ApplyResources(this.combo_Advanced_Other_Flag, "combo_Advanced_Other_Flag");
			this.combo_Advanced_Other_Flag.Name = "combo_Advanced_Other_Flag";
			this.combo_Advanced_Other_Importance.DropDownStyle = ComboBoxStyle.DropDownList;
			this.combo_Advanced_Other_Importance.FormattingEnabled = true;
			this.combo_Advanced_Other_Importance.Items.AddRange(new object[]
			{
				componentResourceManager.GetString("combo_Advanced_Other_Importance.Items"),
				componentResourceManager.GetString("combo_Advanced_Other_Importance.Items1"),
				componentResourceManager.GetString("combo_Advanced_Other_Importance.Items2")
			});
			componentResourceManager.ApplyResources(this.combo_Advanced_Other_Importance, "combo_Advanced_Other_Importance");
			this.combo_Advanced_Other_Importance.Name = "combo_Advanced_Other_Importance";
			this.combo_Advanced_Other_IsRead.DropDownStyle = ComboBoxStyle.DropDownList;
			this.combo_Advanced_Other_IsRead.FormattingEnabled = true;
			this.combo_Advanced_Other_IsRead.Items.AddRange(new object[]
			{
				componentResourceManager.GetString("combo_Advanced_Other_IsRead.Items"),
				componentResourceManager.GetString("combo_Advanced_Other_IsRead.Items1")
			});
			componentResourceManager.ApplyResources(this.combo_Advanced_Other_IsRead, "combo_Advanced_Other_IsRead");
			this.combo_Advanced_Other_IsRead.Name = "combo_Advanced_Other_IsRead";
			this.combo_Advanced_Other_HasAttachment.DropDownStyle = ComboBoxStyle.DropDownList;
			this.combo_Advanced_Other_HasAttachment.FormattingEnabled = true;
			this.combo_Advanced_Other_HasAttachment.Items.AddRange(new object[]
			{
				componentResourceManager.GetString("combo_Advanced_Other_HasAttachment.Items"),
				componentResourceManager.GetString("combo_Advanced_Other_HasAttachment.Items1")
			});
			componentResourceManager.ApplyResources(this.combo_Advanced_Other_HasAttachment, "combo_Advanced_Other_HasAttachment");
			this.combo_Advanced_Other_HasAttachment.Name = "combo_Advanced_Other_HasAttachment";
			componentResourceManager.ApplyResources(this.button_Advanced_Browse, "button_Advanced_Browse");
			this.button_Advanced_Browse.Name = "button_Advanced_Browse";
			this.button_Advanced_Browse.UseVisualStyleBackColor = true;
			this.button_Advanced_Browse.Click += new EventHandler(this.buttonBrowse_Click);
			componentResourceManager.ApplyResources(this.text_Advanced_Folders, "text_Advanced_Folders");
			this.text_Advanced_Folders.Name = "text_Advanced_Folders";
			componentResourceManager.ApplyResources(this.label_Advanced_Folder, "label_Advanced_Folder");
			this.label_Advanced_Folder.Name = "label_Advanced_Folder";
			base.AcceptButton = this.buttonSearch;
			componentResourceManager.ApplyResources(this, "$this");
			this.BackColor = SystemColors.Control;
			base.CancelButton = this.buttonCancel;
			base.Controls.Add(this.panelSimple);
			base.Controls.Add(this.panelAdvanced);
			base.FormBorderStyle = FormBorderStyle.FixedDialog;
			base.KeyPreview = true;
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "formSearch";
			base.ShowIcon = false;
			base.ShowInTaskbar = false;
			this.panelSimple.ResumeLayout(false);
			this.panelSimple.PerformLayout();
			this.panelAdvanced.ResumeLayout(false);
			this.panelAdvanced.PerformLayout();
			this.tabControl1.ResumeLayout(false);
			this.tabStandard.ResumeLayout(false);
			this.tabStandard.PerformLayout();
			this.tabOther.ResumeLayout(false);
			this.tabOther.PerformLayout();
			base.ResumeLayout(false);
		}
	}
}
