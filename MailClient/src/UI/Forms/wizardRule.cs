/*
 * Builds or edits one mail filter rule in a multi-page wizard. The user picks a template, ticks
 * conditions, actions and exceptions in check-box grids, and names and enables the rule on the
 * finish page. Each tick goes through a SelectedChanged handler into a flag on composedRule, then
 * into PreviewRule, which renders the rule as an HTML sentence in an embedded browser. Any bulk
 * refresh of the grids from composedRule must sit between beginLoad and endLoad, so that selection
 * changes made by code are not written back. When the account is null the rule is a local
 * Sieve-based user rule saved through MailFilterManager; server accounts get a reduced option set
 * and are saved by converting to an Exchange, Gdata, RalroVan or ZaltaVex rule and running SetRule
 * as a long operation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Google.Apis.Kiota.Gmail.Models;
using Microsoft.ConsultingServices.HtmlEditor;
using MailClient.Accounts;
using MailClient.Accounts.Rules;
using MailClient.Collections;
using MailClient.Commands;
using MailClient.Common.UI;
using MailClient.Common.UI.Controls;
using MailClient.Common.UI.Forms;
using MailClient.UI.Controls.ControlDataGrid;
using MailClient.Filters.UI;
using MailClient.Filters.UserRules;
using MailClient.Mail;
using MailClient.Mail.Classification;
using MailClient.Protocols.Exchange;
using MailClient.Protocols.Gdata;
using MailClient.Protocols.ZaltaVex.Settings;
using MailClient.Protocols.RalroVan;
using MailClient.RestoreState;
using MailClient.Storage.Application;
using MailClient.Storage.Rule;
using MailClient.UI.Mail;
using MailClient.UI.Wizard;
using Microsoft.Exchange.WebServices.Data;
using Xilium.CefGlue.WindowsForms;
using Folder = MailClient.Storage.Application.Folder;
using IAccount = MailClient.Accounts.IAccount;
using MessageBox = System.Windows.Forms.MessageBox;
using ControlCheckBox = System.Windows.Forms.CheckBox;
using ControlTextBox = System.Windows.Forms.TextBox;
using LocalRule = MailClient.Filters.UserRules.Rule;
using RuleInvocation = MailClient.Filters.UserRules.Rule.RuleInvocation;
using RuleScope = MailClient.Filters.UserRules.Rule.RuleScope;
using Rule = Microsoft.Exchange.WebServices.Data.Rule;
using RalroVanMail = MailClient.Protocols.RalroVan.Mail.Objects;

namespace MailClient.UI.Forms
{
	public partial class wizardRule : BorderlessBaseForm
	{
		/// <summary>
		/// The rule being edited, or null when a new rule is created. Whether it is null decides
		/// the create or edit path in the constructor, Load and OnFormClosed, and a non-null value
		/// is the key this form is registered under in openForms.
		/// </summary>
		private readonly IRule rule;
		/// <summary>
		/// Server account whose rules are edited; null means local user rules. It decides which
		/// options GetOptionsForAccount offers, how the preview opens, and which save path
		/// wizard1_CloseFromFinish takes.
		/// </summary>
		private readonly IServerRulesAccount account;
		/// <summary>
		/// Working model that every handler reads and writes. Choosing a template replaces the
		/// whole instance, so no code should keep a reference to an earlier one.
		/// </summary>
		private UIRule composedRule;
		public UIRule ComposedRule
		{
			get
			{
				return composedRule;
			}
		}
		/// <summary>
		/// Nesting counter raised by beginLoad and lowered by endLoad. While it is above zero the
		/// selection, name and active handlers return at once, so grid refreshes driven by
		/// composedRule do not write back into it. Each beginLoad needs a matching endLoad; if one
		/// is missed the wizard stops recording the user's ticks.
		/// </summary>
		private int loadingRule;
		/// <summary>
		/// Grid index of the template last applied. It is used to put the template grid back when
		/// the user declines to discard entered data.
		/// </summary>
		private int lastFocusedIndex;
		/// <summary>
		/// Set while the template grid's focus is restored by code, so that the FocusedIndexChanged
		/// handler ignores the change it causes itself.
		/// </summary>
		private bool changingDataGridIndex;
		/// <summary>
		/// Copied from MailRule.AskForFolder. On Load it triggers the move-to-folder preview link
		/// as if the user had clicked it.
		/// </summary>
		private bool askForFolder;
		/// <summary>
		/// True while the rule name still equals the generated default name, so FillInDefaultName
		/// may regenerate it after edits. Typing in the name box clears it.
		/// </summary>
		private bool canUpdateName;

		private IContainer components;
		private HtmlEditorBrowser htmlEditorBrowser;
		private Wizard.Wizard wizard1;
		private WizardPage pageTemplates;
		private LabelEx label_Templates_SelectTemplate;
		private WizardPage pageConditions;
		private LabelEx label_Conditions_SelectConditions;
		private WizardPage pageActions;
		private LabelEx label_Actions_SelectActions;
		private ColumnHeader columnHeader2;
		private WizardPage pageExceptions;
		private LabelEx label_Exceptions_SelectExceptions;
		private WizardPage pageFinish;
		private ControlTextBox text_Finish_Name;
		private LabelEx label_Finish_RuleName;
		private LabelEx label_Exceptions_FinishRule;
		private ControlCheckBox check_Finish_EnableRule;
		private LabelEx labelRulePreview;
		private ControlDataGrid dataGrid_Templates_Templates;
		private ControlDataGrid dataGrid_Exceptions_Exceptions;
		private ControlDataGrid dataGrid_Actions_Actions;
		private ControlDataGrid dataGrid_Conditions_Conditions;
		private RealPosition realPosition;
		private Panel panel1;
		private TableLayoutPanelEx tableLayoutPanel1;
		private TableLayoutPanelEx tableLayoutPanel2;
		private TableLayoutPanelEx tableLayoutPanel3;
		private TableLayoutPanelEx tableLayoutPanel4;
		private TableLayoutPanelEx tableLayoutPanel5;

		/// <summary>
		/// Data sources for the four grids. InitializeDatagrids replaces these instances with lists
		/// filled from the account's options, so the initializers only make sure the fields are
		/// non-null before that call.
		/// </summary>
		private UIItemList<RuleTemplate> listTemplate = new UIItemList<RuleTemplate>();
		private UIItemList<RuleCondition> listCondition = new UIItemList<RuleCondition>();
		private UIItemList<RuleAction> listAction = new UIItemList<RuleAction>();
		private UIItemList<RuleException> listException = new UIItemList<RuleException>();

		private wizardRule(IRule rule, IServerRulesAccount account)
		{
			this.rule = rule;
			this.account = account;

			// InitializeDatagrids must run after InitializeComponent, because it adds columns to
			// grids and removes wizard pages that InitializeComponent creates. It must also run
			// after account is assigned, since it reads the option set for that account.
			this.InitializeComponent();
			this.InitializeDatagrids();

			// Captured by both browser handlers: it lets the first about:blank navigation through,
			// and once LoadEnd has fired it cancels every later navigation, so clicks on preview
			// links never replace the preview document.
			bool loaded = false;

			if (!UIUtils.DesignMode)
			{
				this.Icon = BrandingUtils.ApplicationIcon;
				this.htmlEditorBrowser.WebBrowser.DefaultBackColor = SystemColors.Window;
			}

			this.htmlEditorBrowser.BeforeBrowse += (sender, e) =>
			{
				if (e.Request.Url != "about:blank" || loaded)
				{
					e.Cancel = true;
				}

				if (!e.Request.Url.StartsWith("wizardRule"))
				{
					this.SafeBeginInvoke(() => this.previewLinkClicked(e.Request.Url));
				}
			};

		this.htmlEditorBrowser.LoadEnd += (sender, e) =>
			{
				// Styles can only be appended once a document exists, so the font CSS is applied
				// here and again on every font change.
				loaded = true;

				this.setHtmlBrowserFont();
			};

			if (rule == null)
			{
				// composedRule must exist before the template grid is selected, because the
				// template focus handler reads its dataEntered flag.
				this.composedRule = new UIRule();
				this.dataGrid_Templates_Templates.SelectFirst();
			}
			else
			{
				LocalRule localRule = rule as LocalRule;

				// Local rules stored as raw Sieve code are rejected. The exception leaves the
				// constructor, so the caller gets it before any form is shown.
				if (localRule != null && localRule.Type == RuleType.Sieve)
				{
					throw new InvalidOperationException(Resources.UI.Forms.CannotEditRuleWhichHasn);
				}
				else
				{
					// Loading stays open across deserialization and every refresh below. Each
					// refresh first clears all items, and without the guard those clears would
					// reset the flags just loaded.
					this.beginLoad();

					this.deserializeComposeRule();

					if (!this.composedRule.CanBeEditedInUI)
					{
						throw new InvalidOperationException(Resources.UI.Forms.CannotEditServerRule);
					}

					// For rules that were not imported, the stored name is compared with a name
					// generated from the loaded contents. When they match, the name counts as
					// generated and may follow later edits; imported rules keep canUpdateName
					// false.
					if (!(localRule != null && localRule.Type == RuleType.Imported))
					{
						string defaultName = this.BuildDefaultName();
						this.canUpdateName = rule.Name == defaultName;
					}

					// The template page is removed for existing rules, because applying a template
					// replaces composedRule and would discard the loaded rule.
					this.wizard1.Pages.Remove(this.pageTemplates);
					this.wizard1.ActivatePage(this.pageConditions, true);
					this.refreshConditionsListView();
					this.refreshActionsListView();
					this.refreshExceptionsListView();
					this.refreshOtherInformation();

					this.PreviewRule();
					this.endLoad();
				}
			}

			if (!UIUtils.DesignMode)
			{
				// Edited rules close the wizard when the rule is deleted elsewhere. OnFormClosed
				// undoes exactly these subscriptions under the same conditions.
				if (rule != null)
				{
					if (account != null)
					{
						account.RuleRemoved += this.UserRules_RuleRemoved;
					}
					else
					{
						Program.MailFilterManager.UserRules.RuleRemoved += this.UserRules_RuleRemoved;
					}
				}

				if (rule != null)
				{
					this.Text = rule.Name;
				}
				else if (account != null)
				{
					// Only new server rules get the account name added to the title; edited rules
					// show the rule's own name instead.
					this.Text += " (" + account.GetBindingAccount().Configuration.AccountName + ")";
				}

				// Lets the classification condition appear or disappear while the form is open.
				// OnFormClosed removes this subscription.
				Program.MailClassificationFeature.EnabledChanged += this.MailClassificationFeature_EnabledChanged;
			}
		}

		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);

			this.setHtmlBrowserFont();
		}

		private void setHtmlBrowserFont()
		{
			// Browser is null until the embedded browser exists. In that case nothing is done
			// here, and the LoadEnd handler applies the style later.
			if (this.htmlEditorBrowser.Browser != null)
			{
				// The CSS size is the control font size divided by the horizontal scale factor;
				// for example, 12 pt with a factor of 1.5 gives 8 pt. Invariant culture keeps a
				// dot as the decimal separator, so 8.25 is never written as "8,25", which CSS
				// would reject.
				string fontStyle = string.Format("body {{ font-family: {0}; font-size: {1}pt }}", this.htmlEditorBrowser.Font.Name, (this.htmlEditorBrowser.Font.SizeInPoints / this.GetScaleFactor().Width).ToString(CultureInfo.InvariantCulture));
				// The previous style block with the same title is removed first, so repeated font
				// changes leave only one font rule in the document.
				this.htmlEditorBrowser.RemoveStyleWithTitle("fontStyle");
				this.htmlEditorBrowser.AppendStyle(fontStyle, "fontStyle", this.htmlEditorBrowser.Browser.GetMainFrame());
			}
		}

		private void MailClassificationFeature_EnabledChanged(object sender, EventArgs e)
		{
			// The change is marshalled to the UI thread through SafeBeginInvoke before the
			// condition grid's list is touched.
			this.SafeBeginInvoke(() =>
			{
				if (this.ClassificationEnabled)
				{
					this.AddClassificationConditionToList();
				}
				else
				{
					this.RemoveClassificationConditionFromList();
				}
			});
		}

		/// <summary>
		/// False when branding does not include the classification feature. Otherwise true when the
		/// global feature is on or when the current rule already uses classification, so an
		/// existing rule keeps showing that condition after the feature is switched off. A null
		/// hasClassificationData makes the length test false.
		/// </summary>
		private bool ClassificationEnabled
		{
			get
			{
				if (!BrandingUtils.Features.HasFlag(ApplicationFeatures.Classification))
				{
					return false;
				}

				return Program.MailClassificationFeature.Enabled || this.composedRule.hasClassification || this.composedRule.hasClassificationData?.Length > 0;
			}
		}

		private void UserRules_RuleRemoved(object sender, RuleEventArgs e)
		{
			// Closes the form when any removed rule equals the one being edited; removals of other
			// rules are ignored.
			if (e.Rules.Any(r => r.Equals(this.rule)))
			{
				this.Close();
			}
		}

		private void Accounts_CollectionChanged(object sender, EventArgs e)
		{
			if (this.account != null && GetAccountById(this.account.Configuration.ConfigurationUID) == null)
			{
				this.Close();
			}
		}

		/// <summary>
		/// Chains to the new-rule constructor, then presets a rule of the form "from these people,
		/// move to folder" and removes the template and condition pages, so the user starts on the
		/// actions page and only has to choose a folder.
		/// </summary>
		private wizardRule(IServerRulesAccount account, IEnumerable<MailAddress> mailAddresses) : this(null, account)
		{
			this.beginLoad();
			this.composedRule.fromPeople = true;
			// Only the bare address of each entry is stored; display names are dropped.
			this.composedRule.fromPeopleData = mailAddresses.Select(a => a.Address).ToArray();

			this.composedRule.moveToFolder = true;

			this.wizard1.Pages.Remove(this.pageTemplates);
			this.wizard1.Pages.Remove(this.pageConditions);

			// InitializeDatagrids may already have removed the exceptions page when the account
			// offers no exceptions, so its presence is checked first.
			if (this.wizard1.Pages.Contains(this.pageExceptions))
			{
				this.wizard1.Pages.Remove(this.pageExceptions);
			}

			this.wizard1.ActivatePage(this.pageActions, true);
			this.refreshActionsListView();
			this.refreshOtherInformation();

			this.PreviewRule();
			this.endLoad();
		}

		/// <summary>
		/// Chains to the new-rule constructor, then copies the Use and Skip switches from the
		/// MailRule and fills the condition data from the given mail, when there is one.
		/// </summary>
		private wizardRule(MailRule rule, IMail mail, IServerRulesAccount account) : this(null, account)
		{
			this.beginLoad();

			this.composedRule.fromPeople = rule.UseFrom;
			this.composedRule.moveToFolder = rule.AskForFolder;
			this.composedRule.wordsInSubject = rule.UseSubject;
			this.composedRule.sentToPeople = rule.UseSentTo;

			this.composedRule.usingAccount = rule.UseAccount;
			// The account is identified by its ConfigurationUID; for local rules there is no
			// account, so the value is null and checkConditionsData reports the condition as
			// incomplete if it is ticked.
			this.composedRule.usingAccountData = account != null ? account.Configuration.ConfigurationUID : null;

			if (mail != null)
			{
				// The sender is used only if it parses and is not MailAddress.Invalid; otherwise
				// fromPeopleData keeps its earlier value.
				if (MailAddress.TryCreate(mail.Envelope.From.Address, out MailAddress ma) && ma != MailAddress.Invalid)
				{
					this.composedRule.fromPeopleData = new[] { ma.Address };
				}

				this.composedRule.wordsInSubjectData = new[] { mail.Envelope.Subject };

				// Each To entry is parsed, and failures become null and are filtered out together
				// with Invalid. For example, a To list with one valid address and one unparsable
				// string gives an array holding only the valid address.
				this.composedRule.sentToPeopleData = mail.Envelope.To.Select(to => MailAddress.TryCreate(to.Address, out MailAddress ma) ? ma : null).Where(ma => ma != null && ma != MailAddress.Invalid).Select(ma => ma.Address).ToArray();
			}

			this.wizard1.Pages.Remove(this.pageTemplates);

			// A page is removed only when its Skip flag is set and the page still exists.
			// Otherwise its grid is refreshed from the preset flags while loading is still open.
			if (rule.SkipConditions && this.wizard1.Pages.Contains(this.pageConditions))
			{
				this.wizard1.Pages.Remove(this.pageConditions);
			}
			else
			{
				this.refreshConditionsListView();
			}

			if (rule.SkipActions && this.wizard1.Pages.Contains(this.pageActions))
			{
				this.wizard1.Pages.Remove(this.pageActions);
			}
			else
			{
				this.refreshActionsListView();
			}

			if (rule.SkipExceptions && this.wizard1.Pages.Contains(this.pageExceptions))
			{
				this.wizard1.Pages.Remove(this.pageExceptions);
			}
			else
			{
				this.refreshExceptionsListView();
			}

			// After pruning, the first remaining page is activated, whichever it is.
			this.wizard1.ActivatePage(this.wizard1.Pages[0], true);
			this.refreshOtherInformation();
			// The default name is built before the preview, from the flags and data set above.
			this.FillInDefaultName();
			this.PreviewRule();
			this.endLoad();

			// Set after endLoad and read only by wizardRule_Load, so the folder prompt opens once
			// the form is shown.
			this.askForFolder = rule.AskForFolder;
		}

		public static void ShowWizard(IWin32Window parent, IServerRulesAccount account, IEnumerable<MailAddress> mailAddresses)
		{
			UIUtils.ShowCenteredOn(new wizardRule(account, mailAddresses), parent);
		}

		public static void ShowWizard(IWin32Window parent, MailRule rule, IMail mail, IServerRulesAccount account)
		{
			UIUtils.ShowCenteredOn(new wizardRule(rule, mail, account), parent);
		}

		public static void ShowWizard(IWin32Window parent, IRule rule, IServerRulesAccount account)
		{
			// An existing rule that is already open is restored instead of opening a second editor
			// for it. The lookup relies on IRule equality.
			if (rule != null && openForms.TryGetValue(rule, out wizardRule form))
			{
				form.Restore();
				return;
			}

			var newForm = new wizardRule(rule, account);

			if (rule != null)
			{
				// The form is registered before it is shown; OnFormClosed removes the entry. New
				// rules have no key and are not tracked.
				openForms[rule] = newForm;
			}

			UIUtils.ShowCenteredOn(newForm, parent);
		}

		/// <summary>
		/// Maps each rule being edited to its open form. Entries are added in ShowWizard and
		/// removed when the form closes.
		/// </summary>
		private static readonly Dictionary<IRule, wizardRule> openForms = new Dictionary<IRule, wizardRule>();

		private void wizardRule_Load(object sender, EventArgs e)
		{
			if (this.rule == null)
			{
				// Only new rules start on the template page, so only then does the template grid
				// get focus.
				this.dataGrid_Templates_Templates.Select();
			}

			if (this.askForFolder)
			{
				// Triggers the move-to-folder link as if the user had clicked it in the preview.
				this.previewLinkClicked("wizardrule://moveToFolder");
			}
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			// Unsubscribes under the same conditions the constructor used to subscribe, so the
			// handler is taken off the same source it was attached to.
			if (this.rule != null)
			{
				openForms.Remove(this.rule);

				if (account != null)
				{
					this.account.RuleRemoved -= this.UserRules_RuleRemoved;
				}
				else
				{
					Program.MailFilterManager.UserRules.RuleRemoved -= this.UserRules_RuleRemoved;
				}
			}

			Program.MailClassificationFeature.EnabledChanged -= this.MailClassificationFeature_EnabledChanged;

			base.OnFormClosed(e);
		}

		protected override void OnLayout(LayoutEventArgs levent)
		{
			base.OnLayout(levent);

			// The preview label sits below the wizard top by the height of the templates layout
			// panel, and the browser panel starts 5 pixels below the label. When there is a
			// current page, the panel extends to that page's bottom.
			this.labelRulePreview.Top = this.wizard1.Top + this.tableLayoutPanel1.Height;
			this.labelRulePreview.Left = this.panel1.Left = this.wizard1.Left + this.tableLayoutPanel1.Padding.Left + this.panel1.Margin.Left;
			this.panel1.Top = this.labelRulePreview.Bottom + 5;

			if (this.wizard1.Page != null)
			{
				this.panel1.Height = this.wizard1.Page.Bottom - this.panel1.Top;
			}

			// Width is the form width minus the table padding, the panel margins and 2 more
			// pixels. For example, a width of 600 with horizontal padding 20 and margins 6 gives
			// 572.
			this.panel1.Width = this.Width - this.tableLayoutPanel1.Padding.Horizontal - this.panel1.Margin.Horizontal - 2;
		}

		private void InitializeDatagrids()
		{
			// The int keys of each option dictionary are cast back to the enums below, and each
			// value becomes the item's display text. Rows appear in the order the dictionary
			// enumerates them.
			RuleWizardOptions options = this.GetOptionsForAccount();

			this.listTemplate = new UIItemList<RuleTemplate>();
			this.listCondition = new UIItemList<RuleCondition>();
			this.listAction = new UIItemList<RuleAction>();
			this.listException = new UIItemList<RuleException>();

			foreach (KeyValuePair<int, string> pair in options.Templates)
			{
				this.listTemplate.Add(new UIItem<RuleTemplate>((RuleTemplate)pair.Key, pair.Value));
			}

			foreach (KeyValuePair<int, string> pair in options.Conditions)
			{
				this.listCondition.Add(new UIItem<RuleCondition>((RuleCondition)pair.Key, pair.Value));
			}

			foreach (KeyValuePair<int, string> pair in options.Actions)
			{
				this.listAction.Add(new UIItem<RuleAction>((RuleAction)pair.Key, pair.Value));
			}

			foreach (KeyValuePair<int, string> pair in options.Exceptions)
			{
				this.listException.Add(new UIItem<RuleException>((RuleException)pair.Key, pair.Value));
			}

			// Conditions, actions and exceptions react to check-box changes through their items.
			// Templates have no handler here and react to grid focus instead.
			foreach (UIItem<RuleCondition> condition in this.listCondition)
			{
				condition.SelectedChanged += this.condition_SelectedChanged;
			}

			foreach (UIItem<RuleAction> action in this.listAction)
			{
				action.SelectedChanged += this.action_SelectedChanged;
			}

			foreach (UIItem<RuleException> exception in this.listException)
			{
				exception.SelectedChanged += this.exception_SelectedChanged;
			}

			var column = new DataGridColumn("Identification", 450)
			{
				Binding = "DisplayName",
				ShowSortArrow = false
			};
			this.dataGrid_Templates_Templates.Columns.Add(column);

			// Condition, action and exception grids each get a fixed 24-pixel editable check-box
			// column bound to Selected, followed by a 450-pixel name column. The template grid has
			// only the name column.
			column = new DataGridColumn("", 24)
			{
				EditMode = EditModeType.Editable,
				EditStyle = EditStyleType.CheckBox,
				HorizontalAlign = HorizontalAlignment.Center,
				ContentHorizontalAlign = HorizontalAlignment.Center,
				ContentVerticalAlign = VerticalAlignment.Center
			};
			column.Binding = "Selected";
			column.UseFixedWidth = true;
			this.dataGrid_Conditions_Conditions.Columns.Add(column);

			column = new DataGridColumn("Identification", 450)
			{
				Binding = "DisplayName",
				ShowSortArrow = false
			};
			this.dataGrid_Conditions_Conditions.Columns.Add(column);

			column = new DataGridColumn("", 24)
			{
				EditMode = EditModeType.Editable,
				EditStyle = EditStyleType.CheckBox,
				HorizontalAlign = HorizontalAlignment.Center,
				ContentHorizontalAlign = HorizontalAlignment.Center,
				ContentVerticalAlign = VerticalAlignment.Center
			};
			column.Binding = "Selected";
			column.UseFixedWidth = true;
			this.dataGrid_Actions_Actions.Columns.Add(column);

			column = new DataGridColumn("Identification", 450)
			{
				Binding = "DisplayName",
				ShowSortArrow = false
			};
			this.dataGrid_Actions_Actions.Columns.Add(column);

			column = new DataGridColumn("", 24)
			{
				EditMode = EditModeType.Editable,
				EditStyle = EditStyleType.CheckBox,
				HorizontalAlign = HorizontalAlignment.Center,
				ContentHorizontalAlign = HorizontalAlignment.Center,
				ContentVerticalAlign = VerticalAlignment.Center
			};
			column.Binding = "Selected";
			column.UseFixedWidth = true;
			this.dataGrid_Exceptions_Exceptions.Columns.Add(column);

			column = new DataGridColumn("Identification", 450)
			{
				Binding = "DisplayName",
				ShowSortArrow = false
			};
			this.dataGrid_Exceptions_Exceptions.Columns.Add(column);

			// Data sources are bound only after the columns exist, so the bindings resolve against
			// those columns.
			this.dataGrid_Templates_Templates.SetDataSource(this.listTemplate);
			this.dataGrid_Conditions_Conditions.SetDataSource(this.listCondition);
			this.dataGrid_Actions_Actions.SetDataSource(this.listAction);
			this.dataGrid_Exceptions_Exceptions.SetDataSource(this.listException);

			// The exceptions page is removed when the account offers no exceptions, which is the
			// case for the ZaltaVex, Gdata and RalroVan option sets.
			if (!this.listException.Any())
			{
				this.wizard1.Pages.Remove(this.pageExceptions);
			}

			// Gdata options disable the name box. CheckOtherInformation then skips the empty-name
			// check. The enable check box is shown for local rules and for accounts that support
			// disabling rules.
			this.text_Finish_Name.Enabled = options.EditableName;
			this.check_Finish_EnableRule.Visible = account?.SupportsRuleDisable ?? true;
		}

		private void deserializeComposeRule()
		{
			// The model is rebuilt from the stored rule, but the active state and name are taken
			// from the rule object itself. dataEntered is reset so that an untouched rule closes
			// without a discard prompt.
			this.composedRule = UIRule.CreateFromComposer(this.rule, Program.ErrorReporterFactory);
			this.composedRule.active = this.rule.Active;
			this.composedRule.name = this.rule.Name;
			this.composedRule.dataEntered = false;
		}

		/// <summary>
		/// Appends one HTML clause for each condition flag that is set, in a fixed order, joined by
		/// the localized "and". doOperator records whether a clause has already been written. On
		/// return it tells the caller whether any condition was rendered.
		/// </summary>
		private static void BuildRuleConditions(UIRule composedRule, StringBuilder data, out bool doOperator)
		{
			doOperator = false;

			if (composedRule.wordsInSubject)
			{
				if (doOperator)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextAnd + " ");
				}

				// The words or people come from createListOrKeyword, which gives an HTML-encoded
				// quoted list or a placeholder word when the list is empty.
				data.AppendFormat(Resources.UI.Forms.WithAHrefWizardRuleWordsInSubject2, createListOrKeyword(composedRule.wordsInSubjectData, Resources.UI.Forms.RuleTextWords));
				doOperator = true;
			}

			if (composedRule.fromPeople)
			{
				if (doOperator)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextAnd + " ");
				}

				data.AppendFormat(Resources.UI.Forms.FromAHrefWizardRuleFromPeople2, createListOrKeyword(composedRule.fromPeopleData, Resources.UI.Forms.RuleTextPeople));
				doOperator = true;
			}

			if (composedRule.usingAccount)
			{
				if (doOperator)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextAnd + " ");
				}

				// The word "received" or "sent" is chosen from the rule's invocation, so the
				// clause matches the opening sentence.
				data.Append(composedRule.invocation == RuleInvocation.OnReceive ? Resources.UI.Forms.RuleTextReceived : Resources.UI.Forms.RuleTextSent);
				data.Append(" " + Resources.UI.Forms.UsingAHrefWizardRuleUsingAccount2);

				// When the stored account id no longer resolves, a placeholder word is shown
				// instead of a name. A resolved name and type are HTML-encoded because they are
				// written into markup.
				IAccount account = GetAccountById(composedRule.usingAccountData);

				if (account != null)
				{
					data.Append(WebUtility.HtmlEncode(account.Configuration.AccountName + " (" + account.ReadableAccountType + ")"));
				}
				else
				{
					data.Append(Resources.UI.Forms.RuleTextAccount);
				}

				data.Append("</a><br>");
				doOperator = true;
			}

			if (composedRule.sentOnlyToMe)
			{
				if (doOperator)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextAnd + " ");
				}

				data.Append(Resources.UI.Forms.SentOnlyToMeBr);
				doOperator = true;
			}

			if (composedRule.meInTo)
			{
				if (doOperator)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextAnd + " ");
				}

				data.Append(Resources.UI.Forms.MyNameIsInTheToFieldBr);
				doOperator = true;
			}

			if (composedRule.meInCc)
			{
				if (doOperator)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextAnd + " ");
				}

				data.Append(Resources.UI.Forms.MyNameIsInTheCcFieldBr);
				doOperator = true;
			}

			if (composedRule.meInToOrCc)
			{
				if (doOperator)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextAnd + " ");
				}

				data.Append(Resources.UI.Forms.MyNameIsInTheToOrCcField);
				doOperator = true;
			}

			if (composedRule.meNotInTo)
			{
				if (doOperator)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextAnd + " ");
				}

				data.Append(Resources.UI.Forms.MyNameIsNotInTheToField);
				doOperator = true;
			}

			if (composedRule.sentToPeople)
			{
				if (doOperator)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextAnd + " ");
				}

				data.AppendFormat(Resources.UI.Forms.SentToAHrefWizardRule2, createListOrKeyword(composedRule.sentToPeopleData, Resources.UI.Forms.RuleTextPeople));
				doOperator = true;
			}

			if (composedRule.wordsInBody)
			{
				if (doOperator)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextAnd + " ");
				}

				data.AppendFormat(Resources.UI.Forms.WithAHrefWizardRuleWordsInBody2, createListOrKeyword(composedRule.wordsInBodyData, Resources.UI.Forms.RuleTextWords));
				doOperator = true;
			}

			if (composedRule.wordsInSubjectOrBody)
			{
				if (doOperator)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextAnd + " ");
				}

				data.AppendFormat(Resources.UI.Forms.WithAHrefWizardRuleWordsInSubjectOrBody2, createListOrKeyword(composedRule.wordsInSubjectOrBodyData, Resources.UI.Forms.RuleTextWords));
				doOperator = true;
			}

			if (composedRule.wordsInHeader)
			{
				if (doOperator)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextAnd + " ");
				}

				data.AppendFormat(Resources.UI.Forms.WithAHrefWizardRuleWordsInHeader2, createListOrKeyword(composedRule.wordsInHeaderData, Resources.UI.Forms.RuleTextWords));
				doOperator = true;
			}

			if (composedRule.withSize)
			{
				if (doOperator)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextAnd + " ");
				}

				data.Append(Resources.UI.Forms.WithAHrefWizardRuleWithSize2);

				// -1 marks an unset size bound. A range is written only when both bounds are set,
				// for example 10 and 200 formatted through RuleTextSizeBetween; otherwise the
				// placeholder text is shown.
				if (composedRule.withSizeMin != -1 && composedRule.withSizeMax != -1)
				{
					data.Append(string.Format(Resources.UI.Forms.RuleTextSizeBetween, composedRule.withSizeMin, composedRule.withSizeMax));
				}
				else
				{
					data.Append(Resources.UI.Forms.SpecifiedSize2);
				}

				data.Append("</a><br>");
				doOperator = true;
			}

			if (composedRule.hasAttachment)
			{
				if (doOperator)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextAnd + " ");
				}

				data.Append(Resources.UI.Forms.WithAttachmentBr);
				doOperator = true;
			}

			if (composedRule.fromMemberOfGroup)
			{
				if (doOperator)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextAnd + " ");
				}

				// A null group name falls back to the placeholder group word.
				data.AppendFormat(Resources.UI.Forms.FromAHrefWizardRuleFromMemberOfGroup, composedRule.fromMemberOfGroupData ?? Resources.UI.Forms.RuleTextGroup);
				doOperator = true;
			}

			if (composedRule.toMemberOfGroup)
			{
				if (doOperator)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextAnd + " ");
				}

				data.AppendFormat(Resources.UI.Forms.ToAHrefWizardRuleToMemberOfGroup, composedRule.toMemberOfGroupData ?? Resources.UI.Forms.RuleTextGroup);
				doOperator = true;
			}

			if (composedRule.hasCategory)
			{
				if (doOperator)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextAnd + " ");
				}

				data.AppendFormat(Resources.UI.Forms.RuleConditionHasCategoryWithAHref, createListOrKeyword(composedRule.hasCategoryData, Resources.UI.Forms.RuleTextSelected));
				doOperator = true;
			}

			if (composedRule.hasClassification)
			{
				// The classification clause is rendered only for receive rules; a send rule with
				// the flag set adds nothing and does not advance doOperator.
				if (composedRule.invocation == RuleInvocation.OnReceive)
				{
					if (doOperator)
					{
						data.Append(" " + Resources.UI.Forms.RuleTextAnd + " ");
					}

					data.AppendFormat(Resources.UI.Forms.RuleConditionHasClassificationWithAHref, createListOrKeyword(composedRule.hasClassificationData, Resources.UI.Forms.RuleTextSelected));
					doOperator = true;
				}
			}

			if (composedRule.isInvitation)
			{
				if (doOperator)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextAnd + " ");
				}

				data.Append(Resources.UI.Forms.RuleConditionIsInvitation + "<br>");
				doOperator = true;
			}

			if (composedRule.isImportant)
			{
				if (doOperator)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextAnd + " ");
				}

				data.Append(Resources.UI.Forms.RuleConditionIsImportant + "<br>");
				doOperator = true;
			}

			if (composedRule.isLowImportance)
			{
				if (doOperator)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextAnd + " ");
				}

				data.Append(Resources.UI.Forms.RuleConditionIsLowImportance + "<br>");
				doOperator = true;
			}
		}

		private void PreviewRule()
		{
			// Takes a cached builder. It may be released only after the HTML has been handed to
			// the browser, which is why each branch releases it in its own place.
			StringBuilder data = StringBuilderCache.Acquire();

			BuildRulePreviewHtml(this.composedRule, this.account, data);

			if (this.htmlEditorBrowser.Browser != null)
			{
				this.htmlEditorBrowser.SetInnerHtml(data);
				StringBuilderCache.Release(data);
			}
			else // First load
			{

				// On first load the document does not exist yet, so the HTML is applied from a
				// LoadEnd handler that removes itself after one run and keeps the builder until
				// then. Several early calls add several handlers; they run in subscription order,
				// so the latest preview is set last.
				void loadEnd(object sender, LoadEndEventArgs e) // typical run-once delegate pattern
				{
					this.htmlEditorBrowser.SetInnerHtml(data);
					StringBuilderCache.Release(data);
					this.htmlEditorBrowser.LoadEnd -= loadEnd;
				}

				this.htmlEditorBrowser.LoadEnd += loadEnd;
			}
		}

		/// <summary>
		/// Produces the rule's sentence as plain text for use as a default name. Line breaks become
		/// spaces before the markup is stripped so that clauses stay separate, and the result is
		/// trimmed.
		/// </summary>
		private string BuildDefaultName()
		{
			StringBuilder data = StringBuilderCache.Acquire();

			BuildRulePreviewHtml(this.composedRule, this.account, data);

			data.Replace("<br>", " ");

			return Utils.Text.MakePlainText(StringBuilderCache.GetStringAndRelease(data)).Trim();
		}

		/// <summary>
		/// Renders the whole rule as HTML: an opening phrase, the conditions, then actions joined
		/// by "and" and exceptions joined by "or". It is static and internal, so code outside this
		/// form can preview a rule too. Server accounts and local rules use different opening
		/// resources.
		/// </summary>
		internal static void BuildRulePreviewHtml(UIRule composedRule, IServerRulesAccount account, StringBuilder data)
		{
			if (account != null)
			{
				data.AppendFormat(Resources.UI.Forms.AfterMessageHasBeen, composedRule.invocation == RuleInvocation.OnReceive ? Resources.UI.Forms.RuleTextReceived : Resources.UI.Forms.RuleTextSent);
			}
			else
			{
				data.AppendFormat(Resources.UI.Forms.AfterMessageHasBeenAHref3, composedRule.invocation == RuleInvocation.OnReceive ? Resources.UI.Forms.RuleTextReceived : Resources.UI.Forms.RuleTextSent);
			}

			wizardRule.BuildRuleConditions(composedRule, data, out bool doOperator);

			// Actions keep their own joiner flag, so the first action is never prefixed with "and"
			// even when conditions were written.
			bool doAction = false;

			if (composedRule.moveToFolder)
			{
				if (doAction)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextAnd + " ");
				}

				data.Append(Resources.UI.Forms.MoveToAHrefWizardRule2);

				// A folder name is shown only when the stored path resolves to a folder. An empty
				// path or a missing folder both show the placeholder, and the resolved name is
				// HTML-encoded.
				if (!string.IsNullOrEmpty(composedRule.moveToFolderData))
				{
					Folder folder = Folder.GetFolder(composedRule.moveToFolderData);

					if (folder != null)
					{
						data.Append(WebUtility.HtmlEncode(folder.DisplayName));
					}
					else
					{
						data.Append(Resources.UI.Forms.RuleTextFolder);
					}
				}
				else
				{
					data.Append(Resources.UI.Forms.RuleTextFolder);
				}

				data.Append("</a><br>");
				doAction = true;
			}

			if (composedRule.moveCopyToFolder)
			{
				if (doAction)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextAnd + " ");
				}

				data.Append(Resources.UI.Forms.MakeACopyToAHrefWizardRule2);

				if (!string.IsNullOrEmpty(composedRule.moveCopyToFolderData))
				{
					Folder folder = Folder.GetFolder(composedRule.moveCopyToFolderData);

					if (folder != null)
					{
						data.Append(WebUtility.HtmlEncode(folder.DisplayName));
					}
					else
					{
						data.Append(Resources.UI.Forms.RuleTextFolder);
					}
				}
				else
				{
					data.Append(Resources.UI.Forms.RuleTextFolder);
				}

				data.Append("</a><br>");
				doAction = true;
			}

			if (composedRule.deleteMail)
			{
				if (doAction)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextAnd + " ");
				}

				data.Append(Resources.UI.Forms.RuleTextDelete);
				data.Append("<br>");
				doAction = true;
			}

			if (composedRule.permanentlyDeleteMail)
			{
				if (doAction)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextAnd + " ");
				}

				data.Append(Resources.UI.Forms.RuleTextDeletePermanently);
				data.Append("<br>");
				doAction = true;
			}

			if (composedRule.archive)
			{
				if (doAction)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextAnd + " ");
				}

				data.Append(Resources.UI.Forms.RuleActionArchive + "<br>");
				doAction = true;
			}

			if (composedRule.moveToJunk)
			{
				if (doAction)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextAnd + " ");
				}

				data.Append(Resources.UI.Forms.RuleActionMoveToJunk + "<br>");
				doAction = true;
			}

			if (composedRule.forwardToPeople)
			{
				if (doAction)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextAnd + " ");
				}

				data.AppendFormat(Resources.UI.Forms.ForwardToAHrefWizardRule2, createListOrKeyword(composedRule.forwardToPeopleData, Resources.UI.Forms.RuleTextPeople));
				doAction = true;
			}

			if (composedRule.forwardToPeopleAsAttachment)
			{
				if (doAction)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextAnd + " ");
				}

				data.AppendFormat(Resources.UI.Forms.ForwardToAHrefWizardRule3, createListOrKeyword(composedRule.forwardToPeopleAsAttachmentData, Resources.UI.Forms.RuleTextPeople));
				doAction = true;
			}

			if (composedRule.markAsRead)
			{
				if (doAction)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextAnd + " ");
				}

				data.Append(Resources.UI.Forms.RuleTextMarkAsRead);
				data.Append("<br>");
				doAction = true;
			}

			if (composedRule.terminateProcessing)
			{
				if (doAction)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextAnd + " ");
				}
				data.Append(Resources.UI.Forms.RuleTextStopProcessingOtherRules);
				data.Append("<br>");
				doAction = true;
			}

			if (composedRule.addCategories)
			{
				if (doAction)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextAnd + " ");
				}

				// Category names pass through LocalizeCategoryName, and those it maps to null are
				// dropped. A null or fully dropped list renders the placeholder word.
				List<string> localizedCategories = new List<string>();

				if (composedRule.addCategoriesData != null)
				{
					foreach (string category in composedRule.addCategoriesData)
					{
						string localizedCategory = LocalizeCategoryName(category);

						if (localizedCategory != null)
						{
							localizedCategories.Add(localizedCategory);
						}
					}
				}

				data.AppendFormat(Resources.UI.Forms.RuleTextAddCategories, createListOrKeyword(localizedCategories.ToArray(), Resources.UI.Forms.RuleTextCategories));
				doAction = true;
			}

			if (composedRule.removeCategories)
			{
				if (doAction)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextAnd + " ");
				}

				List<string> localizedCategories = new List<string>();

				if (composedRule.removeCategoriesData != null)
				{
					foreach (string category in composedRule.removeCategoriesData)
					{
						string localizedCategory = LocalizeCategoryName(category);

						if (localizedCategory != null)
						{
							localizedCategories.Add(localizedCategory);
						}
					}
				}

				data.AppendFormat(Resources.UI.Forms.RuleTextRemoveCategories, createListOrKeyword(localizedCategories.ToArray(), Resources.UI.Forms.RuleTextCategories));
				doAction = true;
			}

			if (composedRule.hideCategories)
			{
				if (doAction)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextAnd + " ");
				}

				List<string> localizedCategories = new List<string>();

				if (composedRule.hideCategoriesData != null)
				{
					foreach (string category in composedRule.hideCategoriesData)
					{
						string localizedCategory = LocalizeCategoryName(category);

						if (localizedCategory != null)
						{
							localizedCategories.Add(localizedCategory);
						}
					}
				}

				data.AppendFormat(Resources.UI.Forms.RuleTextHideCategories, createListOrKeyword(localizedCategories.ToArray(), Resources.UI.Forms.RuleTextCategories));
				doAction = true;
			}

			if (composedRule.addNote)
			{
				if (doAction)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextAnd + " ");
				}

				data.AppendFormat(Resources.UI.Forms.RuleTextAddNote, composedRule.addNoteData ?? Resources.UI.Forms.RuleTextNote);
				doAction = true;
			}

			if (composedRule.reply)
			{
				if (doAction)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextAnd + " ");
				}

				data.AppendFormat(Resources.UI.Forms.RuleTextReply, composedRule.replyData ?? Resources.UI.Forms.RuleActionReply);
				doAction = true;
			}

			if (composedRule.skipNotification)
			{
				if (doAction)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextAnd + " ");
				}

				data.Append(Resources.UI.Forms.RuleTextSkipNotification);
				data.Append("<br>");
				doAction = true;
			}

			if (composedRule.expandFolder)
			{
				if (doAction)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextAnd + " ");
				}

				data.Append(Resources.UI.Forms.RuleActionExpandFolder);
				doAction = true;
			}

			if (composedRule.markAsFlagged)
			{
				if (doAction)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextAnd + " ");
				}

				// Gdata accounts use the starred wording, matching the action label that
				// GetOptionsForAccount offers for them.
				if (account is GdataSettingsAccount)
				{
					data.Append(Resources.UI.Forms.RuleActionMarkAsStarred + "<br>");
				}
				else
				{
					data.Append(Resources.UI.Forms.RuleActionMarkAsFlagged + "<br>");
				}

				doAction = true;
			}

			if (composedRule.playSound)
			{
				if (doAction)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextAnd + " ");
				}

				data.AppendFormat(Resources.UI.Forms.RuleTextPlaySound, composedRule.playSoundData ?? Resources.UI.Forms.RuleTextFromFile);
				data.Append("<br>");
				doAction = true;
			}

			if (composedRule.prefixSubject)
			{
				if (doAction)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextAnd + " ");
				}

				data.AppendFormat(Resources.UI.Forms.RuleTextPrefixSubject, composedRule.prefixSubjectData ?? Resources.UI.Forms.RuleTextPrefixPostfixText);
				data.Append("<br>");
				doAction = true;
			}

			if (composedRule.postfixSubject)
			{
				if (doAction)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextAnd + " ");
				}

				data.AppendFormat(Resources.UI.Forms.RuleTextPostfixSubject, composedRule.postfixSubjectData ?? Resources.UI.Forms.RuleTextPrefixPostfixText);
				data.Append("<br>");
				doAction = true;
			}

			// Exceptions use "or" between clauses, and their joiner flag is separate from those of
			// conditions and actions.
			bool doException = false;

			if (composedRule.unlessWordsInSubject)
			{
				if (doException)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextOr + " ");
				}

				data.AppendFormat(Resources.UI.Forms.ExceptWithAHrefWizardRule2, createListOrKeyword(composedRule.unlessWordsInSubjectData, Resources.UI.Forms.RuleTextWords));
				doException = true;
			}

			if (composedRule.unlessFromPeople)
			{
				if (doException)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextOr + " ");
				}

				data.AppendFormat(Resources.UI.Forms.ExceptFromAHrefWizardRule2, createListOrKeyword(composedRule.unlessFromPeopleData, Resources.UI.Forms.RuleTextPeople));
				doException = true;
			}

			if (composedRule.unlessSentOnlyToMe)
			{
				if (doException)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextOr + " ");
				}

				data.Append(Resources.UI.Forms.RuleTextExceptWhenSentOnlyToMe);
				data.Append("<br>");
				doException = true;
			}

			if (composedRule.unlessMeInTo)
			{
				if (doException)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextOr + " ");
				}

				data.Append(Resources.UI.Forms.RuleTextExceptWhenInTo);
				data.Append("<br>");
				doException = true;
			}

			if (composedRule.unlessMeInCc)
			{
				if (doException)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextOr + " ");
				}

				data.Append(Resources.UI.Forms.RuleTextExceptWhenInCc);
				data.Append("<br>");
				doException = true;
			}

			if (composedRule.unlessMeInToOrCc)
			{
				if (doException)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextOr + " ");
				}

				data.Append(Resources.UI.Forms.RuleTextExceptWhenInToCc);
				data.Append("<br>");
				doException = true;
			}

			if (composedRule.unlessMeNotInTo)
			{
				if (doException)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextOr + " ");
				}

				data.Append(Resources.UI.Forms.RuleTextExceptWhenNotInTo);
				data.Append("<br>");
				doException = true;
			}

			if (composedRule.unlessSentToPeople)
			{
				if (doException)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextOr + " ");
				}

				data.Append(Resources.UI.Forms.ExceptWhenSentToAHref3 + createListOrKeyword(composedRule.unlessSentToPeopleData, Resources.UI.Forms.RuleTextPeople) + "</a><br>");
				doException = true;
			}

			if (composedRule.unlessWordsInBody)
			{
				if (doException)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextOr + " ");
				}

				data.Append(Resources.UI.Forms.ExceptWithAHrefWizardRule4 + createListOrKeyword(composedRule.unlessWordsInBodyData, Resources.UI.Forms.RuleTextWords) + Resources.UI.Forms.AFoundInBodyBr);
				doException = true;
			}

			if (composedRule.unlessWordsInSubjectOrBody)
			{
				if (doException)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextOr + " ");
				}

				data.Append(Resources.UI.Forms.ExceptWithAHrefWizardRule6 + createListOrKeyword(composedRule.unlessWordsInSubjectOrBodyData, Resources.UI.Forms.RuleTextWords) + Resources.UI.Forms.AFoundInBodyOrSubject);
				doException = true;
			}

			if (composedRule.unlessWordsInHeader)
			{
				if (doException)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextOr + " ");
				}

				data.Append(Resources.UI.Forms.ExceptWithAHrefWizardRule8 + createListOrKeyword(composedRule.unlessWordsInHeaderData, Resources.UI.Forms.RuleTextWords) + Resources.UI.Forms.AFoundInHeaderBr);
				doException = true;
			}

			if (composedRule.unlessWithSize)
			{
				if (doException)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextOr + " ");
				}

				data.Append(Resources.UI.Forms.ExceptWithAHrefWizardRule10);

				// Uses the same -1 sentinel as the condition size: both bounds must be set for the
				// range text to appear.
				if (composedRule.unlessWithSizeMin != -1 && composedRule.unlessWithSizeMax != -1)
				{
					data.Append(string.Format(Resources.UI.Forms.RuleTextSizeBetween, composedRule.unlessWithSizeMin, composedRule.unlessWithSizeMax));
				}
				else
				{
					data.Append(Resources.UI.Forms.SpecifiedSize2);
				}

				data.Append("</a><br>");
				doException = true;
			}

			if (composedRule.unlessHasAttachment)
			{
				if (doException)
				{
					data.Append(" " + Resources.UI.Forms.RuleTextOr + " ");
				}

				data.Append(Resources.UI.Forms.ExceptWhenTheMessageHas);
				doException = true;
			}
		}

		/// <summary>
		/// Quotes each entry, adds ", " after it, then removes the last two characters. For
		/// example, ["a","b"] becomes "'a', 'b', " and then "'a', 'b'". A null or empty list gives
		/// the keyword instead. The result is HTML-encoded, so the quotes come out as character
		/// references.
		/// </summary>
		private static string createListOrKeyword(string[] list, string keyword)
		{
			StringBuilder listOrKeyword;

			if (list != null && list.Length > 0)
			{
				listOrKeyword = new StringBuilder();

				foreach (string s in list)
				{
					listOrKeyword.AppendFormat("'{0}', ", s);
				}

				if (listOrKeyword.Length > 0)
				{
					listOrKeyword.Remove(listOrKeyword.Length - 2, 2);
				}

			}
			else
			{
				listOrKeyword = new StringBuilder(keyword);
			}

			return WebUtility.HtmlEncode(listOrKeyword.ToString());
		}

		/// <summary>
		/// Joins the classifications' display names with ", " without quotes; a null or empty array
		/// gives the keyword. The result is HTML-encoded.
		/// </summary>
		private static string createListOrKeyword(MailClassification[] list, string keyword)
		{
			string listOrKeyword;

			if (list != null && list.Length > 0)
			{
				listOrKeyword = string.Join(", ", list.Select(c => c.GetDisplayName()));
			}
			else
			{
				listOrKeyword = keyword;
			}

			return WebUtility.HtmlEncode(listOrKeyword);
		}

		/// <summary>
		/// A counter rather than a flag, so load sections may nest and handlers stay muted until
		/// the outermost endLoad.
		/// </summary>
		protected void beginLoad()
		{
			this.loadingRule++;
		}

		protected void endLoad()
		{
			this.loadingRule--;
		}

		/// <summary>
		/// Clears every item and then selects the one for each flag that is set. It must run inside
		/// beginLoad and endLoad, since otherwise each clear fires condition_SelectedChanged and
		/// resets the flag before it is read. GetRequiredItem throws InvalidOperationException when
		/// a flag is set but the account's options do not include that condition.
		/// </summary>
		private void refreshConditionsListView()
		{
			foreach (UIItem<RuleCondition> item in this.listCondition)
			{
				item.Selected = false;
			}

			if (this.composedRule.wordsInSubject)
			{
				this.listCondition.GetRequiredItem(RuleCondition.WordsInSubject).Selected = true;
			}

			if (this.composedRule.fromPeople)
			{
				this.listCondition.GetRequiredItem(RuleCondition.FromPeople).Selected = true;
			}

			if (this.composedRule.usingAccount)
			{
				this.listCondition.GetRequiredItem(RuleCondition.UsingAccount).Selected = true;
			}

			if (this.composedRule.sentOnlyToMe)
			{
				this.listCondition.GetRequiredItem(RuleCondition.SentOnlyToMe).Selected = true;
			}

			if (this.composedRule.meInTo)
			{
				this.listCondition.GetRequiredItem(RuleCondition.MeInTo).Selected = true;
			}

			if (this.composedRule.meInCc)
			{
				this.listCondition.GetRequiredItem(RuleCondition.MeInCc).Selected = true;
			}

			if (this.composedRule.meInToOrCc)
			{
				this.listCondition.GetRequiredItem(RuleCondition.MeInToOrCc).Selected = true;
			}

			if (this.composedRule.meNotInTo)
			{
				this.listCondition.GetRequiredItem(RuleCondition.MeNotInTo).Selected = true;
			}

			if (this.composedRule.sentToPeople)
			{
				this.listCondition.GetRequiredItem(RuleCondition.SentToPeople).Selected = true;
			}

			if (this.composedRule.wordsInBody)
			{
				this.listCondition.GetRequiredItem(RuleCondition.WordsInBody).Selected = true;
			}

			if (this.composedRule.wordsInSubjectOrBody)
			{
				this.listCondition.GetRequiredItem(RuleCondition.WordsInSubjectOrBody).Selected = true;
			}

			if (this.composedRule.wordsInHeader)
			{
				this.listCondition.GetRequiredItem(RuleCondition.WordsInHeader).Selected = true;
			}

			if (this.composedRule.withSize)
			{
				this.listCondition.GetRequiredItem(RuleCondition.WithSize).Selected = true;
			}

			if (this.composedRule.hasAttachment)
			{
				this.listCondition.GetRequiredItem(RuleCondition.HasAttachment).Selected = true;
			}

			if (this.composedRule.fromMemberOfGroup)
			{
				this.listCondition.GetRequiredItem(RuleCondition.FromMemberOfGroup).Selected = true;
			}

			if (this.composedRule.toMemberOfGroup)
			{
				this.listCondition.GetRequiredItem(RuleCondition.ToMemberOfGroup).Selected = true;
			}

			if (this.composedRule.hasCategory)
			{
				this.listCondition.GetRequiredItem(RuleCondition.HasCategory).Selected = true;
			}

			if (this.composedRule.hasClassification)
			{
				this.listCondition.GetRequiredItem(RuleCondition.HasClassification).Selected = true;
			}

			if (this.composedRule.isInvitation)
			{
				this.listCondition.GetRequiredItem(RuleCondition.IsInvitation).Selected = true;
			}

			if (this.composedRule.isImportant)
			{
				this.listCondition.GetRequiredItem(RuleCondition.IsImportant).Selected = true;
			}

			if (this.composedRule.isLowImportance)
			{
				this.listCondition.GetRequiredItem(RuleCondition.IsLowImportance).Selected = true;
			}
		}

		/// <summary>
		/// Mirrors refreshConditionsListView for actions: it needs the same loading guard, and it
		/// throws when a set flag has no matching item in the account's action list.
		/// </summary>
		private void refreshActionsListView()
		{
			foreach (UIItem<RuleAction> item in this.listAction)
			{
				item.Selected = false;
			}

			if (this.composedRule.moveToFolder)
			{
				this.listAction.GetRequiredItem(RuleAction.MoveToFolder).Selected = true;
			}

			if (this.composedRule.moveCopyToFolder)
			{
				this.listAction.GetRequiredItem(RuleAction.MoveCopyToFolder).Selected = true;
			}

			if (this.composedRule.deleteMail)
			{
				this.listAction.GetRequiredItem(RuleAction.DeleteMail).Selected = true;
			}

			if (this.composedRule.permanentlyDeleteMail)
			{
				this.listAction.GetRequiredItem(RuleAction.PermanentlyDeleteMail).Selected = true;
			}

			if (this.composedRule.archive)
			{
				this.listAction.GetRequiredItem(RuleAction.Archive).Selected = true;
			}

			if (this.composedRule.moveToJunk)
			{
				this.listAction.GetRequiredItem(RuleAction.MoveToJunk).Selected = true;
			}

			if (this.composedRule.forwardToPeople)
			{
				this.listAction.GetRequiredItem(RuleAction.ForwardToPeople).Selected = true;
			}

			if (this.composedRule.forwardToPeopleAsAttachment)
			{
				this.listAction.GetRequiredItem(RuleAction.ForwardToPeopleAsAttachment).Selected = true;
			}

			if (this.composedRule.markAsRead)
			{
				this.listAction.GetRequiredItem(RuleAction.MarkAsRead).Selected = true;
			}

			if (this.composedRule.terminateProcessing)
			{
				this.listAction.GetRequiredItem(RuleAction.TerminateProcessing).Selected = true;
			}

			if (this.composedRule.addCategories)
			{
				this.listAction.GetRequiredItem(RuleAction.AddCategories).Selected = true;
			}

			if (this.composedRule.removeCategories)
			{
				this.listAction.GetRequiredItem(RuleAction.RemoveCategories).Selected = true;
			}

			if (this.composedRule.hideCategories)
			{
				this.listAction.GetRequiredItem(RuleAction.HideCategories).Selected = true;
			}

			if (this.composedRule.addNote)
			{
				this.listAction.GetRequiredItem(RuleAction.AddNote).Selected = true;
			}

			if (this.composedRule.reply)
			{
				this.listAction.GetRequiredItem(RuleAction.Reply).Selected = true;
			}

			if (this.composedRule.skipNotification)
			{
				this.listAction.GetRequiredItem(RuleAction.SkipNotification).Selected = true;
			}

			if (this.composedRule.expandFolder)
			{
				this.listAction.GetRequiredItem(RuleAction.ExpandFolder).Selected = true;
			}

			if (this.composedRule.markAsFlagged)
			{
				this.listAction.GetRequiredItem(RuleAction.MarkAsFlagged).Selected = true;
			}

			if (this.composedRule.playSound)
			{
				this.listAction.GetRequiredItem(RuleAction.PlayASound).Selected = true;
			}

			if (this.composedRule.prefixSubject)
			{
				this.listAction.GetRequiredItem(RuleAction.PrefixSubject).Selected = true;
			}

			if (this.composedRule.postfixSubject)
			{
				this.listAction.GetRequiredItem(RuleAction.PostifxSubject).Selected = true;
			}
		}

		/// <summary>
		/// Mirrors refreshConditionsListView for exceptions. When the account offers no exceptions,
		/// the list is empty and any set exception flag makes GetRequiredItem throw.
		/// </summary>
		private void refreshExceptionsListView()
		{
			foreach (UIItem<RuleException> item in this.listException)
			{
				item.Selected = false;
			}

			if (this.composedRule.unlessWordsInSubject)
			{
				this.listException.GetRequiredItem(RuleException.UnlessWordsInSubject).Selected = true;
			}

			if (this.composedRule.unlessFromPeople)
			{
				this.listException.GetRequiredItem(RuleException.UnlessFromPeople).Selected = true;
			}

			if (this.composedRule.unlessSentOnlyToMe)
			{
				this.listException.GetRequiredItem(RuleException.UnlessSentOnlyToMe).Selected = true;
			}

			if (this.composedRule.unlessMeInTo)
			{
				this.listException.GetRequiredItem(RuleException.UnlessMeInTo).Selected = true;
			}

			if (this.composedRule.unlessMeInCc)
			{
				this.listException.GetRequiredItem(RuleException.UnlessMeInCc).Selected = true;
			}

			if (this.composedRule.unlessMeInToOrCc)
			{
				this.listException.GetRequiredItem(RuleException.UnlessMeInToOrCc).Selected = true;
			}

			if (this.composedRule.unlessMeNotInTo)
			{
				this.listException.GetRequiredItem(RuleException.UnlessMeNotInTo).Selected = true;
			}

			if (this.composedRule.unlessSentToPeople)
			{
				this.listException.GetRequiredItem(RuleException.UnlessSentToPeople).Selected = true;
			}

			if (this.composedRule.unlessWordsInBody)
			{
				this.listException.GetRequiredItem(RuleException.UnlessWordsInBody).Selected = true;
			}

			if (this.composedRule.unlessWordsInSubjectOrBody)
			{
				this.listException.GetRequiredItem(RuleException.UnlessWordsInSubjectOrBody).Selected = true;
			}

			if (this.composedRule.unlessWordsInHeader)
			{
				this.listException.GetRequiredItem(RuleException.UnlessWordsInHeader).Selected = true;
			}

			if (this.composedRule.unlessWithSize)
			{
				this.listException.GetRequiredItem(RuleException.UnlessWithSize).Selected = true;
			}

			if (this.composedRule.unlessHasAttachment)
			{
				this.listException.GetRequiredItem(RuleException.UnlessHasAttachment).Selected = true;
			}
		}

		private void refreshOtherInformation()
		{
			// Writing these controls fires their change handlers, which the loading guard mutes
			// when this runs inside a load section.
			this.text_Finish_Name.Text = this.composedRule.name;
			this.check_Finish_EnableRule.Checked = this.composedRule.active;
		}

		private void dataGrid_Templates_Templates_FocusedIndexChanged(object sender, EventArgs e)
		{
			// Ignores the focus change that restoring the previous template causes further down.
			if (this.changingDataGridIndex)
			{
				return;
			}

			UIItem<RuleTemplate> selectedTemplate = this.dataGrid_Templates_Templates.FocusedItem as UIItem<RuleTemplate>;

			if (selectedTemplate != null)
			{
				// A template starts a new UIRule, so the user is asked first when data has already
				// been entered. A refusal restores the previous template below.
				if (!this.composedRule.dataEntered || MessageBox.Show(this, Resources.UI.Forms.ChangingTemplateWillCause, Resources.UI.Forms.TemplateChange, MessageBoxButtons.YesNo) == DialogResult.Yes)
				{
					this.beginLoad();
					this.composedRule = new UIRule();

					switch (selectedTemplate.Name)
					{
						case RuleTemplate.FromToFolder:
							this.composedRule.fromPeople = true;
							this.composedRule.moveToFolder = true;
							break;

						case RuleTemplate.InSubjectToFolder:
							this.composedRule.wordsInSubject = true;
							this.composedRule.moveToFolder = true;
							break;

						case RuleTemplate.InBodyToFolder:
							this.composedRule.wordsInBody = true;
							this.composedRule.moveToFolder = true;
							break;

						case RuleTemplate.InSubjectOrBodyToFolder:
							this.composedRule.wordsInSubjectOrBody = true;
							this.composedRule.moveToFolder = true;
							break;

						case RuleTemplate.SpamToSpam:
							this.composedRule.wordsInHeader = true;
							// The spam template looks for either header string and moves to the
							// default local account's spam folder. If that account has no spam
							// folder, the path is empty and checkActionsData reports the move
							// action as incomplete when the user finishes.
							this.composedRule.wordsInHeaderData = ["X-Spam-Status: Yes", "X-Spam: yes"];
							this.composedRule.moveToFolder = true;
							this.composedRule.moveToFolderData = Program.AccountManager.DefaultLocalAccount.GetSpecialFolderPath(SpecialFolderType.Spam) ?? string.Empty;
							this.composedRule.name = Resources.UI.Forms.SpamFilter;
							break;

						case RuleTemplate.SetCategoryFrom:
							this.composedRule.fromPeople = true;
							this.composedRule.addCategories = true;
							break;

						case RuleTemplate.CustomReceive:
							this.composedRule.invocation = RuleInvocation.OnReceive;
							break;

						case RuleTemplate.CustomSend:
							this.composedRule.invocation = RuleInvocation.OnSend;
							// Send rules explicitly drop the classification condition, since
							// classification is rendered and offered only for receive rules.
							this.composedRule.hasClassification = false;
							break;
					}

					// The condition list is adjusted before the refresh, so the items that the
					// refresh looks up match the new rule's invocation and the feature state.
					if (this.composedRule.invocation == RuleInvocation.OnReceive)
					{
						if (this.ClassificationEnabled)
						{
							this.AddClassificationConditionToList();
						}
						else
						{
							this.RemoveClassificationConditionFromList();
						}
					}
					else
					{
						this.RemoveClassificationConditionFromList();
					}

					this.refreshConditionsListView();
					this.refreshActionsListView();
					this.refreshExceptionsListView();
					this.refreshOtherInformation();

					this.PreviewRule();
					this.endLoad();

					// Recorded only after a template has been applied, so a later refusal returns
					// to this one.
					this.lastFocusedIndex = this.dataGrid_Templates_Templates.FocusedIndex;
				}
				else
				{
					this.changingDataGridIndex = true;

					// Restores the previous selection and focus while changingDataGridIndex is
					// set, so the focus change does not start this handler again.
					this.dataGrid_Templates_Templates.SelectedItems = new List<object>()
					{
						this.listTemplate[this.lastFocusedIndex]
					};

					this.dataGrid_Templates_Templates.FocusedIndex = this.lastFocusedIndex;

					this.changingDataGridIndex = false;
				}
			}
		}

		private void dataGrid_Templates_Templates_CellDoubleClicked(object sender, DataGridCellClickedEventArgs e)
		{
			// Double-clicking a template moves to the next page.
			this.wizard1.Next();
		}

		private void condition_SelectedChanged(object sender, EventArgs e)
		{
			if (this.loadingRule > 0)
			{
				return;
			}

			UIItem<RuleCondition> condition = (UIItem<RuleCondition>)sender;

			// Maps the ticked or cleared item to its flag on composedRule. Enum values with no
			// case leave the rule unchanged, but the preview is still rebuilt.
			switch (condition.Name)
			{
				case RuleCondition.WordsInSubject:
					this.composedRule.wordsInSubject = condition.Selected;
					break;

				case RuleCondition.FromPeople:
					this.composedRule.fromPeople = condition.Selected;
					break;

				case RuleCondition.UsingAccount:
					this.composedRule.usingAccount = condition.Selected;
					break;

				case RuleCondition.SentOnlyToMe:
					this.composedRule.sentOnlyToMe = condition.Selected;
					break;

				case RuleCondition.MeInTo:
					this.composedRule.meInTo = condition.Selected;
					break;

				case RuleCondition.MeInCc:
					this.composedRule.meInCc = condition.Selected;
					break;

				case RuleCondition.MeInToOrCc:
					this.composedRule.meInToOrCc = condition.Selected;
					break;

				case RuleCondition.MeNotInTo:
					this.composedRule.meNotInTo = condition.Selected;
					break;

				case RuleCondition.SentToPeople:
					this.composedRule.sentToPeople = condition.Selected;
					break;

				case RuleCondition.WordsInBody:
					this.composedRule.wordsInBody = condition.Selected;
					break;

				case RuleCondition.WordsInSubjectOrBody:
					this.composedRule.wordsInSubjectOrBody = condition.Selected;
					break;

				case RuleCondition.WordsInHeader:
					this.composedRule.wordsInHeader = condition.Selected;
					break;

				case RuleCondition.WithSize:
					this.composedRule.withSize = condition.Selected;
					break;

				case RuleCondition.HasAttachment:
					this.composedRule.hasAttachment = condition.Selected;
					break;

				case RuleCondition.FromMemberOfGroup:
					this.composedRule.fromMemberOfGroup = condition.Selected;
					break;

				case RuleCondition.ToMemberOfGroup:
					this.composedRule.toMemberOfGroup = condition.Selected;
					break;

				case RuleCondition.HasCategory:
					this.composedRule.hasCategory = condition.Selected;
					break;

				case RuleCondition.HasClassification:
					this.composedRule.hasClassification = condition.Selected;
					break;

				case RuleCondition.IsInvitation:
					this.composedRule.isInvitation = condition.Selected;
					break;

				case RuleCondition.IsImportant:
					this.composedRule.isImportant = condition.Selected;
					break;

				case RuleCondition.IsLowImportance:
					this.composedRule.isLowImportance = condition.Selected;
					break;
			}

			this.PreviewRule();
		}

		private void action_SelectedChanged(object sender, EventArgs e)
		{
			if (this.loadingRule > 0)
			{
				return;
			}

			UIItem<RuleAction> action = (UIItem<RuleAction>)sender;

			// Gdata accepts only one of "move" and "copy". If one is already set and the user
			// ticks the other, a warning is shown and the tick is undone. Undoing it runs this
			// handler again with Selected false, which passes this check and stores false.
			if (this.account is GdataSettingsAccount && action.Selected && ((this.composedRule.moveToFolder && action.Name == RuleAction.MoveCopyToFolder) || (this.composedRule.moveCopyToFolder && action.Name == RuleAction.MoveToFolder)))
			{
				MessageBox.Show(this, string.Format(Resources.UI.Forms.RuleOnlyOneOfTheOptionsCanBeSelected, this.listAction[RuleAction.MoveToFolder].DisplayName + ", " + this.listAction[RuleAction.MoveCopyToFolder].DisplayName), Resources.UI.Forms.CannotSaveRule, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				action.Selected = false;
				return;
			}

			switch (action.Name)
			{
				case RuleAction.MoveToFolder:
					this.composedRule.moveToFolder = action.Selected;
					break;

				case RuleAction.MoveCopyToFolder:
					this.composedRule.moveCopyToFolder = action.Selected;
					break;

				case RuleAction.DeleteMail:
					this.composedRule.deleteMail = action.Selected;
					break;

				case RuleAction.PermanentlyDeleteMail:
					this.composedRule.permanentlyDeleteMail = action.Selected;
					break;

				case RuleAction.Archive:
					this.composedRule.archive = action.Selected;
					break;

				case RuleAction.MoveToJunk:
					this.composedRule.moveToJunk = action.Selected;
					break;

				case RuleAction.ForwardToPeople:
					this.composedRule.forwardToPeople = action.Selected;
					break;

				case RuleAction.ForwardToPeopleAsAttachment:
					this.composedRule.forwardToPeopleAsAttachment = action.Selected;
					break;

				case RuleAction.MarkAsRead:
					this.composedRule.markAsRead = action.Selected;
					break;

				case RuleAction.TerminateProcessing:
					this.composedRule.terminateProcessing = action.Selected;
					break;

				case RuleAction.AddCategories:
					this.composedRule.addCategories = action.Selected;
					break;

				case RuleAction.RemoveCategories:
					this.composedRule.removeCategories = action.Selected;
					break;

				case RuleAction.HideCategories:
					this.composedRule.hideCategories = action.Selected;
					break;

				case RuleAction.AddNote:
					this.composedRule.addNote = action.Selected;
					break;

				case RuleAction.Reply:
					this.composedRule.reply = action.Selected;
					break;

				case RuleAction.SkipNotification:
					this.composedRule.skipNotification = action.Selected;
					break;

				case RuleAction.ExpandFolder:
					this.composedRule.expandFolder = action.Selected;
					break;

				case RuleAction.MarkAsFlagged:
					this.composedRule.markAsFlagged = action.Selected;
					break;

				case RuleAction.PlayASound:
					this.composedRule.playSound = action.Selected;
					break;

				case RuleAction.PrefixSubject:
					this.composedRule.prefixSubject = action.Selected;
					break;

				case RuleAction.PostifxSubject:
					this.composedRule.postfixSubject = action.Selected;
					break;
			}

			this.PreviewRule();
		}

		private void exception_SelectedChanged(object sender, EventArgs e)
		{
			if (this.loadingRule > 0)
			{
				return;
			}

			UIItem<RuleException> exception = (UIItem<RuleException>)sender;

			switch (exception.Name)
			{
				case RuleException.UnlessWordsInSubject:
					this.composedRule.unlessWordsInSubject = exception.Selected;
					break;

				case RuleException.UnlessFromPeople:
					this.composedRule.unlessFromPeople = exception.Selected;
					break;

				case RuleException.UnlessSentOnlyToMe:
					this.composedRule.unlessSentOnlyToMe = exception.Selected;
					break;

				case RuleException.UnlessMeInTo:
					this.composedRule.unlessMeInTo = exception.Selected;
					break;

				case RuleException.UnlessMeInCc:
					this.composedRule.unlessMeInCc = exception.Selected;
					break;

				case RuleException.UnlessMeInToOrCc:
					this.composedRule.unlessMeInToOrCc = exception.Selected;
					break;

				case RuleException.UnlessMeNotInTo:
					this.composedRule.unlessMeNotInTo = exception.Selected;
					break;

				case RuleException.UnlessSentToPeople:
					this.composedRule.unlessSentToPeople = exception.Selected;
					break;

				case RuleException.UnlessWordsInBody:
					this.composedRule.unlessWordsInBody = exception.Selected;
					break;

				case RuleException.UnlessWordsInSubjectOrBody:
					this.composedRule.unlessWordsInSubjectOrBody = exception.Selected;
					break;

				case RuleException.UnlessWordsInHeader:
					this.composedRule.unlessWordsInHeader = exception.Selected;
					break;

				case RuleException.UnlessWithSize:
					this.composedRule.unlessWithSize = exception.Selected;
					break;

				case RuleException.UnlessHasAttachment:
					this.composedRule.unlessHasAttachment = exception.Selected;
					break;
			}

			this.PreviewRule();
		}

		private void tbName_TextChanged(object sender, EventArgs e)
		{
			if (this.loadingRule > 0)
			{
				return;
			}

			// Any typed name stops automatic renaming, because canUpdateName is cleared.
			this.composedRule.name = this.text_Finish_Name.Text;

			this.canUpdateName = false;
		}

		private void chbActive_CheckedChanged(object sender, EventArgs e)
		{
			if (this.loadingRule > 0)
			{
				return;
			}

			this.composedRule.active = this.check_Finish_EnableRule.Checked;
		}

		/// <summary>
		/// Returns the first ticked condition, in a fixed order, whose required data is missing, or
		/// null when all are complete. Lists need at least one entry, the size needs both bounds
		/// other than -1, and the account needs a non-null id. Conditions without data, such as
		/// MeInTo, are not checked here.
		/// </summary>
		private UIItem<RuleCondition> checkConditionsData()
		{
			if (this.composedRule.wordsInSubject)
			{
				if (this.composedRule.wordsInSubjectData == null || this.composedRule.wordsInSubjectData.Length == 0)
				{
					return this.listCondition[RuleCondition.WordsInSubject];
				}
			}

			if (this.composedRule.fromPeople)
			{
				if (this.composedRule.fromPeopleData == null || this.composedRule.fromPeopleData.Length == 0)
				{
					return this.listCondition[RuleCondition.FromPeople];
				}
			}

			if (this.composedRule.usingAccount)
			{
				if (this.composedRule.usingAccountData == null)
				{
					return this.listCondition[RuleCondition.UsingAccount];
				}
			}

			if (this.composedRule.sentToPeople)
			{
				if (this.composedRule.sentToPeopleData == null || this.composedRule.sentToPeopleData.Length == 0)
				{
					return this.listCondition[RuleCondition.SentToPeople];
				}
			}

			if (this.composedRule.wordsInBody)
			{
				if (this.composedRule.wordsInBodyData == null || this.composedRule.wordsInBodyData.Length == 0)
				{
					return this.listCondition[RuleCondition.WordsInBody];
				}
			}

			if (this.composedRule.wordsInSubjectOrBody)
			{
				if (this.composedRule.wordsInSubjectOrBodyData == null || this.composedRule.wordsInSubjectOrBodyData.Length == 0)
				{
					return this.listCondition[RuleCondition.WordsInSubjectOrBody];
				}
			}

			if (this.composedRule.wordsInHeader)
			{
				if (this.composedRule.wordsInHeaderData == null || this.composedRule.wordsInHeaderData.Length == 0)
				{
					return this.listCondition[RuleCondition.WordsInHeader];
				}
			}

			if (this.composedRule.withSize)
			{
				if (this.composedRule.withSizeMax == -1 || this.composedRule.withSizeMin == -1)
				{
					return this.listCondition[RuleCondition.WithSize];
				}
			}

			if (this.composedRule.fromMemberOfGroup)
			{
				if (this.composedRule.fromMemberOfGroupData == null || this.composedRule.fromMemberOfGroupData.Length == 0)
				{
					return this.listCondition[RuleCondition.FromMemberOfGroup];
				}
			}

			if (this.composedRule.toMemberOfGroup)
			{
				if (this.composedRule.toMemberOfGroupData == null || this.composedRule.toMemberOfGroupData.Length == 0)
				{
					return this.listCondition[RuleCondition.ToMemberOfGroup];
				}
			}

			return null;
		}

		private UIItem<RuleAction> checkActionsData()
		{
			// Folder paths are tested with IsNullOrEmpty, so an empty path counts as missing; the
			// text-based actions further down only reject null, so an empty string passes.
			if (this.composedRule.moveToFolder)
			{
				if (string.IsNullOrEmpty(this.composedRule.moveToFolderData))
				{
					return this.listAction[RuleAction.MoveToFolder];
				}
			}

			if (this.composedRule.moveCopyToFolder)
			{
				if (string.IsNullOrEmpty(this.composedRule.moveCopyToFolderData))
				{
					return this.listAction[RuleAction.MoveCopyToFolder];
				}
			}

			if (this.composedRule.forwardToPeople)
			{
				if (this.composedRule.forwardToPeopleData == null || this.composedRule.forwardToPeopleData.Length == 0)
				{
					return this.listAction[RuleAction.ForwardToPeople];
				}
			}

			if (this.composedRule.forwardToPeopleAsAttachment)
			{
				if (this.composedRule.forwardToPeopleAsAttachmentData == null || this.composedRule.forwardToPeopleAsAttachmentData.Length == 0)
				{
					return this.listAction[RuleAction.ForwardToPeopleAsAttachment];
				}
			}

			if (this.composedRule.addCategories)
			{
				if (this.composedRule.addCategoriesData == null || this.composedRule.addCategoriesData.Length == 0)
				{
					return this.listAction[RuleAction.AddCategories];
				}
			}

			if (this.composedRule.removeCategories)
			{
				if (this.composedRule.removeCategoriesData == null || this.composedRule.removeCategoriesData.Length == 0)
				{
					return this.listAction[RuleAction.RemoveCategories];
				}
			}

			if (this.composedRule.hideCategories)
			{
				if (this.composedRule.hideCategoriesData == null || this.composedRule.hideCategoriesData.Length == 0)
				{
					return this.listAction[RuleAction.HideCategories];
				}
			}

			if (this.composedRule.addNote)
			{
				if (this.composedRule.addNoteData == null)
				{
					return this.listAction[RuleAction.AddNote];
				}
			}

			if (this.composedRule.reply)
			{
				if (this.composedRule.replyData == null)
				{
					return this.listAction[RuleAction.Reply];
				}
			}

			if (this.composedRule.playSound)
			{
				if (this.composedRule.playSoundData == null)
				{
					return this.listAction[RuleAction.PlayASound];
				}
			}

			if (this.composedRule.prefixSubject)
			{
				if (this.composedRule.prefixSubjectData == null)
				{
					return this.listAction[RuleAction.PrefixSubject];
				}
			}

			if (this.composedRule.postfixSubject)
			{
				if (this.composedRule.postfixSubjectData == null)
				{
					return this.listAction[RuleAction.PostifxSubject];
				}
			}

			return null;
		}

		/// <summary>
		/// True when at least one action flag is set. Whether that action has its data is checked
		/// separately in checkActionsData.
		/// </summary>
		private bool CheckAnyActionFilled()
		{
			return
				this.composedRule.moveToFolder ||
				this.composedRule.moveCopyToFolder ||
				this.composedRule.deleteMail ||
				this.composedRule.permanentlyDeleteMail ||
				this.composedRule.archive ||
				this.composedRule.moveToJunk ||
				this.composedRule.forwardToPeople ||
				this.composedRule.forwardToPeopleAsAttachment ||
				this.composedRule.markAsRead ||
				this.composedRule.terminateProcessing ||
				this.composedRule.addCategories ||
				this.composedRule.removeCategories ||
				this.composedRule.hideCategories ||
				this.composedRule.addNote ||
				this.composedRule.reply ||
				this.composedRule.skipNotification ||
				this.composedRule.expandFolder ||
				this.composedRule.markAsFlagged ||
				this.composedRule.playSound ||
				this.composedRule.prefixSubject ||
				this.composedRule.postfixSubject;
		}

		/// <summary>
		/// Same rules as checkConditionsData, applied to exceptions. Only list-based exceptions and
		/// the size are checked.
		/// </summary>
		private UIItem<RuleException> checkExceptionsData()
		{
			if (this.composedRule.unlessWordsInSubject)
			{
				if (this.composedRule.unlessWordsInSubjectData == null || this.composedRule.unlessWordsInSubjectData.Length == 0)
				{
					return this.listException[RuleException.UnlessWordsInSubject];
				}
			}

			if (this.composedRule.unlessFromPeople)
			{
				if (this.composedRule.unlessFromPeopleData == null || this.composedRule.unlessFromPeopleData.Length == 0)
				{
					return this.listException[RuleException.UnlessFromPeople];
				}
			}

			if (this.composedRule.unlessSentToPeople)
			{
				if (this.composedRule.unlessSentToPeopleData == null || this.composedRule.unlessSentToPeopleData.Length == 0)
				{
					return this.listException[RuleException.UnlessSentToPeople];
				}
			}

			if (this.composedRule.unlessWordsInBody)
			{
				if (this.composedRule.unlessWordsInBodyData == null || this.composedRule.unlessWordsInBodyData.Length == 0)
				{
					return this.listException[RuleException.UnlessWordsInBody];
				}
			}

			if (this.composedRule.unlessWordsInSubjectOrBody)
			{
				if (this.composedRule.unlessWordsInSubjectOrBodyData == null || this.composedRule.unlessWordsInSubjectOrBodyData.Length == 0)
				{
					return this.listException[RuleException.UnlessWordsInSubjectOrBody];
				}
			}

			if (this.composedRule.unlessWordsInHeader)
			{
				if (this.composedRule.unlessWordsInHeaderData == null || this.composedRule.unlessWordsInHeaderData.Length == 0)
				{
					return this.listException[RuleException.UnlessWordsInHeader];
				}
			}

			if (this.composedRule.unlessWithSize)
			{
				if (this.composedRule.unlessWithSizeMax == -1 || this.composedRule.unlessWithSizeMin == -1)
				{
					return this.listException[RuleException.UnlessWithSize];
				}
			}

			return null;
		}

		private string CheckOtherInformation()
		{
			// The name is required only when the box is enabled. Exchange accounts also reject
			// names longer than 256 characters, so a name of 257 characters fails.
			if (this.text_Finish_Name.Enabled && string.IsNullOrEmpty(this.composedRule.name))
			{
				return Resources.UI.Forms.RuleErrorName;
			}

			if (account is ExchangeAccount && this.ComposedRule.name.Length > 256)
			{
				return Resources.UI.Forms.RuleErrorNameTooLong;
			}

			return null;
		}

		private void FillInDefaultName()
		{
			// Regenerates the name when it is empty or still automatic. Writing the text box fires
			// tbName_TextChanged, which clears canUpdateName, so the flag is saved in realCheck
			// and put back afterwards to keep the name automatic.
			if (string.IsNullOrEmpty(this.composedRule.name) || this.canUpdateName)
			{
				bool realCheck = this.canUpdateName;
				this.text_Finish_Name.Text = this.composedRule.name = this.BuildDefaultName();
				this.canUpdateName = realCheck;
			}
		}

		private void wizard1_CloseFromCancel(object sender, CancelEventArgs e)
		{
			// A discard prompt appears only when data has been entered; answering No cancels the
			// close.
			if (this.composedRule.dataEntered && MessageBox.Show(this, Resources.UI.Forms.ChangesMadeToThisRule, Resources.UI.Forms.DiscardChanges, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
			{
				e.Cancel = true;
			}
		}

		private void wizard1_CloseFromFinish(object sender, CancelEventArgs e)
		{
			// Checks run in this order: condition data, action data, at least one action,
			// exception data, then name. The first failure shows a warning, opens the page
			// concerned, focuses the item where there is one, and cancels the close.
			UIItem<RuleCondition> conditionItem = this.checkConditionsData();

			if (conditionItem != null)
			{
				MessageBox.Show(this, string.Format(Resources.UI.Forms.ARequiredValueForTheRule, conditionItem.DisplayName), Resources.UI.Forms.CannotSaveRule, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				this.wizard1.ActivatePage(this.pageConditions, true);
				this.dataGrid_Conditions_Conditions.FocusedItem = conditionItem;
				e.Cancel = true;
				return;
			}

			UIItem<RuleAction> actionItem = this.checkActionsData();

			if (actionItem != null)
			{
				MessageBox.Show(this, string.Format(Resources.UI.Forms.ARequiredValueForTheRule2, actionItem.DisplayName), Resources.UI.Forms.CannotSaveRule, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				this.wizard1.ActivatePage(this.pageActions, true);
				this.dataGrid_Actions_Actions.FocusedItem = actionItem;
				e.Cancel = true;
				return;
			}

			if (!this.CheckAnyActionFilled())
			{
				MessageBox.Show(this, Resources.UI.Forms.FormRuleManagerErrorRuleHasNoAction, Resources.UI.Forms.CannotSaveRule, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				this.wizard1.ActivatePage(this.pageActions, true);
				e.Cancel = true;
				return;
			}

			UIItem<RuleException> exceptionItem = this.checkExceptionsData();

			if (exceptionItem != null)
			{
				MessageBox.Show(this, string.Format(Resources.UI.Forms.ARequiredValueForTheRule3, exceptionItem.DisplayName), Resources.UI.Forms.CannotSaveRule, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				this.wizard1.ActivatePage(this.pageExceptions, true);
				this.dataGrid_Exceptions_Exceptions.FocusedItem = exceptionItem;
				e.Cancel = true;
				return;
			}

		// Every page shows Finish, so a rule finished before reaching the last page gets its
		// default name filled in here, before the name check.
		if (this.wizard1.Page != this.pageFinish)
			{
				this.FillInDefaultName();
			}

			string otherInfo = this.CheckOtherInformation();

			if (otherInfo != null)
			{
				MessageBox.Show(this, string.Format(Resources.UI.Forms.ARequiredRuleInformation, otherInfo), Resources.UI.Forms.CannotSaveRule, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				this.wizard1.ActivatePage(this.pageFinish, true);

				if (otherInfo.Equals(Resources.UI.Forms.RuleErrorName))
				{
					this.text_Finish_Name.Focus();
				}

				e.Cancel = true;
				return;
			}

			if (this.account != null)
			{
				// A null result means the converter has already warned the user, so the close is
				// cancelled and the wizard stays open for correction.
				IRule serverRule = ConvertComposedRuleToServerRule(this, this.rule, this.composedRule, this.account);

				if (serverRule == null)
				{
					e.Cancel = true;
					return;
				}

				// Name and active state are copied after conversion, because the converters below
				// do not set them.
				serverRule.Name = this.composedRule.name;
				serverRule.Active = this.composedRule.active;

				// Captured on the UI thread before the operation starts, because the callback
				// below runs on whatever thread the long operation uses and Close and the warning
				// must be posted back here. If there is no current context, a successful save does
				// not close the form and a failed one shows no warning.
				var uiContext = SynchronizationContext.Current;

				Program.LongOperationService.InitOperation(Resources.UI.Forms.SaveRule, cancellationToken =>
				{
					CompletionEventArgs args = this.account.SetRule(serverRule, cancellationToken);

					// Only a completed operation closes the form. Otherwise the message shown is
					// the exception text if there is one, then "cancelled" for an aborted
					// operation, and an unknown-error text otherwise.
					if (args.CompletionStatus == CompletionStatus.RanToCompletion)
					{
						uiContext?.Post(a =>
						{
							this.Close();

						}, null);
					}
					else
					{
						uiContext?.Post(a => MessageBox.Show(this,
							args.Exception?.Message ??
								(args.CompletionStatus == CompletionStatus.Aborted ? Resources.UI.Forms.Cancelled : Resources.UI.Forms.UnknownError),
							Resources.UI.Forms.CannotSaveRule,
							MessageBoxButtons.OK,
							MessageBoxIcon.Warning), null);
					}
				});

				e.Cancel = true; // will be closed by the long operation
				return;
			}
			else
			{
				// An existing local rule is updated in place and retyped as a filter rule. It
				// stores both the serialized composer data, which is read when the rule is edited
				// again, and the generated Sieve code with its version. The close is not
				// cancelled, so the form closes.
				if (this.rule is LocalRule localRule)
				{
					localRule.Name = this.composedRule.name;
					localRule.Active = this.composedRule.active;
					localRule.Invocation = this.composedRule.invocation;
					// A ticked account condition scopes the rule to that account id; otherwise the
					// rule covers all accounts and the id is null.
					localRule.Scope = this.composedRule.usingAccount ? RuleScope.SpecifiedAccount : RuleScope.AllAccounts;
					localRule.AccountId = this.composedRule.usingAccount ? this.composedRule.usingAccountData : null;
					localRule.Type = RuleType.FilterRule;
					localRule.ComposeRuleXml = this.composedRule.Serialize();
					localRule.SetSieveCode(this.composedRule.ToSieve(SieveConversionOptions.NoSpam), UIRule.SieveCodeVersion);
				}
				else
				{
					Program.MailFilterManager.UserRules.CreateRule(this.composedRule.name, this.composedRule.active, this.composedRule.invocation, this.composedRule.ToSieve(SieveConversionOptions.NoSpam), this.composedRule.usingAccount ? RuleScope.SpecifiedAccount : RuleScope.AllAccounts, this.composedRule.usingAccount ? this.composedRule.usingAccountData : null, RuleType.FilterRule, this.composedRule.Serialize(), UIRule.SieveCodeVersion);
				}
			}
		}

		public static IRule ConvertComposedRuleToServerRule(UIRule composedRule, IServerRulesAccount account)
		{
			// Public entry point for callers outside the wizard. With no owner and no original
			// rule it always builds a new server rule, and its warnings have no owner window.
			return wizardRule.ConvertComposedRuleToServerRule(null, null, composedRule, account);
		}

		private static IRule ConvertComposedRuleToServerRule(IWin32Window owner, IRule originalRule, UIRule composedRule, IServerRulesAccount account)
		{
			// For Exchange, the two argument errors raised during conversion become warnings and a
			// null result. The match works because nameof(composedRule.moveToFolder) yields
			// "moveToFolder". UnsupportedConversionException is not caught and reaches the caller.
			if (account is ExchangeAccount)
			{
				try
				{
					return GetExchangeRuleFromComposedRule(originalRule, composedRule, account);
				}
				catch (ArgumentNullException ex) when (ex.ParamName is "moveToFolder" or "moveCopyToFolder")
				{
					MessageBox.Show(owner, Resources.UI.Forms.FolderHasBeenDeleted, Resources.UI.Forms.CannotSaveRule, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return null;
				}
				catch (ArgumentException ex) when (ex.ParamName == "ewsAddressMix")
				{
					MessageBox.Show(owner, Resources.UI.Forms.EwsCannotMixContainsAndExact, Resources.UI.Forms.UnsupportedFeature, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return null;
				}
			}
			else if (account is GdataSettingsAccount)
			{
				return GetGdataRuleFromComposedRule(originalRule, composedRule, account);
			}
			else if (account is RalroVanAccount)
			{
				return GetRalroVanRuleFromComposedRule(originalRule, composedRule, account);
			}
			else if (account != null)
			{
				// For the remaining Sieve-based accounts the original rule object is updated in
				// place with the new Sieve code, or a new object is created when there is none.
				// Only ZaltaVex is handled, and any other account type throws.
				IRule serverRule = originalRule;
				string sieveCode = composedRule.ToSieve(account.SieveConversionOptions);

				if (serverRule == null)
				{
					// A new ZaltaVex rule is built from the generated code; any other Sieve
					// account type throws ArgumentOutOfRangeException.
					switch (account)
					{
						case ZaltaVexSettingsAccount:
							return new ZaltaVexSieveServerRule(account, sieveCode);
						default:
							throw new ArgumentOutOfRangeException($"Unsupported account");
					}
				}
				else
				{
					switch (serverRule)
					{
						case ZaltaVexSieveServerRule ruleServer:
							ruleServer.SieveCode = sieveCode;
							break;
						default:
							throw new ArgumentOutOfRangeException($"Unsupported account");
					}
				}

				return serverRule;
			}
			else
			{
				throw new ArgumentOutOfRangeException("Unsupported account");
			}
		}

		private static IRule GetExchangeRuleFromComposedRule(IRule originalRule, UIRule composedRule, IServerRulesAccount account)
		{
			// Any flag that this conversion does not map makes it throw
			// UnsupportedConversionException carrying the serialized rule, so nothing is partly
			// converted.
			if (composedRule.usingAccount || composedRule.fromMemberOfGroup || composedRule.toMemberOfGroup || composedRule.wordsInHeader || composedRule.hasCategory || composedRule.hasClassification || composedRule.isInvitation || composedRule.isImportant || composedRule.isLowImportance || composedRule.archive || composedRule.moveToJunk || composedRule.addNote || composedRule.reply || composedRule.removeCategories || composedRule.hideCategories || composedRule.unlessWordsInHeader || composedRule.skipNotification || composedRule.expandFolder || composedRule.playSound || composedRule.prefixSubject || composedRule.postfixSubject)
			{
				throw new UnsupportedConversionException(composedRule.Serialize());
			}

			var rule = new Rule();

			// Id and priority are copied from the original Exchange rule, so saving replaces that
			// rule rather than adding a new one.
			if (originalRule is ExchangeRule exchange)
			{
				rule.Id = exchange.ServerRule.Id;
				rule.Priority = exchange.ServerRule.Priority;
			}

			RulePredicates conditions = rule.Conditions;

			if (composedRule.fromPeople)
			{
				// Addresses go either to exact-address matches or to contained strings, depending
				// on their match type; AddAddressList throws on a mix.
				AddAddressList(composedRule.fromPeopleData, conditions.FromAddresses, conditions.ContainsSenderStrings);
			}

			if (composedRule.sentToPeople)
			{
				AddAddressList(composedRule.sentToPeopleData, conditions.SentToAddresses, conditions.ContainsRecipientStrings);
			}

			if (composedRule.wordsInSubject)
			{
				conditions.ContainsSubjectStrings.AddRange(composedRule.wordsInSubjectData);
			}

			if (composedRule.wordsInSubjectOrBody)
			{
				conditions.ContainsSubjectOrBodyStrings.AddRange(composedRule.wordsInSubjectOrBodyData);
			}

			if (composedRule.wordsInBody)
			{
				conditions.ContainsBodyStrings.AddRange(composedRule.wordsInBodyData);
			}

			if (composedRule.withSize)
			{
				conditions.WithinSizeRange.MinimumSize = composedRule.withSizeMin;
				conditions.WithinSizeRange.MaximumSize = composedRule.withSizeMax;
			}

			// These flags are assigned whatever their value, so a cleared flag is written as false
			// and does not keep a value from the server.
			conditions.SentToMe = composedRule.meInTo;
			conditions.SentCcMe = composedRule.meInCc;
			conditions.SentToOrCcMe = composedRule.meInToOrCc;
			conditions.NotSentToMe = composedRule.meNotInTo;
			conditions.SentOnlyToMe = composedRule.sentOnlyToMe;
			conditions.HasAttachments = composedRule.hasAttachment;

			RuleActions actions = rule.Actions;

			if (composedRule.moveToFolder)
			{
				Folder folder = Folder.GetFolder(composedRule.moveToFolderData);

				// A missing folder, or one without a server id, throws ArgumentNullException named
				// after the flag. ConvertComposedRuleToServerRule turns that into the
				// folder-deleted warning.
				if (folder == null || folder.dataObject.UniqueId == null)
				{
					throw new ArgumentNullException(nameof(composedRule.moveToFolder));
				}

				actions.MoveToFolder = new FolderId(folder.dataObject.UniqueId.ToString());
			}

			if (composedRule.moveCopyToFolder)
			{
				Folder folder = Folder.GetFolder(composedRule.moveCopyToFolderData);

				if (folder == null || folder.dataObject.UniqueId == null)
				{
					throw new ArgumentNullException(nameof(composedRule.moveCopyToFolder));
				}

				actions.CopyToFolder = new FolderId(folder.dataObject.UniqueId.ToString());
			}

			if (composedRule.addCategories)
			{
				actions.AssignCategories.AddRange(composedRule.addCategoriesData);
			}

			if (composedRule.forwardToPeople)
			{
				// Each forward entry is parsed from its display form and only the address is kept.
				// Null data adds nothing.
				actions.ForwardToRecipients.AddRange(composedRule.forwardToPeopleData?.Select(a => MailAddress.CreateFromDisplay(a).Address) ?? Array.Empty<string>());
			}

			if (composedRule.forwardToPeopleAsAttachment)
			{
				actions.ForwardAsAttachmentToRecipients.AddRange(composedRule.forwardToPeopleAsAttachmentData?.Select(a => MailAddress.CreateFromDisplay(a).Address) ?? Array.Empty<string>());
			}

			actions.Delete = composedRule.deleteMail;
			actions.PermanentDelete = composedRule.permanentlyDeleteMail;
			actions.MarkAsRead = composedRule.markAsRead;
			actions.StopProcessingRules = composedRule.terminateProcessing;

			// Exceptions mirror the conditions above through the same predicate properties.
			RulePredicates exceptions = rule.Exceptions;

			if (composedRule.unlessFromPeople)
			{
				AddAddressList(composedRule.unlessFromPeopleData, exceptions.FromAddresses, exceptions.ContainsSenderStrings);
			}

			if (composedRule.unlessSentToPeople)
			{
				AddAddressList(composedRule.unlessSentToPeopleData, exceptions.SentToAddresses, exceptions.ContainsRecipientStrings);
			}

			if (composedRule.unlessWordsInSubject)
			{
				exceptions.ContainsSubjectStrings.AddRange(composedRule.unlessWordsInSubjectData);
			}

			if (composedRule.unlessWordsInSubjectOrBody)
			{
				exceptions.ContainsSubjectOrBodyStrings.AddRange(composedRule.unlessWordsInSubjectOrBodyData);
			}

			if (composedRule.unlessWordsInBody)
			{
				exceptions.ContainsBodyStrings.AddRange(composedRule.unlessWordsInBodyData);
			}

			if (composedRule.unlessWithSize)
			{
				exceptions.WithinSizeRange.MinimumSize = composedRule.unlessWithSizeMin;
				exceptions.WithinSizeRange.MaximumSize = composedRule.unlessWithSizeMax;
			}

			exceptions.SentToMe = composedRule.unlessMeInTo;
			exceptions.SentCcMe = composedRule.unlessMeInCc;
			exceptions.SentToOrCcMe = composedRule.unlessMeInToOrCc;
			exceptions.NotSentToMe = composedRule.unlessMeNotInTo;
			exceptions.SentOnlyToMe = composedRule.unlessSentOnlyToMe;
			exceptions.HasAttachments = composedRule.unlessHasAttachment;

			return new ExchangeRule(rule, account);
		}

		private static IRule GetGdataRuleFromComposedRule(IRule originalRule, UIRule composedRule, IServerRulesAccount account)
		{
			// This guard lists every flag the Gdata conversion cannot express, including all
			// exceptions; any of them makes the conversion throw.
			if (composedRule.usingAccount || composedRule.fromMemberOfGroup || composedRule.toMemberOfGroup || composedRule.sentOnlyToMe || composedRule.meInTo || composedRule.meInCc || composedRule.meInToOrCc || composedRule.meNotInTo || composedRule.wordsInBody || composedRule.wordsInHeader || composedRule.withSize || composedRule.hasCategory || composedRule.hasClassification || composedRule.isInvitation || composedRule.isImportant || composedRule.isLowImportance || composedRule.permanentlyDeleteMail || composedRule.forwardToPeopleAsAttachment || composedRule.archive || composedRule.moveToJunk || composedRule.addNote || composedRule.reply || composedRule.terminateProcessing || composedRule.addCategories || composedRule.removeCategories || composedRule.hideCategories || composedRule.unlessWordsInSubject || composedRule.unlessFromPeople || composedRule.unlessSentOnlyToMe || composedRule.unlessMeInTo || composedRule.unlessMeInCc || composedRule.unlessMeInToOrCc || composedRule.unlessMeNotInTo || composedRule.unlessSentToPeople || composedRule.unlessWordsInBody || composedRule.unlessWordsInSubjectOrBody || composedRule.unlessWordsInHeader || composedRule.unlessHasAttachment || composedRule.unlessWithSize || composedRule.skipNotification || composedRule.expandFolder || composedRule.playSound || composedRule.prefixSubject || composedRule.postfixSubject)
			{
				throw new UnsupportedConversionException(composedRule.Serialize());
			}

			var filter = new Filter();

			if (originalRule != null)
			{
				if (originalRule is GdataRule gdata)
				{
					// The filter id is kept only when the original is a Gdata rule, so saving
					// updates that filter.
					filter.Id = gdata.ServerRule.Id;
				}
			}

			// Criteria and Action are created only when the new Filter lacks them.
			filter.Criteria ??= new FilterCriteria();
			FilterCriteria criteria = filter.Criteria;

			if (composedRule.fromPeople)
			{
				// Entries are joined with "|". Entries starting with "@" are passed through as
				// written; the others are escaped through AddressWithMatchType and reduced to a
				// plain address. Null data gives an empty string.
				criteria.From = string.Join("|", composedRule.fromPeopleData?.Select(a => a.StartsWith("@") ? a : MailAddress.CreateFromDisplay(new AddressWithMatchType(a).EscapedAddress).Address) ?? Array.Empty<string>());
			}

			if (composedRule.sentToPeople)
			{
				criteria.To = string.Join("|", composedRule.sentToPeopleData?.Select(a => a.StartsWith("@") ? a : MailAddress.CreateFromDisplay(new AddressWithMatchType(a).EscapedAddress).Address) ?? Array.Empty<string>());
			}

			if (composedRule.wordsInSubject)
			{
				criteria.Subject = string.Join("|", composedRule.wordsInSubjectData ?? Array.Empty<string>());
			}

			if (composedRule.wordsInSubjectOrBody)
			{
				criteria.Query = string.Join("|", composedRule.wordsInSubjectOrBodyData ?? Array.Empty<string>());
			}

			// HasAttachment is assigned even when false.
			criteria.HasAttachment = composedRule.hasAttachment;

			filter.Action ??= new FilterAction();
			FilterAction action = filter.Action;

			var addLabelIds = new List<string>();
			var removeLabelIds = new List<string>();

			if (composedRule.forwardToPeople)
			{
				action.Forward = string.Join("|", composedRule.forwardToPeopleData?.Select(a => MailAddress.CreateFromDisplay(a).Address) ?? Array.Empty<string>());
			}

			// Delete and star become labels to add, and mark-as-read becomes the unread label to
			// remove. Each label list is assigned only when it is non-empty, so with no such
			// action the filter's label lists stay unset.
			if (composedRule.deleteMail)
			{
				addLabelIds.Add("TRASH");
			}

			if (composedRule.markAsFlagged)
			{
				addLabelIds.Add("STARRED");
			}

			if (composedRule.markAsRead)
			{
				removeLabelIds.Add("UNREAD");
			}

			if (addLabelIds.Count > 0)
			{
				action.AddLabelIds = addLabelIds;
			}

			if (removeLabelIds.Count > 0)
			{
				action.RemoveLabelIds = removeLabelIds;
			}

			var newRule = new GdataRule(filter, account);

			if (composedRule.moveToFolder)
			{
				// Keeps the part of the folder path after the first "/" at or after index 1. For
				// example, "Acc/Work/Sub" gives "Work/Sub", and "/Acc/Work" gives "Work". A path
				// with no slash gives IndexOf -1, so the Substring starts at 0 and the whole path
				// is kept.
				newRule.MoveToFolderName = composedRule.moveToFolderData.Substring(composedRule.moveToFolderData.IndexOf("/", 1, StringComparison.Ordinal) + 1);
			}

			if (composedRule.moveCopyToFolder)
			{
				newRule.CopyToFolderName = composedRule.moveCopyToFolderData.Substring(composedRule.moveCopyToFolderData.IndexOf("/", 1, StringComparison.Ordinal) + 1);
			}

			return newRule;
		}

		private static IRule GetRalroVanRuleFromComposedRule(IRule originalRule, UIRule composedRule, IServerRulesAccount account)
		{
			// The RalroVan conversion supports its own subset. Anything else aborts the conversion
			// entirely, in step with the RalroVan options below.
			if (composedRule.usingAccount || composedRule.fromMemberOfGroup || composedRule.toMemberOfGroup || composedRule.sentOnlyToMe || composedRule.meInTo || composedRule.meInCc || composedRule.meInToOrCc || composedRule.meNotInTo || composedRule.wordsInSubjectOrBody || composedRule.wordsInHeader || composedRule.hasCategory || composedRule.hasClassification || composedRule.isInvitation || composedRule.isLowImportance || composedRule.deleteMail || composedRule.forwardToPeopleAsAttachment || composedRule.archive || composedRule.moveToJunk || composedRule.addNote || composedRule.terminateProcessing || composedRule.addCategories || composedRule.removeCategories || composedRule.hideCategories || composedRule.unlessWordsInSubject || composedRule.unlessFromPeople || composedRule.unlessSentOnlyToMe || composedRule.unlessMeInTo || composedRule.unlessMeInCc || composedRule.unlessMeInToOrCc || composedRule.unlessMeNotInTo || composedRule.unlessSentToPeople || composedRule.unlessWordsInBody || composedRule.unlessWordsInSubjectOrBody || composedRule.unlessWordsInHeader || composedRule.unlessHasAttachment || composedRule.unlessWithSize || composedRule.skipNotification || composedRule.expandFolder || composedRule.playSound || composedRule.prefixSubject || composedRule.postfixSubject)
			{
				throw new UnsupportedConversionException(composedRule.Serialize());
			}

			// All conditions are combined with And, so each condition added below narrows the
			// match.
			RalroVanMail.Rule rule = new RalroVanMail.Rule
			{
				ConditionType = RalroVanMail.ConditionType.And
			};

			List<RalroVanMail.RuleCondition> conditions = rule.Conditions;
			List<RalroVanMail.RuleAction> actions = rule.Actions;

			if (composedRule.fromPeople)
			{
				// Only the first address is used. A leading '*' selects a contains match, and
				// Trim('*') removes stars at both ends: "*abc*" becomes contains "abc", while
				// "abc" becomes an equals match. On the wizard's save path, checkConditionsData
				// has already made sure the list is not empty.
				string from = composedRule.fromPeopleData.First();
				var condition = new RalroVanMail.RuleCondition
				{
					FromComparison = from.StartsWith('*') ? RalroVanMail.Comparison.Contains : RalroVanMail.Comparison.Equals,
					From = from.Trim('*')
				};
				conditions.Add(condition);
			}

			if (composedRule.sentToPeople)
			{
				string to = composedRule.sentToPeopleData.First();
				var condition = new RalroVanMail.RuleCondition
				{
					ToComparison = to.StartsWith('*') ? RalroVanMail.Comparison.Contains : RalroVanMail.Comparison.Equals,
					To = to.Trim('*')
				};
				conditions.Add(condition);
			}

			if (composedRule.wordsInBody)
			{
				var condition = new RalroVanMail.RuleCondition
				{
					Body = composedRule.wordsInBodyData.First(),
					BodyComparison = RalroVanMail.Comparison.Contains
				};
				conditions.Add(condition);
			}

			if (composedRule.wordsInSubject)
			{
				var condition = new RalroVanMail.RuleCondition
				{
					Subject = composedRule.wordsInSubjectData.First(),
					SubjectComparison = RalroVanMail.Comparison.Contains
				};
				conditions.Add(condition);
			}

			if (composedRule.withSize)
			{
				// The size becomes two conditions: above the minimum and below the maximum, each
				// multiplied by 1024. For example, 10 and 200 give "above 10240" and "below
				// 204800".
				var condition = new RalroVanMail.RuleCondition
				{
					Size = composedRule.withSizeMin * 1024,
					SizeComparison = RalroVanMail.Comparison.IsAbove
				};
				conditions.Add(condition);

				condition = new RalroVanMail.RuleCondition
				{
					Size = composedRule.withSizeMax * 1024,
					SizeComparison = RalroVanMail.Comparison.IsBelow
				};
				conditions.Add(condition);
			}

			if (composedRule.hasAttachment)
			{
				var condition = new RalroVanMail.RuleCondition
				{
					Attachments = true
				};
				conditions.Add(condition);
			}

			if (composedRule.isImportant)
			{
				var condition = new RalroVanMail.RuleCondition
				{
					Importance = true
				};
				conditions.Add(condition);
			}

			if (composedRule.moveToFolder)
			{
				var action = new RalroVanMail.RuleAction
				{
					FileInto = composedRule.moveToFolderData.Substring(composedRule.moveToFolderData.IndexOf("/", 1, StringComparison.Ordinal) + 1)
				};
				actions.Add(action);
			}

			if (composedRule.forwardToPeople && composedRule.forwardToPeopleData != null)
			{
				// One forward action is added for each address, unparsed and in list order.
				actions.AddRange(composedRule.forwardToPeopleData.Select(e => new RalroVanMail.RuleAction
				{
					ForwardTo = e
				}));
			}

			if (composedRule.reply)
			{
				var action = new RalroVanMail.RuleAction
				{
					Reply = composedRule.replyData
				};

				actions.Add(action);
			}

			if (composedRule.permanentlyDeleteMail)
			{
				// Permanent delete maps to the Delete action; this matches the RalroVan option
				// list, which labels permanent deletion with the plain delete text.
				var action = new RalroVanMail.RuleAction
				{
					Delete = true
				};

				actions.Add(action);
			}

			if (composedRule.markAsRead)
			{
				var action = new RalroVanMail.RuleAction
				{
					MarkAsRead = true
				};

				actions.Add(action);
			}

			// The original rule's name is passed on; for a new rule it is null.
			return new RalroVanRule(rule, account)
			{
				OriginalName = originalRule?.Name
			};
		}

		private void wizard1_KeyDown(object sender, KeyEventArgs e)
		{
			// Escape with no modifiers closes the form, after a discard prompt if data was
			// entered. Declining leaves the form open.
			if (e.KeyCode == Keys.Escape && e.Modifiers == Keys.None)
			{
				if (!this.composedRule.dataEntered || MessageBox.Show(this, Resources.UI.Forms.ChangesMadeToThisRule, Resources.UI.Forms.DiscardChanges, MessageBoxButtons.YesNo) == DialogResult.Yes)
				{
					this.DialogResult = DialogResult.Cancel;
					this.Close();
				}
			}
		}

		private void pageFinish_ShowFromNext(object sender, EventArgs e)
		{
			// The default name is built only when all condition data is present, so it is not made
			// from placeholder words.
			if (this.checkConditionsData() == null)
			{
				this.FillInDefaultName();
			}
		}

		private void dataGrid_KeyDown(object sender, KeyEventArgs e)
		{
			var dataGrid = (ControlDataGrid)sender;

			if (e.KeyCode == Keys.Space)
			{
				// Space toggles the focused row. The toggle fires the item's SelectedChanged
				// handler, and Invalidate repaints the check box.
				if (dataGrid.FocusedItem is UIItemNonGeneric item)
				{
					item.Selected = !item.Selected;
					dataGrid.Invalidate();
				}
			}
		}

		private void panel1_Paint(object sender, PaintEventArgs e)
		{
			// Draws a one-pixel border just outside the browser's bounds.
			ControlPaint.DrawBorder(e.Graphics, Rectangle.Inflate(this.htmlEditorBrowser.Bounds, 1, 1), SystemColors.ControlDark, ButtonBorderStyle.Solid);
		}

		/// <summary>
		/// Returns the templates, conditions, actions and exceptions this account type can express;
		/// the conversion guards for each server type reject what is left out. Any other account
		/// type throws NotSupportedException.
		/// </summary>
		private RuleWizardOptions GetOptionsForAccount()
		{
			RuleWizardOptions options;

			switch (this.account)
			{
				// Local rules get every option, including classification. The template handler and
				// the feature toggle later add or remove that condition.
				case null:
					options = new RuleWizardOptions(new Dictionary<int, string>()
					{
						{ (int)RuleTemplate.FromToFolder, Resources.UI.Forms.RuleTemplateSomebodyFolder },
						{ (int)RuleTemplate.InSubjectToFolder, Resources.UI.Forms.RuleTemplateSubjectFolder },
						{ (int)RuleTemplate.InBodyToFolder, Resources.UI.Forms.RuleTemplateBodyFolder },
						{ (int)RuleTemplate.SpamToSpam, Resources.UI.Forms.RuleTemplateSpamFolder },
						{ (int)RuleTemplate.SetCategoryFrom, Resources.UI.Forms.RuleTemplateSomebodyCategory },
						{ (int)RuleTemplate.CustomReceive, Resources.UI.Forms.RuleTemplateCustomReceive },
						{ (int)RuleTemplate.CustomSend, Resources.UI.Forms.RuleTemplateCustomSend }
					}, new Dictionary<int, string>()
					{
						{ (int)RuleCondition.WordsInSubject, Resources.UI.Forms.RuleConditionSubject },
						{ (int)RuleCondition.FromPeople, Resources.UI.Forms.RuleConditionFrom },
						{ (int)RuleCondition.UsingAccount, Resources.UI.Forms.RuleConditionAccount },
						{ (int)RuleCondition.SentOnlyToMe, Resources.UI.Forms.RuleConditionOnlyToMe },
						{ (int)RuleCondition.MeInTo, Resources.UI.Forms.RuleConditionMeInTo },
						{ (int)RuleCondition.MeInCc, Resources.UI.Forms.RuleConditionMeInCc },
						{ (int)RuleCondition.MeInToOrCc, Resources.UI.Forms.RuleConditionMeInToOrCc },
						{ (int)RuleCondition.MeNotInTo, Resources.UI.Forms.RuleConditionMeNotInTo },
						{ (int)RuleCondition.SentToPeople, Resources.UI.Forms.RuleConditionTo },
						{ (int)RuleCondition.WordsInBody, Resources.UI.Forms.RuleConditionBody },
						{ (int)RuleCondition.WordsInSubjectOrBody, Resources.UI.Forms.RuleConditionBodyOrSubject },
						{ (int)RuleCondition.WordsInHeader, Resources.UI.Forms.RuleConditionHeader },
						{ (int)RuleCondition.WithSize, Resources.UI.Forms.RuleConditionSize },
						{ (int)RuleCondition.HasAttachment, Resources.UI.Forms.RuleConditionAttachment },
						{ (int)RuleCondition.HasCategory, Resources.UI.Forms.RuleConditionHasCategory },
						{ (int)RuleCondition.HasClassification, Resources.UI.Forms.RuleConditionHasClassification },
						{ (int)RuleCondition.IsInvitation, Resources.UI.Forms.RuleConditionIsInvitation },
						{ (int)RuleCondition.IsImportant, Resources.UI.Forms.RuleConditionIsImportant },
						{ (int)RuleCondition.IsLowImportance, Resources.UI.Forms.RuleConditionIsLowImportance }
					}, new Dictionary<int, string>()
					{
						{ (int)RuleAction.MoveToFolder, Resources.UI.Forms.RuleActionMove },
						{ (int)RuleAction.MoveCopyToFolder, Resources.UI.Forms.RuleActionCopy },
						{ (int)RuleAction.DeleteMail, Resources.UI.Forms.RuleActionDelete },
						{ (int)RuleAction.PermanentlyDeleteMail, Resources.UI.Forms.RuleActionPermanentlyDelete },
						{ (int)RuleAction.Archive, Resources.UI.Forms.RuleActionArchive },
						{ (int)RuleAction.MoveToJunk, Resources.UI.Forms.RuleActionMoveToJunk },
						{ (int)RuleAction.ForwardToPeople, Resources.UI.Forms.RuleActionForward },
						{ (int)RuleAction.ForwardToPeopleAsAttachment, Resources.UI.Forms.RuleActionForwardAsAttachment },
						{ (int)RuleAction.MarkAsRead, Resources.UI.Forms.RuleActionMarkAsRead },
						{ (int)RuleAction.MarkAsFlagged, Resources.UI.Forms.RuleActionMarkAsFlagged },
						{ (int)RuleAction.TerminateProcessing, Resources.UI.Forms.RuleActionStopProcessing },
						{ (int)RuleAction.AddCategories, Resources.UI.Forms.RuleActionSetCategories },
						{ (int)RuleAction.RemoveCategories, Resources.UI.Forms.RuleActionRemoveCategories },
						{ (int)RuleAction.HideCategories, Resources.UI.Forms.RuleActionHideCategories },
						{ (int)RuleAction.SkipNotification, Resources.UI.Forms.RuleActionSkipNotification },
						{ (int)RuleAction.ExpandFolder, Resources.UI.Forms.RuleActionExpandFolder },
						{ (int)RuleAction.AddNote, Resources.UI.Forms.RuleActionAddNote },
						{ (int)RuleAction.PlayASound, Resources.UI.Forms.RuleActionPlaySound },
						{ (int)RuleAction.PrefixSubject, Resources.UI.Forms.RuleActionPrefixSubject },
						{ (int)RuleAction.PostifxSubject, Resources.UI.Forms.RuleActionPostfixSubject }
					}, new Dictionary<int, string>()
					{
						{ (int)RuleException.UnlessWordsInSubject, Resources.UI.Forms.RuleExceptSubject },
						{ (int)RuleException.UnlessFromPeople, Resources.UI.Forms.RuleExceptFrom },
						{ (int)RuleException.UnlessSentOnlyToMe, Resources.UI.Forms.RuleExceptOnlyToMe },
						{ (int)RuleException.UnlessMeInTo, Resources.UI.Forms.RuleExceptMeInTo },
						{ (int)RuleException.UnlessMeInCc, Resources.UI.Forms.RuleExceptMeInCc },
						{ (int)RuleException.UnlessMeInToOrCc, Resources.UI.Forms.RuleExceptMeInToOrCc },
						{ (int)RuleException.UnlessMeNotInTo, Resources.UI.Forms.RuleExceptMeNotInTo },
						{ (int)RuleException.UnlessSentToPeople, Resources.UI.Forms.RuleExceptTo },
						{ (int)RuleException.UnlessWordsInBody, Resources.UI.Forms.RuleExceptBody },
						{ (int)RuleException.UnlessWordsInSubjectOrBody, Resources.UI.Forms.RuleExceptBodyOrSubject },
						{ (int)RuleException.UnlessWordsInHeader, Resources.UI.Forms.RuleExceptHeader },
						{ (int)RuleException.UnlessWithSize, Resources.UI.Forms.RuleExceptSize },
						{ (int)RuleException.UnlessHasAttachment, Resources.UI.Forms.RuleExceptAttachment }
					});
					break;

				case ZaltaVexSettingsAccount ice:
					// The second ZaltaVex branch differs only in dropping the "me in To/Cc"
					// conditions and the flag action.
					if (ice.SupportsSentToMeRules)
					{
						// This branch is chosen when the account reports support for sent-to-me
						// rules. The exception set is empty, so InitializeDatagrids removes the
						// exceptions page.
						var templates = new Dictionary<int, string>();
						templates.Add((int)RuleTemplate.FromToFolder, Resources.UI.Forms.RuleTemplateSomebodyFolder);
						templates.Add((int)RuleTemplate.InSubjectToFolder, Resources.UI.Forms.RuleTemplateSubjectFolder);
						templates.Add((int)RuleTemplate.InBodyToFolder, Resources.UI.Forms.RuleTemplateBodyFolder);
						templates.Add((int)RuleTemplate.CustomReceive, Resources.UI.Forms.RuleTemplateCustomReceive);

						var conditions = new Dictionary<int, string>();
						conditions.Add((int)RuleCondition.WordsInSubject, Resources.UI.Forms.RuleConditionSubject);
						conditions.Add((int)RuleCondition.FromPeople, Resources.UI.Forms.RuleConditionFrom);
						conditions.Add((int)RuleCondition.MeInTo, Resources.UI.Forms.RuleConditionMeInTo);
						conditions.Add((int)RuleCondition.MeInCc, Resources.UI.Forms.RuleConditionMeInCc);
						conditions.Add((int)RuleCondition.MeInToOrCc, Resources.UI.Forms.RuleConditionMeInToOrCc);
						conditions.Add((int)RuleCondition.SentOnlyToMe, Resources.UI.Forms.RuleConditionOnlyToMe);
						conditions.Add((int)RuleCondition.SentToPeople, Resources.UI.Forms.RuleConditionTo);
						conditions.Add((int)RuleCondition.WordsInBody, Resources.UI.Forms.RuleConditionBody);
						conditions.Add((int)RuleCondition.WithSize, Resources.UI.Forms.RuleConditionSize);
						conditions.Add((int)RuleCondition.HasAttachment, Resources.UI.Forms.RuleConditionAttachment);
						conditions.Add((int)RuleCondition.FromMemberOfGroup, Resources.UI.Forms.RuleConditionFromMemberOfGroup);
						conditions.Add((int)RuleCondition.ToMemberOfGroup, Resources.UI.Forms.RuleConditionToMemberOfGroup);

						var exceptions = new Dictionary<int, string>();

						options = new RuleWizardOptions(templates, conditions, new Dictionary<int, string>()
						{
							{ (int)RuleAction.MoveToFolder, Resources.UI.Forms.RuleActionMove },
							{ (int)RuleAction.MoveCopyToFolder, Resources.UI.Forms.RuleActionCopy },
							{ (int)RuleAction.PermanentlyDeleteMail, Resources.UI.Forms.RuleActionPermanentlyDelete },
							{ (int)RuleAction.ForwardToPeople, Resources.UI.Forms.RuleActionForward },
							{ (int)RuleAction.MarkAsRead, Resources.UI.Forms.RuleActionMarkAsRead },
							{ (int)RuleAction.MarkAsFlagged, Resources.UI.Forms.RuleActionMarkAsFlagged },
							{ (int)RuleAction.TerminateProcessing, Resources.UI.Forms.RuleActionStopProcessing }
						}, exceptions);
					}
					else
					{
						var templates = new Dictionary<int, string>();
						templates.Add((int)RuleTemplate.FromToFolder, Resources.UI.Forms.RuleTemplateSomebodyFolder);
						templates.Add((int)RuleTemplate.InSubjectToFolder, Resources.UI.Forms.RuleTemplateSubjectFolder);
						templates.Add((int)RuleTemplate.InBodyToFolder, Resources.UI.Forms.RuleTemplateBodyFolder);
						templates.Add((int)RuleTemplate.CustomReceive, Resources.UI.Forms.RuleTemplateCustomReceive);

						var conditions = new Dictionary<int, string>();
						conditions.Add((int)RuleCondition.WordsInSubject, Resources.UI.Forms.RuleConditionSubject);
						conditions.Add((int)RuleCondition.FromPeople, Resources.UI.Forms.RuleConditionFrom);
						conditions.Add((int)RuleCondition.WordsInBody, Resources.UI.Forms.RuleConditionBody);
						conditions.Add((int)RuleCondition.WithSize, Resources.UI.Forms.RuleConditionSize);
						conditions.Add((int)RuleCondition.HasAttachment, Resources.UI.Forms.RuleConditionAttachment);
						conditions.Add((int)RuleCondition.FromMemberOfGroup, Resources.UI.Forms.RuleConditionFromMemberOfGroup);
						conditions.Add((int)RuleCondition.ToMemberOfGroup, Resources.UI.Forms.RuleConditionToMemberOfGroup);

						var exceptions = new Dictionary<int, string>();

						options = new RuleWizardOptions(templates, conditions, new Dictionary<int, string>()
						{
							{ (int)RuleAction.MoveToFolder, Resources.UI.Forms.RuleActionMove },
							{ (int)RuleAction.MoveCopyToFolder, Resources.UI.Forms.RuleActionCopy },
							{ (int)RuleAction.PermanentlyDeleteMail, Resources.UI.Forms.RuleActionPermanentlyDelete },
							{ (int)RuleAction.ForwardToPeople, Resources.UI.Forms.RuleActionForward },
							{ (int)RuleAction.MarkAsRead, Resources.UI.Forms.RuleActionMarkAsRead },
							{ (int)RuleAction.TerminateProcessing, Resources.UI.Forms.RuleActionStopProcessing }
						}, exceptions);
					}

					break;

				case ExchangeAccount:
					// Exchange keeps exceptions but has no local-only conditions or actions, such
					// as the account, group, header or category conditions, matching the flags its
					// converter rejects.
					options = new RuleWizardOptions(new Dictionary<int, string>()
					{
						{ (int)RuleTemplate.FromToFolder, Resources.UI.Forms.RuleTemplateSomebodyFolder },
						{ (int)RuleTemplate.InSubjectToFolder, Resources.UI.Forms.RuleTemplateSubjectFolder },
						{ (int)RuleTemplate.InBodyToFolder, Resources.UI.Forms.RuleTemplateBodyFolder },
						{ (int)RuleTemplate.SetCategoryFrom, Resources.UI.Forms.RuleTemplateSomebodyCategory },
						{ (int)RuleTemplate.CustomReceive, Resources.UI.Forms.RuleTemplateCustomReceive }
					}, new Dictionary<int, string>()
					{
						{ (int)RuleCondition.WordsInSubject, Resources.UI.Forms.RuleConditionSubject },
						{ (int)RuleCondition.FromPeople, Resources.UI.Forms.RuleConditionFrom },
						{ (int)RuleCondition.SentOnlyToMe, Resources.UI.Forms.RuleConditionOnlyToMe },
						{ (int)RuleCondition.MeInTo, Resources.UI.Forms.RuleConditionMeInTo },
						{ (int)RuleCondition.MeInCc, Resources.UI.Forms.RuleConditionMeInCc },
						{ (int)RuleCondition.MeInToOrCc, Resources.UI.Forms.RuleConditionMeInToOrCc },
						{ (int)RuleCondition.MeNotInTo, Resources.UI.Forms.RuleConditionMeNotInTo },
						{ (int)RuleCondition.SentToPeople, Resources.UI.Forms.RuleConditionTo },
						{ (int)RuleCondition.WordsInBody, Resources.UI.Forms.RuleConditionBody },
						{ (int)RuleCondition.WordsInSubjectOrBody, Resources.UI.Forms.RuleConditionBodyOrSubject },
						{ (int)RuleCondition.WithSize, Resources.UI.Forms.RuleConditionSize },
						{ (int)RuleCondition.HasAttachment, Resources.UI.Forms.RuleConditionAttachment }
					}, new Dictionary<int, string>()
					{
						{ (int)RuleAction.MoveToFolder, Resources.UI.Forms.RuleActionMove },
						{ (int)RuleAction.MoveCopyToFolder, Resources.UI.Forms.RuleActionCopy },
						{ (int)RuleAction.DeleteMail, Resources.UI.Forms.RuleActionDelete },
						{ (int)RuleAction.PermanentlyDeleteMail, Resources.UI.Forms.RuleActionPermanentlyDelete },
						{ (int)RuleAction.MarkAsRead, Resources.UI.Forms.RuleActionMarkAsRead },
						{ (int)RuleAction.AddCategories, Resources.UI.Forms.RuleActionSetCategories },
						{ (int)RuleAction.ForwardToPeople, Resources.UI.Forms.RuleActionForward },
						{ (int)RuleAction.ForwardToPeopleAsAttachment, Resources.UI.Forms.RuleActionForwardAsAttachment },
						{ (int)RuleAction.TerminateProcessing, Resources.UI.Forms.RuleActionStopProcessing }
					}, new Dictionary<int, string>()
					{
						{ (int)RuleException.UnlessWordsInSubject, Resources.UI.Forms.RuleExceptSubject },
						{ (int)RuleException.UnlessFromPeople, Resources.UI.Forms.RuleExceptFrom },
						{ (int)RuleException.UnlessSentOnlyToMe, Resources.UI.Forms.RuleExceptOnlyToMe },
						{ (int)RuleException.UnlessMeInTo, Resources.UI.Forms.RuleExceptMeInTo },
						{ (int)RuleException.UnlessMeInCc, Resources.UI.Forms.RuleExceptMeInCc },
						{ (int)RuleException.UnlessMeInToOrCc, Resources.UI.Forms.RuleExceptMeInToOrCc },
						{ (int)RuleException.UnlessMeNotInTo, Resources.UI.Forms.RuleExceptMeNotInTo },
						{ (int)RuleException.UnlessSentToPeople, Resources.UI.Forms.RuleExceptTo },
						{ (int)RuleException.UnlessWordsInBody, Resources.UI.Forms.RuleExceptBody },
						{ (int)RuleException.UnlessWordsInSubjectOrBody, Resources.UI.Forms.RuleExceptBodyOrSubject },
						{ (int)RuleException.UnlessWithSize, Resources.UI.Forms.RuleExceptSize },
						{ (int)RuleException.UnlessHasAttachment, Resources.UI.Forms.RuleExceptAttachment }
					});
					break;

				case GdataSettingsAccount:
					options = new RuleWizardOptions(new Dictionary<int, string>()
					{
						{ (int)RuleTemplate.FromToFolder, Resources.UI.Forms.RuleTemplateSomebodyFolder },
						{ (int)RuleTemplate.InSubjectToFolder, Resources.UI.Forms.RuleTemplateSubjectFolder },
						{ (int)RuleTemplate.InSubjectOrBodyToFolder, Resources.UI.Forms.RuleTemplateBodyOrSubjectFolder },
						{ (int)RuleTemplate.CustomReceive, Resources.UI.Forms.RuleTemplateCustomReceive }
					}, new Dictionary<int, string>()
					{
						{ (int)RuleCondition.WordsInSubject, Resources.UI.Forms.RuleConditionSubject },
						{ (int)RuleCondition.FromPeople, Resources.UI.Forms.RuleConditionFrom },
						{ (int)RuleCondition.SentToPeople, Resources.UI.Forms.RuleConditionTo },
						{ (int)RuleCondition.WordsInSubjectOrBody, Resources.UI.Forms.RuleConditionBodyOrSubject },
						{ (int)RuleCondition.HasAttachment, Resources.UI.Forms.RuleConditionAttachment }
					}, new Dictionary<int, string>()
					{
						{ (int)RuleAction.MoveToFolder, Resources.UI.Forms.RuleActionMove },
						{ (int)RuleAction.MoveCopyToFolder, Resources.UI.Forms.RuleActionCopy },
						{ (int)RuleAction.DeleteMail, Resources.UI.Forms.RuleActionDelete },
						{ (int)RuleAction.ForwardToPeople, Resources.UI.Forms.RuleActionForward },
						{ (int)RuleAction.MarkAsRead, Resources.UI.Forms.RuleActionMarkAsRead },
						{ (int)RuleAction.MarkAsFlagged, Resources.UI.Forms.RuleActionMarkAsStarred }
					}, new Dictionary<int, string>())
					{
						// Gdata rules get no editable name, which also lifts the required-name
						// check.
						EditableName = false
					};
					break;

				case RalroVanAccount:
					options = new RuleWizardOptions(new Dictionary<int, string>()
					{
						{ (int)RuleTemplate.FromToFolder, Resources.UI.Forms.RuleTemplateSomebodyFolder },
						{ (int)RuleTemplate.InSubjectToFolder, Resources.UI.Forms.RuleTemplateSubjectFolder },
						{ (int)RuleTemplate.InBodyToFolder, Resources.UI.Forms.RuleTemplateBodyFolder },
						{ (int)RuleTemplate.CustomReceive, Resources.UI.Forms.RuleTemplateCustomReceive }
					}, new Dictionary<int, string>()
					{
						{ (int)RuleCondition.WordsInSubject, Resources.UI.Forms.RuleConditionSubject },
						{ (int)RuleCondition.FromPeople, Resources.UI.Forms.RuleConditionFrom },
						{ (int)RuleCondition.SentToPeople, Resources.UI.Forms.RuleConditionTo },
						{ (int)RuleCondition.WordsInBody, Resources.UI.Forms.RuleConditionBody },
						{ (int)RuleCondition.WithSize, Resources.UI.Forms.RuleConditionSize },
						{ (int)RuleCondition.HasAttachment, Resources.UI.Forms.RuleConditionAttachment },
						{ (int)RuleCondition.IsImportant, Resources.UI.Forms.RuleConditionIsImportant }
					}, new Dictionary<int, string>()
					{
						{ (int)RuleAction.MoveToFolder, Resources.UI.Forms.RuleActionMove },
						{ (int)RuleAction.PermanentlyDeleteMail, Resources.UI.Forms.RuleActionDelete },
						{ (int)RuleAction.ForwardToPeople, Resources.UI.Forms.RuleActionForward },
						{ (int)RuleAction.MarkAsRead, Resources.UI.Forms.RuleActionMarkAsRead },
						{ (int)RuleAction.Reply, Resources.UI.Forms.RuleActionReply }
					}, new Dictionary<int, string>());
					break;

				default:
					throw new NotSupportedException();
			}

			return options;
		}

		/// <summary>
		/// Applies to local rules only. It unsubscribes the handler before removing the first
		/// classification item, so the removed item cannot update composedRule later.
		/// </summary>
		private void RemoveClassificationConditionFromList()
		{
			if (this.account != null)
			{
				return;
			}

			for (var i = 0; i < this.listCondition.Count; i++)
			{
				UIItem<RuleCondition> item = this.listCondition[i];

				if (item.Name == RuleCondition.HasClassification)
				{
					item.SelectedChanged -= this.condition_SelectedChanged;
					this.listCondition.RemoveAt(i);
					break;
				}
			}
		}

		/// <summary>
		/// Applies to local rules only and adds nothing when the item is already present. The new
		/// item goes right after the category condition; if there is none, nothing is added.
		/// </summary>
		private void AddClassificationConditionToList()
		{
			if (this.account != null)
			{
				return;
			}

			if (this.listCondition.Any(i => i.Name == RuleCondition.HasClassification))
			{
				return;
			}

			for (var i = 0; i < this.listCondition.Count; i++)
			{
				if (this.listCondition[i].Name == RuleCondition.HasCategory)
				{
					var newItem = new UIItem<RuleCondition>(RuleCondition.HasClassification, Resources.UI.Forms.RuleConditionHasClassification);
					newItem.SelectedChanged += this.condition_SelectedChanged;
					this.listCondition.Insert(i + 1, newItem);
					break;
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}

			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(wizardRule));
			this.columnHeader2 = new ColumnHeader();
			this.labelRulePreview = new LabelEx();
			this.wizard1 = new Wizard.Wizard();
			this.pageTemplates = new WizardPage();
			this.tableLayoutPanel1 = new TableLayoutPanelEx();
			this.label_Templates_SelectTemplate = new LabelEx();
			this.dataGrid_Templates_Templates = new ControlDataGrid();
			this.pageConditions = new WizardPage();
			this.tableLayoutPanel4 = new TableLayoutPanelEx();
			this.label_Conditions_SelectConditions = new LabelEx();
			this.dataGrid_Conditions_Conditions = new ControlDataGrid();
			this.pageActions = new WizardPage();
			this.tableLayoutPanel2 = new TableLayoutPanelEx();
			this.label_Actions_SelectActions = new LabelEx();
			this.dataGrid_Actions_Actions = new ControlDataGrid();
			this.pageExceptions = new WizardPage();
			this.tableLayoutPanel5 = new TableLayoutPanelEx();
			this.label_Exceptions_SelectExceptions = new LabelEx();
			this.dataGrid_Exceptions_Exceptions = new ControlDataGrid();
			this.pageFinish = new WizardPage();
			this.tableLayoutPanel3 = new TableLayoutPanelEx();
			this.label_Exceptions_FinishRule = new LabelEx();
			this.label_Finish_RuleName = new LabelEx();
			this.text_Finish_Name = new ControlTextBox();
			this.check_Finish_EnableRule = new ControlCheckBox();
			this.htmlEditorBrowser = new HtmlEditorBrowser();
			this.realPosition = new RealPosition(this.components);
			this.panel1 = new Panel();
			this.wizard1.SuspendLayout();
			this.pageTemplates.SuspendLayout();
			this.tableLayoutPanel1.SuspendLayout();
			this.pageConditions.SuspendLayout();
			this.tableLayoutPanel4.SuspendLayout();
			this.pageActions.SuspendLayout();
			this.tableLayoutPanel2.SuspendLayout();
			this.pageExceptions.SuspendLayout();
			this.tableLayoutPanel5.SuspendLayout();
			this.pageFinish.SuspendLayout();
			this.tableLayoutPanel3.SuspendLayout();
			((ISupportInitialize)this.realPosition).BeginInit();
			this.panel1.SuspendLayout();
			((ISupportInitialize)this).BeginInit();
			this.SuspendLayout();
			//
			// columnHeader2
			//
			resources.ApplyResources(this.columnHeader2, "columnHeader2");
			//
			// labelRulePreview
			//
			resources.ApplyResources(this.labelRulePreview, "labelRulePreview");
			this.labelRulePreview.Name = "labelRulePreview";
			//
			// wizard1
			//
			this.wizard1.Controls.Add(this.pageTemplates);
			this.wizard1.Controls.Add(this.pageConditions);
			this.wizard1.Controls.Add(this.pageActions);
			this.wizard1.Controls.Add(this.pageExceptions);
			this.wizard1.Controls.Add(this.pageFinish);
			resources.ApplyResources(this.wizard1, "wizard1");
			this.wizard1.Name = "wizard1";
			this.wizard1.Pages.AddRange(new WizardPage[] {
				this.pageTemplates,
				this.pageConditions,
				this.pageActions,
				this.pageExceptions,
				this.pageFinish});
			this.wizard1.CloseFromCancel += new CancelEventHandler(this.wizard1_CloseFromCancel);
			this.wizard1.CloseFromFinish += new CancelEventHandler(this.wizard1_CloseFromFinish);
			//
			// pageTemplates
			//
			this.pageTemplates.Controls.Add(this.tableLayoutPanel1);
			resources.ApplyResources(this.pageTemplates, "pageTemplates");
			this.pageTemplates.Name = "pageTemplates";
			this.pageTemplates.ShowFinish = true;
			//
			// tableLayoutPanel1
			//
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.label_Templates_SelectTemplate, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.dataGrid_Templates_Templates, 0, 1);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			//
			// label_Templates_SelectTemplate
			//
			resources.ApplyResources(this.label_Templates_SelectTemplate, "label_Templates_SelectTemplate");
			this.label_Templates_SelectTemplate.Name = "label_Templates_SelectTemplate";
			//
			// dataGrid_Templates_Templates
			//
			resources.ApplyResources(this.dataGrid_Templates_Templates, "dataGrid_Templates_Templates");
			this.dataGrid_Templates_Templates.AutomaticallyResizeColumnsToFit = true;
			this.dataGrid_Templates_Templates.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.dataGrid_Templates_Templates.Name = "dataGrid_Templates_Templates";
			this.dataGrid_Templates_Templates.ShowColumnHeader = false;
			this.dataGrid_Templates_Templates.FullRowSelect = true;
			this.dataGrid_Templates_Templates.FocusedIndexChanged += new EventHandler<EventArgs>(this.dataGrid_Templates_Templates_FocusedIndexChanged);
			this.dataGrid_Templates_Templates.CellDoubleClicked += new EventHandler<DataGridCellClickedEventArgs>(this.dataGrid_Templates_Templates_CellDoubleClicked);
			//
			// pageConditions
			//
			this.pageConditions.Controls.Add(this.tableLayoutPanel4);
			resources.ApplyResources(this.pageConditions, "pageConditions");
			this.pageConditions.Name = "pageConditions";
			this.pageConditions.ShowFinish = true;
			//
			// tableLayoutPanel4
			//
			resources.ApplyResources(this.tableLayoutPanel4, "tableLayoutPanel4");
			this.tableLayoutPanel4.Controls.Add(this.label_Conditions_SelectConditions, 0, 0);
			this.tableLayoutPanel4.Controls.Add(this.dataGrid_Conditions_Conditions, 0, 1);
			this.tableLayoutPanel4.Name = "tableLayoutPanel4";
			//
			// label_Conditions_SelectConditions
			//
			resources.ApplyResources(this.label_Conditions_SelectConditions, "label_Conditions_SelectConditions");
			this.label_Conditions_SelectConditions.Name = "label_Conditions_SelectConditions";
			//
			// dataGrid_Conditions_Conditions
			//
			this.dataGrid_Conditions_Conditions.AutomaticallyResizeColumnsToFit = true;
			this.dataGrid_Conditions_Conditions.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			resources.ApplyResources(this.dataGrid_Conditions_Conditions, "dataGrid_Conditions_Conditions");
			this.dataGrid_Conditions_Conditions.Editable = true;
			this.dataGrid_Conditions_Conditions.Name = "dataGrid_Conditions_Conditions";
			this.dataGrid_Conditions_Conditions.ShowColumnHeader = false;
			this.dataGrid_Conditions_Conditions.FullRowSelect = true;
			this.dataGrid_Conditions_Conditions.KeyDown += new KeyEventHandler(this.dataGrid_KeyDown);
			//
			// pageActions
			//
			this.pageActions.Controls.Add(this.tableLayoutPanel2);
			resources.ApplyResources(this.pageActions, "pageActions");
			this.pageActions.Name = "pageActions";
			this.pageActions.ShowFinish = true;
			//
			// tableLayoutPanel2
			//
			resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
			this.tableLayoutPanel2.Controls.Add(this.label_Actions_SelectActions, 0, 0);
			this.tableLayoutPanel2.Controls.Add(this.dataGrid_Actions_Actions, 0, 1);
			this.tableLayoutPanel2.Name = "tableLayoutPanel2";
			//
			// label_Actions_SelectActions
			//
			resources.ApplyResources(this.label_Actions_SelectActions, "label_Actions_SelectActions");
			this.label_Actions_SelectActions.Name = "label_Actions_SelectActions";
			//
			// dataGrid_Actions_Actions
			//
			resources.ApplyResources(this.dataGrid_Actions_Actions, "dataGrid_Actions_Actions");
			this.dataGrid_Actions_Actions.AutomaticallyResizeColumnsToFit = true;
			this.dataGrid_Actions_Actions.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.dataGrid_Actions_Actions.Editable = true;
			this.dataGrid_Actions_Actions.Name = "dataGrid_Actions_Actions";
			this.dataGrid_Actions_Actions.ShowColumnHeader = false;
			this.dataGrid_Actions_Actions.FullRowSelect = true;
			this.dataGrid_Actions_Actions.KeyDown += new KeyEventHandler(this.dataGrid_KeyDown);
			//
			// pageExceptions
			//
			this.pageExceptions.Controls.Add(this.tableLayoutPanel5);
			resources.ApplyResources(this.pageExceptions, "pageExceptions");
			this.pageExceptions.Name = "pageExceptions";
			this.pageExceptions.ShowFinish = true;
			//
			// tableLayoutPanel5
			//
			resources.ApplyResources(this.tableLayoutPanel5, "tableLayoutPanel5");
			this.tableLayoutPanel5.Controls.Add(this.label_Exceptions_SelectExceptions, 0, 0);
			this.tableLayoutPanel5.Controls.Add(this.dataGrid_Exceptions_Exceptions, 0, 1);
			this.tableLayoutPanel5.Name = "tableLayoutPanel5";
			//
			// label_Exceptions_SelectExceptions
			//
			resources.ApplyResources(this.label_Exceptions_SelectExceptions, "label_Exceptions_SelectExceptions");
			this.label_Exceptions_SelectExceptions.Name = "label_Exceptions_SelectExceptions";
			//
			// dataGrid_Exceptions_Exceptions
			//
			resources.ApplyResources(this.dataGrid_Exceptions_Exceptions, "dataGrid_Exceptions_Exceptions");
			this.dataGrid_Exceptions_Exceptions.AutomaticallyResizeColumnsToFit = true;
			this.dataGrid_Exceptions_Exceptions.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.dataGrid_Exceptions_Exceptions.Editable = true;
			this.dataGrid_Exceptions_Exceptions.Name = "dataGrid_Exceptions_Exceptions";
			this.dataGrid_Exceptions_Exceptions.ShowColumnHeader = false;
			this.dataGrid_Exceptions_Exceptions.FullRowSelect = true;
			this.dataGrid_Exceptions_Exceptions.KeyDown += new KeyEventHandler(this.dataGrid_KeyDown);
			//
			// pageFinish
			//
			this.pageFinish.Controls.Add(this.tableLayoutPanel3);
			resources.ApplyResources(this.pageFinish, "pageFinish");
			this.pageFinish.IsFinishPage = true;
			this.pageFinish.Name = "pageFinish";
			this.pageFinish.ShowFromNext += new EventHandler(this.pageFinish_ShowFromNext);
			//
			// tableLayoutPanel3
			//
			resources.ApplyResources(this.tableLayoutPanel3, "tableLayoutPanel3");
			this.tableLayoutPanel3.Controls.Add(this.label_Exceptions_FinishRule, 0, 0);
			this.tableLayoutPanel3.Controls.Add(this.label_Finish_RuleName, 0, 1);
			this.tableLayoutPanel3.Controls.Add(this.text_Finish_Name, 0, 2);
			this.tableLayoutPanel3.Controls.Add(this.check_Finish_EnableRule, 0, 3);
			this.tableLayoutPanel3.Name = "tableLayoutPanel3";
			//
			// label_Exceptions_FinishRule
			//
			resources.ApplyResources(this.label_Exceptions_FinishRule, "label_Exceptions_FinishRule");
			this.label_Exceptions_FinishRule.Name = "label_Exceptions_FinishRule";
			//
			// label_Finish_RuleName
			//
			resources.ApplyResources(this.label_Finish_RuleName, "label_Finish_RuleName");
			this.label_Finish_RuleName.Name = "label_Finish_RuleName";
			//
			// text_Finish_Name
			//
			resources.ApplyResources(this.text_Finish_Name, "text_Finish_Name");
			this.text_Finish_Name.Name = "text_Finish_Name";
			this.text_Finish_Name.TextChanged += this.tbName_TextChanged;
			//
			// check_Finish_EnableRule
			//
			resources.ApplyResources(this.check_Finish_EnableRule, "check_Finish_EnableRule");
			this.check_Finish_EnableRule.Name = "check_Finish_EnableRule";
			this.check_Finish_EnableRule.CheckedChanged += new EventHandler(this.chbActive_CheckedChanged);
			//
			// htmlEditorBrowser
			//
			this.htmlEditorBrowser.AllowDrop = true;
			this.htmlEditorBrowser.DefaultBackColor = Color.Empty;
			resources.ApplyResources(this.htmlEditorBrowser, "htmlEditorBrowser");
			this.htmlEditorBrowser.Name = "htmlEditorBrowser";
			this.htmlEditorBrowser.ReadOnly = true;
			this.htmlEditorBrowser.ShowLinkToolTip = false;
			this.htmlEditorBrowser.KeyDown += new KeyEventHandler(this.wizard1_KeyDown);
			//
			// realPosition
			//
			this.realPosition.Parent = this;
			//
			// panel1
			//
			this.panel1.Controls.Add(this.htmlEditorBrowser);
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Name = "panel1";
			this.panel1.Paint += new PaintEventHandler(this.panel1_Paint);
			//
			// wizardRule
			//
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.labelRulePreview);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.wizard1);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "wizardRule";
			this.realPosition.SetRestoreLocation(this, true);
			this.ShowIcon = false;
			this.Load += new EventHandler(this.wizardRule_Load);
			this.wizard1.ResumeLayout(false);
			this.wizard1.PerformLayout();
			this.pageTemplates.ResumeLayout(false);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.pageConditions.ResumeLayout(false);
			this.tableLayoutPanel4.ResumeLayout(false);
			this.tableLayoutPanel4.PerformLayout();
			this.pageActions.ResumeLayout(false);
			this.tableLayoutPanel2.ResumeLayout(false);
			this.tableLayoutPanel2.PerformLayout();
			this.pageExceptions.ResumeLayout(false);
			this.tableLayoutPanel5.ResumeLayout(false);
			this.tableLayoutPanel5.PerformLayout();
			this.pageFinish.ResumeLayout(false);
			this.tableLayoutPanel3.ResumeLayout(false);
			this.tableLayoutPanel3.PerformLayout();
			((ISupportInitialize)this.realPosition).EndInit();
			this.panel1.ResumeLayout(false);
			((ISupportInitialize)this).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// If every address is a contains match, the raw strings go to contains; if every one is
		/// exact, their parsed addresses go to exact. A mix throws ArgumentException named
		/// "ewsAddressMix", which becomes a warning upstream. A null or empty list satisfies the
		/// first All test and adds nothing.
		/// </summary>
		internal static void AddAddressList(string[] addresses, EmailAddressCollection exact, StringList contains)
		{
			AddressWithMatchType[] list = addresses?.Select(a => new AddressWithMatchType(a)).ToArray() ?? Array.Empty<AddressWithMatchType>();

			if (list.All(a => a.MatchType == MatchType.Contains))
			{
				contains.AddRange(list.Select(a => a.Address) ?? Array.Empty<string>());
			}
			else if (list.All(a => a.MatchType == MatchType.Exact))
			{
				exact.AddRange(list.Where(a => a.MatchType == MatchType.Exact).Select(a => MailAddress.CreateFromDisplay(a.Address).Address) ?? Array.Empty<string>());
			}
			else
			{
				throw new ArgumentException(null, "ewsAddressMix");
			}
		}

		/// <summary>
		/// Its values travel as int keys in the option dictionaries and are cast back in
		/// InitializeDatagrids, so both sides must use these enums.
		/// </summary>
		private enum RuleTemplate
		{
			FromToFolder,
			InSubjectToFolder,
			InBodyToFolder,
			InSubjectOrBodyToFolder,
			SpamToSpam,
			SetCategoryFrom,
			CustomReceive,
			CustomSend,
		}

		private enum RuleCondition
		{
			WordsInSubject,
			FromPeople,
			UsingAccount,
			SentOnlyToMe,
			MeInTo,
			MeInCc,
			MeInToOrCc,
			MeNotInTo,
			SentToPeople,
			WordsInBody,
			WordsInSubjectOrBody,
			WordsInHeader,
			WithSize,
			HasAttachment,
			FromMemberOfGroup,
			ToMemberOfGroup,
			HasCategory,
			HasClassification,
			IsInvitation,
			IsImportant,
			IsLowImportance
		}

		private enum RuleAction
		{
			MoveToFolder,
			MoveCopyToFolder,
			DeleteMail,
			Archive,
			MoveToJunk,
			PermanentlyDeleteMail,
			ForwardToPeople,
			ForwardToPeopleAsAttachment,
			MarkAsRead,
			TerminateProcessing,
			AddCategories,
			RemoveCategories,
			HideCategories,
			MarkAsFlagged,
			SkipNotification,
			ExpandFolder,
			AddNote,
			Reply,
			PlayASound,
			PrefixSubject,
			PostifxSubject
		}

		private enum RuleException
		{
			UnlessWordsInSubject,
			UnlessFromPeople,
			UnlessSentOnlyToMe,
			UnlessMeInTo,
			UnlessMeInCc,
			UnlessMeInToOrCc,
			UnlessMeNotInTo,
			UnlessSentToPeople,
			UnlessWordsInBody,
			UnlessWordsInSubjectOrBody,
			UnlessWordsInHeader,
			UnlessWithSize,
			UnlessHasAttachment
		}

		private class UIImportAccount
		{
			public IAccount Account { get; init; }

			public UIImportAccount(IAccount account)
			{
				this.Account = account;
			}

			public override string ToString()
			{
				return this.Account.Configuration.AccountName + " (" + this.Account.ReadableAccountType + ")";
			}

			public override bool Equals(object obj)
			{
				if (obj is not UIImportAccount uiAccount)
				{
					return false;
				}

				return this.Account.Equals(uiAccount.Account);
			}

			public override int GetHashCode()
			{
				return this.Account.GetHashCode();
			}
		}

		/// <summary>
		/// Row model shared by all four grids. The Selected setter raises SelectedChanged only when
		/// the value really changes, so setting the same value does not call the rule handlers.
		/// </summary>
		private class UIItemNonGeneric
		{
			private bool selected;
			public event EventHandler<EventArgs> SelectedChanged;
			private readonly string displayName;

			public UIItemNonGeneric(string displayName)
			{
				this.selected = false;
				this.displayName = displayName;
			}

			public bool Selected
			{
				get
				{
					return this.selected;
				}
				set
				{
					if (this.Selected != value)
					{
						this.selected = value;
						this.OnSelectedChanged(EventArgs.Empty);
					}
				}
			}

			public string DisplayName
			{
				get
				{
					return this.displayName;
				}
			}

			private void OnSelectedChanged(EventArgs e)
			{
				if (this.SelectedChanged != null)
					this.SelectedChanged(this, e);
			}
		}

		/// <summary>
		/// Adds the enum key that the handlers switch on to identify the row.
		/// </summary>
		private class UIItem<TItem> : UIItemNonGeneric where TItem : struct
		{
			private readonly TItem name;

			public UIItem(TItem name, string displayName) : base(displayName)
			{
				this.name = name;
			}

			public TItem Name
			{
				get
				{
					return this.name;
				}
			}
		}

		private class UIItemList<TItem> : BindableList<UIItem<TItem>> where TItem : struct
		{
			public UIItemList()
			{
			}

			/// <summary>
			/// Linear search by enum key that returns null when the option is absent. Integer
			/// indexing falls through to the base list's positional indexer.
			/// </summary>
			public UIItem<TItem> this[TItem name]
			{
				get
				{
					foreach (UIItem<TItem> item in this.Items)
					{
						if (item.Name.Equals(name))
						{
							return item;
						}
					}

					return null;
				}
			}

			/// <summary>
			/// Used where the option must exist. A missing option becomes an
			/// InvalidOperationException that names the key, instead of a null dereference later.
			/// </summary>
			public UIItem<TItem> GetRequiredItem(TItem name)
			{
				UIItem<TItem> uiItem = this[name];

				if (uiItem == null)
				{
					throw new InvalidOperationException($"Value for {name} is not expected to be null.");
				}

				return uiItem;
			}
		}
	}
}
