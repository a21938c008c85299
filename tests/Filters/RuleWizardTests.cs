using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using MailClient.Filters;
using MailClient.Filters.UserRules;
using MailClient.Mail;
using MailClient.Storage;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Mail;
using MailClient.Storage.Rule;
using MailClient.Tests.Storage;
using MailClient.UI.Forms;
using MailClient.UI.Wizard;
using Microsoft.ConsultingServices.HtmlEditor;
using Xunit;

namespace MailClient.Tests.Filters
{
	/// <summary>
	/// The rule wizard makes a local Sieve rule: a template, the values the preview's links ask
	/// for, Finish; the rule is stored, the folder's "Apply rule" command runs it on the mail
	/// there, and it opens in the wizard again to be changed.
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
	}
}
