using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using MailClient.Contact;
using MailClient.Mail;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Contact;
using MailClient.Tests.Storage;
using MailClient.UI;
using MailClient.UI.Controls;
using MailClient.UI.Forms;
using Xunit;

namespace MailClient.Tests.Contacts
{
	/// <summary>
	/// The contact jobs of the main window, with the program started through Program.Main on a
	/// temporary profile.
	/// </summary>
	[Collection("Program")]
	public class ContactsTests
	{
		[Fact]
		public void TheContactsFolderOfTheLocalAccountShowsItsStoredContactsInTheContactPane()
		{
			ProfileDomain.Run(ProfileDomain.NewProfile(), ContactPane);
		}

		private static void ContactPane()
		{
			Thread ui = new Thread(() => MailClient.Program.Main(new[] { "--profile", ProfileDomain.Current }));
			ui.SetApartmentState(ApartmentState.STA);
			ui.IsBackground = true;
			ui.Start();
			formMain window = null;
			Assert.True(waitFor(() =>
			{
				window = MailClient.Program.Initialized ? UIUtils.FindMainForm() : null;
				return window != null && window.IsHandleCreated && (bool)window.Invoke(new Func<bool>(() => window.Visible));
			}), "the program did not start");
			try
			{
				Folder folder = MailClient.Program.AccountManager.DefaultLocalAccount.GetSpecialFolder(SpecialFolderType.DefaultContacts);
				ContactComposer carol = new ContactComposer(ContactType.Contact);
				carol.Name.FirstName = "Carol";
				carol.Name.LastName = "Smith";
				carol.Name.DisplayName = "Carol Smith";
				carol.Emails.Add(new MailClient.Contact.ContactEmail(new MailAddress("Carol Smith", "carol@example.org"), "EMAIL_1", "", true));
				folder.ContactItems.Add(new ContactItem(carol));

				window.Invoke(new MethodInvoker(() => window.SelectedFolder = folder));
				string[] shown = null;
				Assert.True(waitFor(() => (shown = (string[])window.Invoke(new Func<string[]>(() =>
				{
					ControlContacts pane = (ControlContacts)window.Controls.Find("contacts", true)[0];
					List<string> captions = new List<string>();
					if (pane.Visible && pane.DataGrid.DataSource != null)
						foreach (ContactItem contact in pane.DataGrid.DataSource)
							captions.Add(contact.Caption);
					return captions.ToArray();
				}))).Length > 0), "the contact pane shows no contact");
				Assert.Equal(new[] { "Carol Smith" }, shown);
			}
			finally
			{
				window.BeginInvoke(new MethodInvoker(window.Close));
				ui.Join(30000);
			}
		}

		private static bool waitFor(Func<bool> condition)
		{
			DateTime end = DateTime.Now.AddSeconds(60);
			while (DateTime.Now < end)
			{
				if (condition())
					return true;
				Thread.Sleep(100);
			}
			return false;
		}
	}
}
