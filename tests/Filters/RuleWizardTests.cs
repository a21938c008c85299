using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using MailClient.Accounts;
using MailClient.Accounts.Rules;
using MailClient.Commands;
using MailClient.Filters;
using MailClient.Filters.UserRules;
using MailClient.Mail;
using MailClient.Protocols.RalroVan;
using MailClient.Storage;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Mail;
using MailClient.Storage.Rule;
using MailClient.Tests.Storage;
using MailClient.UI.Controls.ControlDataGrid;
using MailClient.UI.Forms;
using MailClient.UI.Wizard;
using Microsoft.ConsultingServices.HtmlEditor;
using Xunit;
using static MailClient.Tests.Dialogs.DialogSupport;

namespace MailClient.Tests.Filters
{
	/// <summary>
	/// The rule wizard makes a local Sieve rule: a template, the values the preview's links ask
	/// for, Finish; the rule is stored, the folder's "Apply rule" command runs it on the mail
	/// there, and it opens in the wizard again to be changed. A rule for a server account is
	/// turned into that server's rule with the same meaning.
	/// </summary>
	public class RuleWizardTests
	{
		[Fact]
		public void TheWizardMakesALocalRuleThatFilesMailAndOpensAgain()
		{
			string profile = ProfileDomain.NewProfile();
			ProfileDomain.Run(profile, MakeRuleInWizard);
			ProfileDomain.Run(profile, EditedRuleAfterRestart);
		}

		private static void MakeRuleInWizard()
		{
			// As the start does, before any window hands work to the interface thread.
			MailClient.UI.Marshaling.Initialize();
			Folder work = Local.Root.CreateFolder(new Folder(FolderType.Mail, "Work"));

			wizardRule.ShowWizard(null, (IRule)null, null);
			wizardRule form = Application.OpenForms.OfType<wizardRule>().Single();
			Application.DoEvents();

			// The first template, "from somebody to a folder", is chosen when the wizard opens.
			UIRule composed = form.ComposedRule;
			Assert.True(composed.fromPeople && composed.moveToFolder);
			composed.fromPeopleData = new[] { "boss@example.com" };
			composed.moveToFolderData = work.Path;
			composed.dataEntered = true;

			// A link of the preview is followed in the wizard, not in the view.
			HtmlEditorBrowser preview = (HtmlEditorBrowser)form.Controls.Find("htmlEditorBrowser", true).Single();
			Assert.False(preview.Navigate("wizardrule://invocation"));
			Application.DoEvents();
			Assert.Equal(Rule.RuleInvocation.OnSend, composed.invocation);
			preview.Navigate("wizardrule://invocation");
			Application.DoEvents();
			Assert.Equal(Rule.RuleInvocation.OnReceive, composed.invocation);
			Assert.NotEmpty(preview.InnerHtml);

			Wizard wizard = form.Controls.OfType<Wizard>().Single();
			wizard.Finish();
			Application.DoEvents();
			Assert.True(form.IsDisposed);

			Rule rule = Assert.Single(MailFilterManager.Instance.UserRules.GetRules());
			Assert.False(string.IsNullOrEmpty(rule.Name));
			Assert.Equal(RuleType.FilterRule, rule.Type);
			Assert.Equal(Rule.RuleInvocation.OnReceive, rule.Invocation);

			// The folder's "Apply rule" command runs the checked rule over the folder's mail.
			Folder unsorted = Local.Root.CreateFolder(new Folder(FolderType.Mail, "Unsorted"));
			foreach (string from in new[] { "Boss <boss@example.com>", "friend@example.net" })
				unsorted.MailItems.Add(new MailItem(new MailParser(new MemoryStream(Encoding.ASCII.GetBytes(
					"From: " + from + "\r\nTo: me@example.org\r\nSubject: From " + from + "\r\n\r\nSee you.\r\n")))));
			formApplyRule apply = new formApplyRule(new Folder[] { unsorted });
			apply.Show();
			CheckedListBox rules = (CheckedListBox)apply.Controls.Find("listRules", true).Single();
			Assert.Same(rule, rules.Items.Cast<Rule>().Single());
			rules.SetItemChecked(0, true);
			((Button)apply.Controls.Find("buttonApply", true).Single()).PerformClick();
			apply.Close();
			Application.DoEvents();
			Assert.Equal("From Boss <boss@example.com>", Assert.Single(work.MailItems.Cast<MailItem>()).Envelope.Subject);
			Assert.Equal("From friend@example.net", Assert.Single(unsorted.MailItems.Cast<MailItem>()).Envelope.Subject);

			wizardRule.ShowWizard(null, rule, null);
			form = Application.OpenForms.OfType<wizardRule>().Single();
			Assert.Equal(new[] { "boss@example.com" }, form.ComposedRule.fromPeopleData);
			Assert.Equal(work.Path, form.ComposedRule.moveToFolderData);

			// Finish on an opened rule changes that rule.
			Folder later = Local.Root.CreateFolder(new Folder(FolderType.Mail, "Later"));
			form.ComposedRule.moveToFolderData = later.Path;
			form.Controls.OfType<Wizard>().Single().Finish();
			Application.DoEvents();
			Assert.Same(rule, Assert.Single(MailFilterManager.Instance.UserRules.GetRules()));
		}

		[Fact]
		public void TheRulesWindowListsMovesAndDeletesARuleMadeThroughThePreviewsLinks()
		{
			ProfileDomain.Run(ProfileDomain.NewProfile(), RuleFromTheRulesWindow);
		}

		/// <summary>
		/// As the Tools menu's Rules window is used: New opens the wizard, where the template and
		/// the preview's links are clicked; the rule is listed, moved up, applied and deleted.
		/// </summary>
		private static void RuleFromTheRulesWindow()
		{
			MailClient.UI.Marshaling.Initialize();
			Folder invoices = Local.Root.CreateFolder(new Folder(FolderType.Mail, "Invoices"));
			Rule first = MailFilterManager.Instance.UserRules.CreateRule("First", true, Rule.RuleInvocation.OnReceive, "keep;", Rule.RuleScope.AllAccounts, null, false, "");
			FormRuleManager manager = new FormRuleManager();
			manager.Show();
			Click(manager, "buttonNew");

			wizardRule wizard = Application.OpenForms.OfType<wizardRule>().Single();
			Find<ControlDataGrid>(wizard, "dataGrid_Templates_Templates").FocusedIndex = 1;
			LinkLabel preview = Find<HtmlEditorBrowser>(wizard, "htmlEditorBrowser").Controls.OfType<LinkLabel>().Single();
			Answer<FormInputBox>(box =>
			{
				Find<TextBox>(box, "textResult").Text = "Invoice";
				Click(box, "buttonOk");
			});
			clickLink(preview, "specific words");
			Answer<formSelectFolder>(select =>
			{
				TreeView tree = Find<TreeView>(select, "treeView");
				tree.SelectedNode = tree.Nodes.Cast<TreeNode>().SelectMany(node => node.Nodes.Cast<TreeNode>()).Single(node => invoices.Equals(node.Tag));
				Click(select, "buttonOk");
			});
			clickLink(preview, "a specific folder");
			Assert.Equal("After the message has been received\nwith 'Invoice' in the subject\nmove it to Invoices\n", preview.Text);
			wizard.Controls.OfType<Wizard>().Single().Finish();
			Application.DoEvents();

			// The window lists the new rule, by the name the wizard gave it, after the first.
			ListBox list = Find<ListBox>(manager, "listRules");
			Rule rule = (Rule)list.Items[1];
			Assert.Equal("After the message has been received with 'Invoice' in the subject move it to Invoices", rule.Name);
			list.SelectedItem = rule;
			Click(manager, "buttonUp");
			Assert.Equal(new[] { rule, first }, list.Items.Cast<Rule>());
			Assert.Equal(new[] { rule, first }, MailFilterManager.Instance.UserRules.GetRules());

			Folder unsorted = Local.Root.CreateFolder(new Folder(FolderType.Mail, "Unsorted"));
			AddMail(unsorted, "ann@example.org", "Invoice 7");
			AddMail(unsorted, "ann@example.org", "Lunch");
			formApplyRule apply = new formApplyRule(new[] { unsorted });
			apply.Show();
			Find<CheckedListBox>(apply, "listRules").SetItemChecked(0, true);
			Click(apply, "buttonApply");
			apply.Close();
			Assert.Equal("Invoice 7", Assert.Single(invoices.MailItems.Cast<MailItem>()).Envelope.Subject);

			AnswerMessageBox(DialogResult.Yes);
			Click(manager, "buttonDelete");
			Assert.Equal(new[] { first }, list.Items.Cast<Rule>());
			Assert.Equal(new[] { first }, MailFilterManager.Instance.UserRules.GetRules());
			manager.Close();
		}

		/// <summary>
		/// Clicks the link of the preview that shows the text.
		/// </summary>
		private static void clickLink(LinkLabel preview, string text)
		{
			LinkLabel.Link link = preview.Links.Cast<LinkLabel.Link>().Single(l => preview.Text.Substring(l.Start, l.Length) == text);
			typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(preview, new object[] { new LinkLabelLinkClickedEventArgs(link) });
			Application.DoEvents();
		}

		private static void EditedRuleAfterRestart()
		{
			MailClient.UI.Marshaling.Initialize();
			Rule rule = Assert.Single(MailFilterManager.Instance.UserRules.GetRules());
			Assert.Contains("\"" + Local.Get("Later").Path + "\"", rule.SieveCode);
			wizardRule.ShowWizard(null, rule, null);
			wizardRule form = Application.OpenForms.OfType<wizardRule>().Single();
			Assert.Equal(Local.Get("Later").Path, form.ComposedRule.moveToFolderData);
			form.Close();
			Application.DoEvents();
		}

		/// <summary>
		/// A server account that keeps its rules as conditions and actions of its own; its server
		/// refuses every rule.
		/// </summary>
		private class ServerRulesAccount : RalroVanAccount, IServerRulesAccount
		{
			public IAccountConfiguration Configuration => null;
			public SieveConversionOptions SieveConversionOptions => SieveConversionOptions.NoSpam;
			public bool SupportsRuleDisable => false;
			public event EventHandler<RuleEventArgs> RuleRemoved { add { } remove { } }
			public IAccount GetBindingAccount() => new MailAccountConfiguration("server", "server", "server@localhost", string.Empty, "server", string.Empty, true, true).Account;
			public CompletionEventArgs SetRule(IRule rule, CancellationToken cancellationToken) => new CompletionEventArgs(new InvalidOperationException("Refused"));
		}

		[Fact]
		public void AServerRuleMatchesWhenAllItsConditionsDo()
		{
			UIRule composed = new UIRule { wordsInSubject = true, wordsInSubjectData = new[] { "Invoice" }, withSize = true, withSizeMin = 10, withSizeMax = 100, markAsRead = true };
			RalroVanRule rule = (RalroVanRule)wizardRule.ConvertComposedRuleToServerRule(composed, new ServerRulesAccount());
			Assert.Equal(3, rule.ServerRule.Conditions.Count);
			Assert.Equal(MailClient.Protocols.RalroVan.Mail.Objects.ConditionType.And, rule.ServerRule.ConditionType);
		}

		/// <summary>
		/// A rule the server refuses leaves the wizard open, warning on the wizard's own thread.
		/// </summary>
		[Fact]
		public void ARuleTheServerRefusesIsReportedOnTheWizardsThread()
		{
			ProfileDomain.Run(ProfileDomain.NewProfile(), RefusedServerRule);
		}

		private static void RefusedServerRule()
		{
			MailClient.UI.Marshaling.Initialize();
			wizardRule.ShowWizard(null, (IRule)null, new ServerRulesAccount());
			wizardRule form = Application.OpenForms.OfType<wizardRule>().Single();
			Application.DoEvents();
			form.ComposedRule.fromPeopleData = new[] { "boss@example.com" };
			form.ComposedRule.moveToFolder = false;
			form.ComposedRule.markAsRead = true;

			// Another thread closes the warning, noting the thread that shows it.
			int warningThread = 0;
			ThreadPool.QueueUserWorkItem(state =>
			{
				Form warning = null;
				SpinWait.SpinUntil(() =>
				{
					// The list can change while it is read here.
					try { warning = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm"); }
					catch (InvalidOperationException) { }
					return warning != null;
				}, 20000);
				warning?.Invoke(new MethodInvoker(() => { warningThread = Thread.CurrentThread.ManagedThreadId; warning.Close(); }));
			});
			form.Controls.OfType<Wizard>().Single().Finish();
			SpinWait.SpinUntil(() => { Application.DoEvents(); return warningThread != 0; }, 20000);

			Assert.Equal(Thread.CurrentThread.ManagedThreadId, warningThread);
			Assert.False(form.IsDisposed);
			form.Dispose();
		}
	}
}
