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
	/// for, Finish; the rule is stored, runs, and opens in the wizard again.
	/// </summary>
	public class RuleWizardTests
	{
		[Fact]
		public void TheWizardMakesALocalRuleThatFilesMailAndOpensAgain()
		{
			ProfileDomain.Run(ProfileDomain.NewProfile(), MakeRuleInWizard);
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

			Rule.RuleResult result = rule.Execute(new MailParser(new MemoryStream(Encoding.ASCII.GetBytes(
				"From: Boss <boss@example.com>\r\nTo: me@example.org\r\nSubject: Plans\r\n\r\nSee you.\r\n"))));
			Assert.Equal(Rule.RuleAction.DeletePermanent, result.Action);
			Assert.Equal("Plans", Assert.Single(work.MailItems.Cast<MailItem>()).Envelope.Subject);

			wizardRule.ShowWizard(null, rule, null);
			form = Application.OpenForms.OfType<wizardRule>().Single();
			Assert.Equal(new[] { "boss@example.com" }, form.ComposedRule.fromPeopleData);
			Assert.Equal(work.Path, form.ComposedRule.moveToFolderData);
			form.Close();
			Application.DoEvents();
		}
	}
}
