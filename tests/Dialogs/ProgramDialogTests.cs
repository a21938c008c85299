/*
 * Drives the program's top-level dialogs from test code and checks what they leave behind in the
 * settings, the account manager, the printed pages or a new message. Each test registers answers
 * for the dialogs it expects, then opens the form; the answers set controls found by their
 * designer names and press buttons, so renaming a control breaks the test. Because ShowDialog
 * blocks until the dialog closes, every answer is registered before the call or click that opens
 * its dialog, with nested answers for dialogs opened from inside another. Tests that change shared
 * state either restore it in finally or use a random name so repeated runs do not collide in the
 * global account manager.
 */
using System;
using System.ComponentModel;
using System.Drawing.Printing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MailClient.Accounts;
using MailClient.CalDav;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Event;
using MailClient.UI.Forms;
using MailClient.UI.Forms.PrintingForms;
using Microsoft.ConsultingServices.HtmlEditor;
using Xunit;
using static MailClient.Tests.Dialogs.DialogSupport;

namespace MailClient.Tests.Dialogs
{
    /// <summary>
    /// The dialogs of the program as a whole: the options, the accounts, the progress of an
    /// import, the print preview.
    /// </summary>
    [Collection("Dialogs")]
    public class ProgramDialogTests
    {
        [Fact]
        public void CalendarOptionsAreWrittenToTheSettings()
        {
            // The constructor argument 6 is expected to open the dialog on its Calendar tab, which
            // the first assertion inside the answer checks.
            NewFolder(FolderType.Event);
            Settings.Settings settings = Settings.Settings.Instance;
            // The current values are read before the dialog changes them so the finally block can
            // put them back; 0 and true are the defaults used when a key is absent.
            int firstDay = settings.GetIntValue("CalendarFirstDayOfWeek", 0);
            bool monday = settings.GetBoolValue("CalendarWorkDay1", true);
            try
            {
                using (formSettings form = new formSettings(6))
                {
                    Answer<formSettings>(dialog =>
                    {
                        Assert.Equal("Calendar", Find<TabControl>(dialog, "tabs").SelectedTab.Text);
                        // Index 6 is read back as the stored value 6 below, so the test ties the
                        // list position directly to the number kept in CalendarFirstDayOfWeek.
                        Find<ComboBox>(dialog, "comboFirstDay").SelectedIndex = 6;
                        Find<CheckBox>(dialog, "checkWorkDay1").Checked = false;
                        Click(dialog, "buttonOk");
                    });
                    Assert.Equal(DialogResult.OK, form.ShowDialog());
                }
                // Checked after the form is disposed, so the values must already be written when
                // OK closes the dialog.
                Assert.Equal(6, settings.GetIntValue("CalendarFirstDayOfWeek", 0));
                Assert.False(settings.GetBoolValue("CalendarWorkDay1", true));
            }
            finally
            {
                // Runs even when an assertion fails, so other tests reading the settings singleton
                // start from the values this test found.
                settings.SetIntValue("CalendarFirstDayOfWeek", firstDay);
                settings.SetBoolValue("CalendarWorkDay1", monday);
            }
        }

        [Fact]
        public void ASignatureMadeInTheOptionsGoesUnderTheAccountsNewMessages()
        {
            NewFolder(FolderType.Mail);
            MailAccount account = AccountManager.Instance.DefaultLocalAccount;
            // An eight-character random suffix makes the name unique across runs, which the Single
            // lookup below relies on.
            string name = "Work " + Guid.NewGuid().ToString("N").Substring(0, 8);

            using (formSettings form = new formSettings(2))
            {
                Answer<formSettings>(dialog =>
                {
                    // The naming dialog opens from the button click below, so its answer has to be
                    // registered before that click.
                    Answer<formNewSignature>(named =>
                    {
                        Find<TextBox>(named, "textName").Text = name;
                        Click(named, "buttonOk");
                    });
                    Click(dialog, "buttonNewSignature");
                    Find<HtmlEditorControl>(dialog, "editorSignature").InnerText = "Ann Lee\nExample Ltd";
                    Find<ComboBox>(dialog, "comboSignatureAccount").SelectedItem = account;
                    ComboBox forNew = Find<ComboBox>(dialog, "comboSignatureForNew");
                    // The new signature is picked by name out of the list's Signature items;
                    // Single fails the test when the name is missing or appears twice.
                    forNew.SelectedItem = forNew.Items.OfType<MailClient.UI.Mail.Signature>().Single(s => s.Name == name);
                    Click(dialog, "buttonOk");
                });
                Assert.Equal(DialogResult.OK, form.ShowDialog());
            }

            // A new message for the same account must end with the signature text; TrimEnd lets
            // trailing whitespace after it pass.
            using (formSendMail compose = formSendMail.CreateNew("bob@example.org", account))
                Assert.EndsWith("Ann Lee\nExample Ltd", Find<HtmlEditorControl>(compose, "editor").InnerText.TrimEnd());
        }

        /// <summary>
        /// Hands the worker's reports to the form's thread, as the windows' context does in the program
        /// (Mono's hands them to the first thread that used it, and the test threads change).
        /// </summary>
        private sealed class FormContext : SynchronizationContext
        {
            /// <summary>
            /// The form whose thread receives every posted callback.
            /// </summary>
            private readonly Control control;

            public FormContext(Control control)
            {
                this.control = control;
            }

            /// <summary>
            /// Only Post is overridden; BeginInvoke queues the callback on the control's thread, so
            /// the control's handle must exist when the worker reports.
            /// </summary>
            public override void Post(SendOrPostCallback callback, object state)
            {
                control.BeginInvoke(callback, state);
            }
        }

        /// <summary>
        /// Shows the form modally with a FormContext as the current context and always puts the
        /// previous context back, even when ShowDialog throws.
        /// </summary>
        private static DialogResult ShowWithItsOwnContext(Form form)
        {
            SynchronizationContext previous = SynchronizationContext.Current;
            // With AutoInstall off, creating the form's window does not replace the FormContext
            // with the WinForms context; it is switched back on in finally for the other tests.
            WindowsFormsSynchronizationContext.AutoInstall = false;
            SynchronizationContext.SetSynchronizationContext(new FormContext(form));
            try
            {
                return form.ShowDialog();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
                WindowsFormsSynchronizationContext.AutoInstall = true;
            }
        }

        [Fact]
        public void ProgressRunsTheWorkToTheEndOrUntilCancelled()
        {
            bool done = false;
            // The four steps report 25, 50, 75 and 100 percent, each with its own text; done
            // becomes true only if the loop finishes.
            DoWorkEventHandler steps = (sender, e) =>
            {
                for (int i = 1; i <= 4; i++)
                {
                    Thread.Sleep(20);
                    ((BackgroundWorker)sender).ReportProgress(i * 25, "Step " + i);
                }
                done = true;
            };
            // No answer is registered here, so the dialog has to close by itself with OK once the
            // work ends.
            using (formProgress form = new formProgress("Import", steps, true))
                Assert.Equal(DialogResult.OK, ShowWithItsOwnContext(form));
            Assert.True(done);

            bool stopped = false;
            // Spins until the cancel request reaches the worker, then sets e.Cancel so the
            // completed worker is reported as cancelled rather than finished.
            DoWorkEventHandler endless = (sender, e) =>
            {
                while (!((BackgroundWorker)sender).CancellationPending)
                    Thread.Sleep(10);
                e.Cancel = true;
                stopped = true;
            };
            using (formProgress form = new formProgress("Import", endless, true))
            {
                // Clicking Cancel must stop the worker and close the dialog with Cancel; stopped
                // then shows the work saw the request instead of being left running.
                Answer<formProgress>(dialog => Click(dialog, "buttonCancel"));
                Assert.Equal(DialogResult.Cancel, ShowWithItsOwnContext(form));
            }
            Assert.True(stopped);
        }

        [Fact]
        public void PrintPreviewLaysOutTheEventsOverThePages()
        {
            // Mono lays pages out only for an installed printer.
            if (PrinterSettings.InstalledPrinters.Count == 0)
                StartPrinter();
            // Sixty events, each today from 15:00 to 16:00, all in one fresh event folder.
            Folder folder = NewFolder(FolderType.Event);
            for (int i = 0; i < 60; i++)
            {
                EventItem item = new EventItem();
                item.Summary = "Dentist " + i;
                item.Location = "Surgery";
                item.SetStartAndEndLocal(DateTime.Today.AddHours(15), DateTime.Today.AddHours(16));
                folder.EventItems.Add(item);
            }

            using (FormEventPrintPreview preview = new FormEventPrintPreview())
            {
                preview.Events = folder.EventItems.Take(1).ToList();
                // PreviewPrintController collects the pages instead of printing them; a new
                // controller is set before each Print so the two page counts do not mix.
                PreviewPrintController controller = new PreviewPrintController();
                preview.Document.PrintController = controller;
                preview.Document.Print();
                // A single event must fit on exactly one page.
                Assert.Single(controller.GetPreviewPageInfo());

                preview.Events = folder.EventItems.ToList();
                controller = new PreviewPrintController();
                preview.Document.PrintController = controller;
                preview.Document.Print();
                // Sixty events must spread over between 3 and 10 pages, a range rather than an
                // exact count.
                Assert.InRange(controller.GetPreviewPageInfo().Length, 3, 10);
            }
        }

        [Fact]
        public void AccountIsAddedWithItsServersAndRemoved()
        {
            NewFolder(FolderType.Mail);
            string name = "Work " + Guid.NewGuid().ToString("N").Substring(0, 8);

            using (formAccounts form = new formAccounts())
            {
                form.Show();
                // The account-type dialog is accepted with its default selection, which leads to
                // the mail account details dialog answered next.
                Answer<formNewAccount>(dialog => Click(dialog, "buttonOk"));
                Answer<formMailAccountDetail>(dialog =>
                {
                    Find<TextBox>(dialog, "text_General_AccountName").Text = name;
                    Find<TextBox>(dialog, "text_General_Email").Text = "work@example.org";
                    Find<TextBox>(dialog, "text_Servers_IncomingServer").Text = "127.0.0.1";
                    Find<TextBox>(dialog, "text_Servers_OutgoingServer").Text = "127.0.0.1";
                    Find<TextBox>(dialog, "text_Advanced_IncomingPort").Text = "9";
                    Find<TextBox>(dialog, "text_Advanced_OutgoingPort").Text = "9";
                    Click(dialog, "buttonOk");
                });
                // This click opens both answered dialogs in turn; the account exists when it
                // returns.
                Click(form, "buttonAdd");

                // Found by its unique name; Single fails if the add produced no account or two.
                MailAccount account = AccountManager.Instance.LocalAccounts.OfType<MailAccount>().Single(a => a.Configuration.AccountName == name);
                Assert.Equal("work@example.org", account.MailConfiguration.EmailAddress.Address);
                // The new identity binds two accounts, and its receiving one is the POP3 account.
                Assert.Equal(2, account.Accounts.Count());
                Assert.IsType<MailClient.Pop3.Pop3Account>(account.MailConfiguration.PrimaryReceiveAccount);
                ListView list = Find<ListView>(form, "listAccounts");
                // The new row must also be the selected one in the list.
                Assert.Contains(list.Items.Cast<ListViewItem>(), row => row.Text == name && row.Selected);

                // The confirmation box is answered before Remove is clicked, since the click
                // blocks until the box is closed.
                AnswerMessageBox(DialogResult.Yes);
                Click(form, "buttonRemove");

                // Removal marks the configuration Deleted and takes the account out of both the
                // manager and the list view.
                Assert.True(((AccountConfiguration)account.Configuration).Deleted);
                Assert.DoesNotContain(account, AccountManager.Instance.LocalAccounts);
                Assert.DoesNotContain(list.Items.Cast<ListViewItem>(), row => row.Text == name);
                form.Close();
            }
        }

        [Fact]
        public void CalendarAccountIsAddedWithItsLocationToTheIdentity()
        {
            NewFolder(FolderType.Mail);
            // A random path segment makes the location unique, so the account can be found by it
            // below.
            string location = "http://127.0.0.1:9/" + Guid.NewGuid().ToString("N").Substring(0, 8) + "/";

            using (formAccounts form = new formAccounts())
            {
                form.Show();
                Answer<formNewAccount>(dialog =>
                {
                    // Index 2 of the type list is expected to choose the calendar account type, as
                    // the later lookup of a CalDavAccount requires.
                    Find<ComboBox>(dialog, "comboType").SelectedIndex = 2;
                    Click(dialog, "buttonOk");
                });
                // The account's own options panel, in a dialog of its own.
                Answer<Form>(dialog =>
                {
                    Find<TextBox>(dialog, "text_Location").Text = location;
                    Find<TextBox>(dialog, "text_LoginName").Text = "c1";
                    // Left unchecked, this shows up below as Configuration.Enabled being false.
                    Find<CheckBox>(dialog, "check_EnableService").Checked = false;
                    ((Button)dialog.AcceptButton).PerformClick();
                }, dialog => dialog.Controls.OfType<MailClient.CalDav.OptionsControl>().Any());
                Click(form, "buttonAdd");

                CalDavAccount account = AccountManager.Instance.LocalAccounts.OfType<CalDavAccount>().Single(a => a.CalDavConfiguration.Host == location);
                Assert.Equal("c1", account.CalDavConfiguration.Username);
                Assert.False(account.Configuration.Enabled);
                // The calendar account is bound to the default local account rather than to a mail
                // account.
                Assert.Same(AccountManager.Instance.DefaultLocalAccount, account.BindingAccount);
                // The list row carries the account object itself in its Tag.
                Assert.Contains(Find<ListView>(form, "listAccounts").Items.Cast<ListViewItem>(), row => row.Tag == account);

                AnswerMessageBox(DialogResult.Yes);
                Click(form, "buttonRemove");
                Assert.DoesNotContain(account, AccountManager.Instance.LocalAccounts);
                form.Close();
            }
        }

        [Fact]
        public void TheOutgoingServerLogsOnWithALogonOfItsOwn()
        {
            NewFolder(FolderType.Mail);
            string name = "Home " + Guid.NewGuid().ToString("N").Substring(0, 8);

            using (formAccounts form = new formAccounts())
            {
                form.Show();
                Answer<formNewAccount>(dialog => Click(dialog, "buttonOk"));
                Answer<formMailAccountDetail>(dialog =>
                {
                    Find<TextBox>(dialog, "text_General_AccountName").Text = name;
                    Find<TextBox>(dialog, "text_General_Email").Text = "home@example.org";
                    Find<TextBox>(dialog, "text_Servers_IncomingServer").Text = "127.0.0.1";
                    Find<TextBox>(dialog, "text_Servers_OutgoingServer").Text = "127.0.0.1";
                    // Registered inside the details dialog's answer, before the click that opens
                    // the logon dialog.
                    Answer<formOutgoingAuthentication>(logon =>
                    {
                        Find<RadioButton>(logon, "radioLogOnUsing").Checked = true;
                        Find<TextBox>(logon, "textUserName").Text = "sender";
                        Find<TextBox>(logon, "textPassword").Text = "secret";
                        Click(logon, "buttonOk");
                    });
                    // The button is on the Servers page.
                    TabControl pages = Find<TabControl>(dialog, "tabControl1");
                    pages.SelectedTab = pages.TabPages["tabServers"];
                    Click(dialog, "button_Servers_OutgoingAuthentication");
                    Click(dialog, "buttonOk");
                });
                Click(form, "buttonAdd");
                form.Close();
            }

            // Looked up after the accounts form is closed, so the account must stay in the manager
            // once the form is gone.
            MailAccount account = AccountManager.Instance.LocalAccounts.OfType<MailAccount>().Single(a => a.Configuration.AccountName == name);
            MailClient.Smtp.SmtpAccount smtp = (MailClient.Smtp.SmtpAccount)account.MailConfiguration.PrimarySendAccount;
            // Choosing to log on with a name of its own is stored as UseAccountDefaults together
            // with the typed user name and password.
            Assert.Equal(CredentialsModelTypes.UseAccountDefaults, smtp.SMTPConfiguration.AccountCredentialsModel);
            Assert.Equal("sender", smtp.SMTPConfiguration.Username);
            Assert.Equal("secret", smtp.SMTPConfiguration.Password);
        }
    }
}
