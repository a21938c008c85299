/*
 * Imports a chosen list of Facebook users as contacts on a BackgroundWorker thread.
 * ImportDataWorker creates a contact folder named Facebook under the default contacts folder of
 * the default local account, then turns each user into a ContactComposer, adds any mail addresses
 * found under the user's display name, and stores it. The counters totalCount and alreadyDone
 * drive the progress reports sent to the worker. FacebookUser is a separate bindable row type
 * exposed through Users, while the worker itself reads usersToImport.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Facebook.API;
using Facebook.Entity;
using MailClient.Accounts;
using MailClient.Collections;
using MailClient.Contact;
using MailClient.Mail;
using MailClient.Storage.Application;
using MailClient.Utils;
using MailClient.Storage.Application.Contact;
namespace MailClient.Importers.Facebook
{
    class FacebookImport : IImporterJob
    {
        #region Private variables
        /// <summary>
        /// Set from usersToImport at the start of each run and used as the divisor for the progress
        /// percentage.
        /// </summary>
        int totalCount;
        /// <summary>
        /// Count of users already stored; it is incremented after each contact is added and only
        /// read for progress.
        /// </summary>
        int alreadyDone;
        FacebookAPI facebookAPI;
        private BindableList<FacebookUser> users;
        /// <summary>
        /// The users the worker actually converts, in list order.
        /// </summary>
        List<User> usersToImport;
        #endregion

        #region Public properties

        public BindableList<FacebookUser> Users
        {
            get
            {
                return this.users;
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// The user list is kept by reference, so it is read when the worker runs, not when this is
        /// constructed.
        /// </summary>
        public FacebookImport(FacebookAPI facebookAPI, List<User> usersToImport)
        {
            this.facebookAPI = facebookAPI;
            this.users = new BindableList<FacebookUser>();
            this.usersToImport = usersToImport;
        }
        #endregion

        #region Private methods providers

        /// <summary>
        /// Counts the friend ids returned by the API.
        /// </summary>
        int CalculateTotalCount()
        {
            return facebookAPI.GetFriendIds().Count;
        }
        #endregion


        #region Import data worker

        /// <summary>
        /// DoWork handler: sender must be the BackgroundWorker running it, because progress and
        /// cancellation go through that cast.
        /// </summary>
        public void ImportDataWorker(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            
            // Registers the worker thread with the culture changer, so resource strings used in
            // the progress text follow the current UI culture.
            CultureChanger.Instance.AddThread(Thread.CurrentThread);

            // With an empty list no folder is created, and the run goes straight to the final 100
            // percent report.
            totalCount = this.usersToImport.Count;
            if (totalCount > 0)
            {
                // The new Facebook folder is the target for every contact of this run.
                Folder folder = (AccountManager.Instance.DefaultLocalAccount.GetSpecialFolder(SpecialFolderType.DefaultContacts).CreateFolder(
                    new Folder(FolderType.Contact, "Facebook")));
                try
                {
                    foreach (User user in this.usersToImport)
                    {
                        // Progress is reported before the user is imported, so it reflects
                        // finished users; e.g. 3 of 8 done gives 3/8*100 = 37.5, cast to 37, and
                        // Math.Min caps it at 100.
                        int percentDone = Math.Min((int)(((float)alreadyDone / (float)totalCount) * 100), 100);
                        worker.ReportProgress(percentDone, String.Format(MailClient.Resources.Importers.Facebook.ImportingContact01, alreadyDone, totalCount));


                        // Any sex value other than male or female becomes Unknown.
                        Contact.Gender gender;
                        switch (user.Sex)
                        {
                            case global::Facebook.Entity.Gender.Male:
                                gender = Contact.Gender.Male;
                                break;
                            case global::Facebook.Entity.Gender.Female:
                                gender = Contact.Gender.Female;
                                break;
                            default:
                                gender = Contact.Gender.Unknown;
                                break;

                        }
                        // Joins the present name parts with a space; e.g. "Ann" and "Lee" give
                        // "Ann Lee", and a first name alone keeps a trailing space.
                        string fullName = (String.IsNullOrEmpty(user.FirstName) ? string.Empty : user.FirstName + " ") + (String.IsNullOrEmpty(user.LastName) ? String.Empty : user.LastName);
                        ContactComposer contact = new ContactComposer(
                            ContactType.Contact,
                            gender,
                            user.Birthday.HasValue ? user.Birthday.Value : DateTime.MinValue,
                            new Contact.ContactName(String.Empty, user.FirstName, String.Empty, user.LastName, String.Empty, fullName, String.Empty, String.Empty, String.Empty),
                            fullName,
                            String.Empty,
                            String.Empty,
                            String.Empty,
                            null,
                            null,
                            null,
                            null,
                            null,
                            String.Empty,
                            user.AboutMe,
                            String.Empty,
                            String.Empty,
                            null,
                            null,
                            null,
                            String.Empty,
                            String.Empty,
                            String.Empty,
                            String.Empty,
                            String.Empty,
                            String.Empty,
                            String.Empty,
                            DateTime.MinValue,
                            user.Interests,
                            String.Empty,
                            DateTime.MinValue,
                            DateTime.MinValue,
                            String.Empty,
                            String.Empty,
                            String.Empty,
                            Schedule.ScheduleClass.None,
                            null);
                        // Copies the Facebook picture into a new Bitmap for the contact avatar.
                        contact.Avatar = new Bitmap(user.Picture);
                        int i = 0;
                        // Searches every mail item for addresses whose display name matches the
                        // Facebook name; i counts the matches found.
                        foreach (MailAddress mailAddress in Folder.AllItems.MailItems.FindMailAddressesByDisplayName(user.Name))
                        {
                            // Labels are numbered EMAIL_1, EMAIL_2 and so on, and only the first
                            // match (i == 1) is flagged as the primary address.
                            contact.Emails.Add(new Contact.ContactEmail(new MailAddress(mailAddress.Name, mailAddress.Address), string.Format("EMAIL_{0}", ++i), String.Empty, i == 1));
                        }

                        // Falls back to a second search only when the first one found nothing.
                        if (i == 0 && user.Name != null)
                        {
                            String[] parts = user.Name.Split(new char[] { ' ' });

                            if (parts.Length == 2)
                            {
                                // With exactly two words, the order is swapped and lowercased;
                                // e.g. "Ann Lee" is searched again as "lee ann".
                                String trimmedName = String.Format("{0} {1}", parts[1], parts[0]).ToLowerInvariant();
                                foreach (MailAddress mailAddress in Folder.AllItems.MailItems.FindMailAddressesByDisplayName(trimmedName))
                                {
                                    contact.Emails.Add(new Contact.ContactEmail(new MailAddress(mailAddress.Name, mailAddress.Address), string.Format("EMAIL_{0}", ++i), String.Empty, i == 1));
                                }
                            }
                        }


                        // The contact is stored before the cancellation check, so the user being
                        // processed is kept when a cancel is requested.
                        folder.ContactItems.Add(new ContactItem(contact));
                        this.alreadyDone++;
                        // On cancel the method returns early and skips the final completed report.
                        if (worker.CancellationPending)
                        {
                            e.Cancel = true;
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure stops the whole run, marks it cancelled and shows an error box,
                    // while the contacts already added stay in the folder.
                    e.Cancel = true;
                    MessageBox.Show(MailClient.Resources.Importers.Eml.AnErrorOccuredDuringThe + ex.Message, MailClient.Resources.Importers.Eml.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            // Reached after a normal finish, an empty list or a caught error, but not after a
            // cancel.
            worker.ReportProgress(100, MailClient.Resources.Importers.Eml.Completed);
        }
        #endregion

        #region Public properties

        public String Name
        {
            get
            {
                return MailClient.Resources.Importers.Eml.ImportingFromFolder;
            }
        }

        /// <summary>
        /// Returns the parent folder that the worker creates its Facebook folder under.
        /// </summary>
        public static Folder GetDefaultTargetFolder()
        {
            return AccountManager.Instance.DefaultLocalAccount.GetSpecialFolder(SpecialFolderType.DefaultContacts);
        }
        #endregion

        #region Facebook user type
        /// <summary>
        /// A bindable row with a name, a picture and an Import checkbox value. Only Import can be
        /// changed after construction.
        /// </summary>
        public class FacebookUser
        {
            #region Private variables

            private string firstName;
            private string lastName;
            private Image image;
            private bool import;
            #endregion

            #region Public properties

            public String FirstName
            {
                get
                {
                    return this.firstName;
                }
            }
            public String LastName
            {
                get
                {
                    return this.lastName;
                }
            }
            public Image Image
            {
                get
                {
                    return this.image;
                }
            }
            public bool Import
            {
                get
                {
                    return this.import;
                }
                set
                {
                    this.import = value;
                }
            }
            #endregion

            public FacebookUser(String firstName, String lastName, Image image)
            {
                this.firstName = firstName;
                this.lastName = lastName;
                this.image = image;
                // Each new row starts selected for import.
                this.import = true;
            }
        }
        #endregion
    }

}
