/*
 * Starts the whole program through Program.Main on a new temporary profile and drives its main
 * window from the test thread. A contact stored in the local contacts folder must appear in the
 * contact pane once that folder is selected. Contacts added or removed afterwards must follow.
 * Every UI access goes through Invoke, and each check polls until it holds or times out.
 */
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
			// The profile path reaches Main as ProfileDomain.Current after --profile.
			ProfileDomain.Run(ProfileDomain.NewProfile(), ContactPane);
		}

		private static void ContactPane()
		{
			Thread ui = new Thread(() => MailClient.Program.Main(new[] { "--profile", ProfileDomain.Current }));
			// WinForms needs an STA thread; as a background thread, it cannot keep the test
			// process alive if the window never closes.
			ui.SetApartmentState(ApartmentState.STA);
			ui.IsBackground = true;
			ui.Start();
			formMain window = null;
			Assert.True(waitFor(() =>
			{
				window = MailClient.Program.Initialized ? UIUtils.FindMainForm() : null;
				// Visible is read on the UI thread through Invoke, and only once the handle
				// exists, because Invoke needs one.
				return window != null && window.IsHandleCreated && (bool)window.Invoke(new Func<bool>(() => window.Visible));
			}), "the program did not start");
			// The try block is entered only after startup succeeded, so window is never null in
			// the finally.
			try
			{
				Folder folder = MailClient.Program.AccountManager.DefaultLocalAccount.GetSpecialFolder(SpecialFolderType.DefaultContacts);
				ContactItem carol = contact("Carol", "Smith", "carol@example.org");
				folder.ContactItems.Add(carol);

				// The folder is selected on the UI thread, while the contacts themselves are added
				// from the test thread.
				window.Invoke(new MethodInvoker(() => window.SelectedFolder = folder));
				Assert.True(shows(window, "Carol Smith"), "the contact pane does not show the stored contact");

				// The pane follows the folder while it is shown: a contact added appears, one
				// removed leaves.
				folder.ContactItems.Add(contact("Dan", "Brown", "dan@example.org"));
				Assert.True(shows(window, "Carol Smith", "Dan Brown"), "the added contact does not show");
				folder.ContactItems.Remove(carol);
				Assert.True(shows(window, "Dan Brown"), "the removed contact still shows");
			}
			finally
			{
				// BeginInvoke does not wait for Close; Join then gives the program thread 30
				// seconds to end.
				window.BeginInvoke(new MethodInvoker(window.Close));
				ui.Join(30000);
			}
		}

		private static ContactItem contact(string first, string last, string email)
		{
			ContactComposer contact = new ContactComposer(ContactType.Contact);
			contact.Name.FirstName = first;
			contact.Name.LastName = last;
			contact.Name.DisplayName = first + " " + last;
			contact.Emails.Add(new MailClient.Contact.ContactEmail(new MailAddress(first + " " + last, email), "EMAIL_1", "", true));
			return new ContactItem(contact);
		}

		/// <summary>
		/// Waits until the contact pane is shown and lists exactly these contacts, in any order.
		/// </summary>
		private static bool shows(formMain window, params string[] captions)
		{
			// Both lists are sorted and joined with "|", so order does not matter; a hidden pane,
			// or one with no data, gives an empty string and the wait goes on.
			Array.Sort(captions);
			return waitFor(() => string.Join("|", captions) == (string)window.Invoke(new Func<string>(() =>
			{
				ControlContacts pane = (ControlContacts)window.Controls.Find("contacts", true)[0];
				List<string> shown = new List<string>();
				if (pane.Visible && pane.DataGrid.DataSource != null)
					foreach (ContactItem item in pane.DataGrid.DataSource)
						shown.Add(item.Caption);
				shown.Sort();
				return string.Join("|", shown);
			})));
		}

		private static bool waitFor(Func<bool> condition)
		{
			// Checks every 100 ms for at most 60 seconds; false means the condition never held.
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
