/*
 * Imports every contact from the Google account's contacts feed into a "Google" folder under the
 * fallback mail account's default contacts folder, running as a BackgroundWorker DoWork handler.
 * It signs in with the account's username and password, then fetches the group feed and the
 * contact feed. Each entry is mapped into a ContactComposer: split name, avatar, emails, phones,
 * addresses, organization and IM handles. The contact is filed into a subfolder named after one of
 * its groups. Progress and cancellation go through the worker, and any failure ends the import
 * with a message box.
 */
using System;
using System.Windows.Forms;
using MailClient.Accounts;
using MailClient.Contact;
using MailClient.IM;
using MailClient.Storage.Application;
using Google.GData.Contacts;
using Google.GData.Client;
using System.Drawing;
using MailClient.Storage.Application.Contact;

namespace MailClient.Importers.Google
{
	/// <summary>
	/// Google contacts Importer
	/// </summary>
	class GoogleContactsImport : IImporterJob
	{
		/// <summary>
		/// Progress counters: totalCount is the number of feed entries and alreadyDone the number
		/// of contacts stored so far.
		/// </summary>
		private int totalCount = 0;
		private int alreadyDone = 0;
		private IAccount account;

		public GoogleContactsImport(IAccount account)
		{
			this.account = account;
		}

		/// <summary>
		/// The sender must be the BackgroundWorker itself and must allow progress reports, since
		/// ReportProgress is called on it unchecked; otherwise the resulting exception reaches the
		/// general catch below.
		/// </summary>
		public void ImportDataWorker(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			System.ComponentModel.BackgroundWorker bckrWorker = sender as System.ComponentModel.BackgroundWorker;

			try
			{
				var cs = new ContactsService("zaltaVik");
				cs.setUserCredentials(account.Configuration.Username, account.Configuration.Password);

				GroupsQuery groupsQuery = new ContactsQuery(GroupsQuery.CreateGroupsUri(account.Configuration.Username));
				GroupsFeed groupsFeed = cs.Query(groupsQuery);

				var query = new ContactsQuery(ContactsQuery.CreateContactsUri("default"));
				var books = cs.Query(query);

				// With zero entries the loop never runs, so the percentage division below never
				// divides by zero.
				totalCount = books.Entries.Count;

				// Contacts stored before a later failure stay in these folders; the catch blocks
				// below do not remove them.
				var rootFolder = AccountManager.Instance.FallbackMailAccount.GetSpecialFolder(SpecialFolderType.DefaultContacts).CreateFolder(new Folder(FolderType.Contact, "Google"));

				foreach (ContactEntry entry in books.Entries)
				{
					// Percentage of contacts done before this one, capped at 100; for example 3
					// done of 12 gives 25.
					var progress = (int)Math.Min((float)alreadyDone / (float)totalCount * 100, 100);
					bckrWorker.ReportProgress(progress, String.Format(Resources.Importers.Google.ImportingContact01, alreadyDone, totalCount));

					// Splitting on single spaces: "A B C D" gives first A, middle B, last "C D";
					// "A B" gives first and last; one token gives only a first name. The display
					// name joins first and last and leaves out the middle name, so "A B C D" shows
					// as "A C D".
					string[] tmp = entry.Title.Text.Split(new char[] { ' ' });
					string firstname, middlename, lastname, prefix;
					firstname = string.Empty;
					middlename = string.Empty;
					lastname = string.Empty;
					prefix = string.Empty;

					if (tmp.Length >= 3)
					{
						   firstname = tmp[0];
						middlename = tmp[1];
						for (int j = 2; j < tmp.Length; j++)
						{
							if(j > 2){ lastname += " "; }
							lastname += tmp[j];
						}
					}
					else if (tmp.Length == 2)
					{
						firstname = tmp[0];
						lastname = tmp[1];
					}
					else if (tmp.Length == 1)
					{
						firstname = tmp[0];
					}

					string displayName = (string.IsNullOrEmpty(firstname) ? string.Empty : firstname + " ") +
						(string.IsNullOrEmpty(lastname) ? string.Empty : lastname);


					ContactComposer composer = new ContactComposer(
							ContactType.Contact,
							Gender.Unknown,
							DateTime.MinValue,
							new Contact.ContactName(prefix, firstname, middlename, lastname, string.Empty, displayName, string.Empty, string.Empty, string.Empty),
							displayName,
							string.Empty,
							string.Empty,
							string.Empty,
							null,
							null,
							null,
							null,
							null,
							string.Empty,
							entry.Summary.Text,
							string.Empty,
							string.Empty,
							null,
							null,
							null,
							string.Empty,
							string.Empty,
							string.Empty,
							string.Empty,
							string.Empty,
							string.Empty,
							string.Empty,
							DateTime.MinValue,
							string.Empty,
							string.Empty,
							DateTime.MinValue,
							DateTime.MinValue,
							string.Empty,
							string.Empty,
							string.Empty,
							Schedule.ScheduleClass.None,
							null);

					//avatar
					try
					{
						// Photo URIs ending in "/0" are skipped without a request; any download or
						// decode error just leaves the contact without an avatar.
						if (!entry.PhotoUri.AbsoluteUri.EndsWith("/0"))
						{
							var request = cs.RequestFactory.CreateRequest(GDataRequestType.Query, entry.PhotoUri);
							using (request as IDisposable)
							{
								request.Execute();
								using (var stream = request.GetResponseStream())
								using (var photo = new Bitmap(stream))
								{
									// The bitmap is copied so the avatar stays usable after the
									// response stream and the decoded bitmap are disposed.
									composer.Avatar = new Bitmap(photo);
								}
							}
						}
					}
					catch { }

					// Emails are labelled in feed order as EMAIL_1, EMAIL_2 and so on.
					int index = 1;
					foreach (global::Google.GData.Extensions.EMail email in entry.Emails)
					{
						composer.Emails.Add(new Contact.ContactEmail(new Mail.MailAddress(string.Empty, email.Address),string.Format("EMAIL_{0}", index), string.Empty, email.Primary));
						index++;
					}

					var homeCounter = 1;
					var workCounter = 1;
					var cellCounter = 1;
					var faxCounter = 1;
					var otherCounter = 1;
					// Each phone kind keeps its own counter, so home, mobile, home gives HOME_1,
					// CELL_1, HOME_2. Home is checked before Work, and unmatched kinds become
					// OTHER_n.
					foreach (global::Google.GData.Extensions.PhoneNumber telephone in entry.Phonenumbers)
					{
						string label = string.Empty;
						if (telephone.Home)
						{
							label = string.Format("HOME_{0}", homeCounter);
							homeCounter++;
						}
						else if (telephone.Work)
						{
							label = string.Format("WORK_{0}", workCounter);
							workCounter++;
						}
						else if (telephone.Rel == "http://schemas.google.com/g/2005#mobile")
						{
							label = string.Format("CELL_{0}", cellCounter);
							cellCounter++;
						}
						else if (telephone.Rel == "http://schemas.google.com/g/2005#fax")
						{
							label = string.Format("FAX_{0}", faxCounter);
							faxCounter++;
						}
						else
						{
							label = string.Format("OTHER_{0}", otherCounter);
							otherCounter++;
						}
						composer.Telephones.Add(new Contact.ContactTelephone(string.Empty, telephone.Value, string.Empty, label, string.Empty, telephone.Primary));
					}

					// Address labels restart at 1 and use only HOME, WORK and OTHER.
					homeCounter = 1;
					workCounter = 1;
					otherCounter = 1;
					foreach (global::Google.GData.Extensions.PostalAddress address in entry.PostalAddresses)
					{
						string name = string.Empty;
						if (address.Home)
						{
							name = string.Format("HOME_{0}", homeCounter);
							homeCounter++;
						}
						else if (address.Work)
						{
							name = string.Format("WORK_{0}", workCounter);
							workCounter++;
						}
						else
						{
							name = string.Format("OTHER_{0}", otherCounter);
							otherCounter++;
						}

						var parser = new ContactAddressParser();
						try
						{
							// Line breaks are turned into CRLF before parsing; an address the
							// parser rejects is dropped silently while its label number stays
							// used.
							parser.UpdateData(address.Value.Replace("\n", "\r\n"));
							composer.Addresses.Add(parser.GetAddress(name));
						}
						catch { }

					}

					if (entry.Organizations.Count > 0)
					{
						composer.Organization = entry.Organizations[0].Name == null ? string.Empty : entry.Organizations[0].Name;
					}

					foreach (global::Google.GData.Extensions.IMAddress im in entry.IMs)
					{
						IMType protocol;
						if (im.Protocol == "http://schemas.google.com/g/2005#GOOGLE_TALK") { protocol = IMType.GoogleTalk; }
						else if (im.Protocol == "http://schemas.google.com/g/2005#AIM") { protocol = IMType.AIM; }
						else if (im.Protocol == "http://schemas.google.com/g/2005#YAHOO") { protocol = IMType.Yahoo; }
						else if (im.Protocol == "http://schemas.google.com/g/2005#SKYPE") { protocol = IMType.Skype; }
						else if (im.Protocol == "http://schemas.google.com/g/2005#MSN") { protocol = IMType.MSN; }
						else if (im.Protocol == "http://schemas.google.com/g/2005#ICQ") { protocol = IMType.ICQ; }
						else if (im.Protocol == "http://schemas.google.com/g/2005#JABBER") { protocol = IMType.Jabber; }
						else { protocol = IMType.Unknown; }

						var cim = new Contact.ContactIM(im.Address, protocol, im.Address, string.Empty, im.Address, null, OnlineStatus.Unknown, string.Empty, string.Empty, null);
						cim.BoundAccount = MailClient.IM.Common.GetSuitableIMAccount(cim);
						composer.InstantMessengers.Add(cim);
					}

					if (entry.Organizations.Count > 0)
					{
						composer.Organization = entry.Organizations[0].Name == null ? string.Empty : entry.Organizations[0].Name;
					}

					Folder folder = rootFolder;

					// Only the contact's last group membership is matched. Its href, with "/base/"
					// replaced by "/full/", is compared against each group's self URI, and the
					// first match decides the subfolder.
					if (entry.GroupMembership.Count > 0)
					{
						foreach (var g in groupsFeed.Entries)
						{
							if ((g as AtomEntry).SelfUri.Content == entry.GroupMembership[entry.GroupMembership.Count - 1].HRef.Replace("/base/", "/full/"))
							{
								string gName = ((AtomEntry)g).Title.Text;
								// A "System Group: " prefix is stripped so the folder gets the
								// bare group name.
								if (gName.StartsWith("System Group: "))
								{
									gName = gName.Substring("System Group: ".Length);
								}

								folder = rootFolder.CreateFolder(new Folder(FolderType.Contact, gName));
								break; //add to the first group we found
							}
						}
					}


					var ci = new ContactItem(composer);
					folder.ContactItems.Add(ci);

					alreadyDone++;

					// Cancellation is checked after the current contact is stored, so stopping
					// keeps every contact handled so far.
					if (bckrWorker.CancellationPending)
					{
						e.Cancel = true;
						return;
					}
				}

				bckrWorker.ReportProgress(100, Resources.Importers.Eml.Completed);
			}
			catch(InvalidCredentialsException)
			{
				MessageBox.Show(Resources.Importers.Google.AuthenticationFailed, Resources.Importers.Eml.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			catch(Exception)
			{
				MessageBox.Show(Resources.Importers.Google.ErrorOccured, Resources.Importers.Eml.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
		}

		/// <summary>
		/// The display name comes from the shared importer resource string.
		/// </summary>
		public string Name
		{
			get
			{
				return Resources.Importers.Eml.ImportingFromFolder;
			}
		}
	}
}
