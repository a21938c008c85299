using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using MailClient.Mail;
using MailClient.Storage.Application.Mail;
using MailClient.Tests.Storage;
using MailClient.UI;
using MailClient.UI.Notifications;
using Xunit;

namespace MailClient.Tests.Notifications
{
    /// <summary>
    /// Notifications as the program sets them up: the Notifier with its handlers and the
    /// presenter it picks.
    /// </summary>
    public class NotificationTests
    {
        [Fact]
        public void NewMailIsShownInANotificationWindowUntilItIsHandled()
        {
            ProfileDomain.Run(ProfileDomain.NewProfile(), NewMail);
        }

        private static IMail Mail(string from, string subject)
        {
            string text = "From: " + from + "\r\nTo: bob@example.org\r\nSubject: " + subject + "\r\n" +
                "Content-Type: text/plain; charset=utf-8\r\n\r\nText.\r\n";
            return new MailParser(new MemoryStream(Encoding.ASCII.GetBytes(text)));
        }

        /// <summary>
        /// Lets the windows' thread work until the condition holds.
        /// </summary>
        private static void PumpUntil(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            Assert.True(condition());
        }

        private static Form NotificationWindow()
        {
            return Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Alice");
        }

        private static void NewMail()
        {
            Marshaling.Initialize();
            Notifier.Initialize();
            Notifier notifier = Notifier.Instance;
            notifier.InitNotificationHandlers(GUITrayIcon.Instance);
            Assert.IsType<FormNotificationPresenter>(notifier.GetPresenter());
            notifier.ShowNotifications();

            try
            {
                notifier.AddNotification(Mail("Alice <alice@example.org>", "Figures"), Local.Account);
                PumpUntil(() => NotificationWindow() != null);
                Assert.Single(notifier.GetPopupNotifications(notifier.MailNotificationHandler));

                // Clicking the window carries out the handler's action, which handles the
                // notification: its window closes and it leaves the lists.
                Notification shown = notifier.GetPopupNotifications(notifier.MailNotificationHandler).Single();
                notifier.MailNotificationHandler.PerformAction(shown, string.Empty, null);
                PumpUntil(() => NotificationWindow() == null);
                Assert.Empty(notifier.GetPopupNotifications(notifier.MailNotificationHandler));

                // The messages of one receive show in one window that counts them.
                notifier.AddGroupedNotification(new[] { Mail("Alice <alice@example.org>", "One"), Mail("Dan <dan@example.org>", "Two") }, Local.Account, null);
                PumpUntil(() => Application.OpenForms.Cast<Form>().Any(f => f.Text.EndsWith("(2)")));
            }
            finally
            {
                Notifier.Uninitialize();
            }
        }
    }
}
