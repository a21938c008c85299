using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using MailClient.Accounts;
using MailClient.Mail;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Mail;
using DataStore = MailClient.Storage.Data.DataStore;

namespace MailClient.Tests.Dialogs
{
    /// <summary>
    /// The dialog tests run one after another and apart from the other tests: windows and their
    /// text drawing are not safe to use from several threads at once.
    /// </summary>
    [Xunit.CollectionDefinition("Dialogs", DisableParallelization = true)]
    public class DialogCollection
    {
    }

    /// <summary>
    /// What the dialog tests share: the profile (in a temporary folder, shared with the other
    /// tests that open one in this process), a folder of their own in the local account, and ways
    /// to work a window as a user does: find a control by name, answer a modal dialog.
    /// </summary>
    internal static class DialogSupport
    {
        private static readonly object profileLock = new object();

        /// <summary>
        /// A new folder of the kind under the local account's root.
        /// </summary>
        public static Folder NewFolder(FolderType type)
        {
            lock (profileLock)
            {
                if (Settings.Settings.Instance == null)
                {
                    string folder = Path.Combine(Path.GetTempPath(), "mc-dialogs-" + Guid.NewGuid().ToString("N"));
                    Directory.CreateDirectory(folder);
                    Settings.Settings.Instance = new Settings.Settings(new DataStore(Path.Combine(folder, "settings.dat")));
                }
                if (string.IsNullOrEmpty(Settings.Settings.Instance.GetValue("DBLocation", null)))
                {
                    string folder = Path.Combine(Path.GetTempPath(), "mc-dialogs-" + Guid.NewGuid().ToString("N"));
                    Directory.CreateDirectory(folder);
                    Settings.Settings.Instance.SetValue("DBLocation", folder + Path.DirectorySeparatorChar);
                }
                Folder root = AccountManager.Instance.DefaultLocalAccount.AccountFolder;
                return root.CreateFolder(new Folder(type, type + "-" + Guid.NewGuid().ToString("N").Substring(0, 8)));
            }
        }

        /// <summary>
        /// Adds the printer of the print previews (printer/start.sh).
        /// </summary>
        public static void StartPrinter([System.Runtime.CompilerServices.CallerFilePath] string path = "")
        {
            string script = Path.Combine(Path.GetDirectoryName(path), "printer", "start.sh");
            using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("bash", "\"" + script + "\"") { UseShellExecute = false }))
            {
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException("printer/start.sh failed");
            }
        }

        /// <summary>
        /// Stores a short message in the folder.
        /// </summary>
        public static void AddMail(Folder folder, string from, string subject)
        {
            folder.MailItems.Add(new MailItem(new MailParser(new MemoryStream(Encoding.ASCII.GetBytes(
                "From: " + from + "\r\nTo: bob@example.org\r\nSubject: " + subject + "\r\nDate: Tue, 1 Jun 2021 10:00:00 +0000\r\n\r\nText\r\n")))));
        }

        /// <summary>
        /// The control of the form with the name.
        /// </summary>
        public static T Find<T>(Control form, string name) where T : Control
        {
            Control[] found = form.Controls.Find(name, true);
            if (found.Length == 0)
                throw new InvalidOperationException(form.Name + " has no control " + name);
            return (T)found[0];
        }

        /// <summary>
        /// Clicks the button of the form with the name.
        /// </summary>
        public static void Click(Control form, string name)
        {
            Find<Button>(form, name).PerformClick();
            Application.DoEvents();
        }

        /// <summary>
        /// Once a dialog of the type is shown (by what runs next), acts on it as the user would.
        /// </summary>
        public static void Answer<T>(Action<T> answer) where T : Form
        {
            Answer<T>(answer, delegate(T form) { return true; });
        }

        /// <summary>
        /// Once a dialog of the type that matches is shown, acts on it as the user would.
        /// </summary>
        public static void Answer<T>(Action<T> answer, Predicate<T> match) where T : Form
        {
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms)
                {
                    T dialog = form as T;
                    if (dialog != null && dialog.Visible && match(dialog))
                    {
                        timer.Stop();
                        timer.Dispose();
                        answer(dialog);
                        return;
                    }
                }
            };
            timer.Start();
        }

        /// <summary>
        /// Answers the next message box with the button of the result.
        /// </summary>
        public static void AnswerMessageBox(DialogResult result)
        {
            // The message box returns the result its form is closed with.
            Answer<Form>(delegate(Form box) { box.DialogResult = result; },
                delegate(Form form) { return form.GetType().Name.Contains("MessageBox"); });
        }
    }
}
