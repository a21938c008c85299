/*
 * Fills an Outlook profile through its object model, runs the Outlook importer over its folders,
 * and checks what lands under the fallback mail account's Outlook import folder. FillOutlook
 * builds a Personal Folders store with one mail, one contact, one weekly series and one task; the
 * second test builds only a calendar with a monthly last-Friday series. In both tests, the
 * importer's RootFolders are reached by reflection and marked for import before ImportRun runs the
 * job.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MailClient.Accounts;
using MailClient.Importers;
using MailClient.Importers.Outlook;
using MailClient.Schedule.Recurrence;
using MailClient.Storage;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Event;
using MailClient.Tests.Storage;
using Microsoft.Office.Interop.Outlook;
using Xunit;
using Folder = MailClient.Storage.Application.Folder;

namespace MailClient.Tests.Importers
{
    public class OutlookImportTests
    {
        [Fact]
        public void MailContactsSeriesAndTasksOfEveryFolderAreImported()
        {
            ProfileDomain.Run(ProfileDomain.NewProfile(), Import);
        }

        /// <summary>
        /// Fills the Outlook the importer talks to (a stand-in holding its store in memory).
        /// </summary>
        private static void FillOutlook()
        {
            MAPIFolder store = ApplicationClass.Profile.Folders.Add("Personal Folders");

            MAPIFolder inbox = store.Folders.Add("Inbox", OlDefaultFolders.olFolderInbox);
            MailItem mail = (MailItem)inbox.Items.Add(OlItemType.olMailItem);
            mail.Subject = "Budget";
            mail.Body = "See the figures.";
            mail.SenderName = "Ann Lee";
            mail.SenderEmailAddress = "ann@example.org";
            mail.Recipients.Add("bob@example.org");
            mail.SentOn = mail.ReceivedTime = new DateTime(2021, 6, 1, 10, 0, 0);
            // UnRead false, the marked flag and the attachment are what the test expects to see as
            // HasBeenRead, Flagged and HasAttachments.
            mail.UnRead = false;
            mail.FlagStatus = OlFlagStatus.olFlagMarked;
            string figures = ProfileDomain.Current + "figures.txt";
            File.WriteAllText(figures, "1, 2, 3");
            // The attachment is a real file under the profile directory, written just before it is
            // attached.
            mail.Attachments.Add(figures);

            MAPIFolder contacts = store.Folders.Add("Contacts", OlDefaultFolders.olFolderContacts);
            ContactItem carl = (ContactItem)contacts.Items.Add(OlItemType.olContactItem);
            carl.FirstName = "Carl";
            carl.LastName = "Jones";
            carl.Email1Address = "carl@example.org";
            carl.MobileTelephoneNumber = "+1 555 0101";

            // Every Monday three times from 7 June 2021; the second one is deleted.
            MAPIFolder calendar = store.Folders.Add("Calendar", OlDefaultFolders.olFolderCalendar);
            AppointmentItem standup = (AppointmentItem)calendar.Items.Add(OlItemType.olAppointmentItem);
            standup.Subject = "Standup";
            // These times carry no DateTimeKind, so the checks below compare dates after
            // converting the imported UTC start to local time.
            standup.Start = new DateTime(2021, 6, 7, 10, 0, 0);
            standup.End = new DateTime(2021, 6, 7, 10, 30, 0);
            RecurrencePattern pattern = standup.GetRecurrencePattern();
            pattern.RecurrenceType = OlRecurrenceType.olRecursWeekly;
            pattern.DayOfWeekMask = OlDaysOfWeek.olMonday;
            pattern.NoEndDate = false;
            pattern.Occurrences = 3;
            // Deleting 14 June leaves 7 and 21 June of the three Mondays.
            pattern.Exceptions.AddDeleted(new DateTime(2021, 6, 14, 10, 0, 0));

            MAPIFolder tasks = store.Folders.Add("Tasks", OlDefaultFolders.olFolderTasks);
            TaskItem report = (TaskItem)tasks.Items.Add(OlItemType.olTaskItem);
            report.Subject = "File the report";
            report.DueDate = new DateTime(2021, 6, 30);
            report.Status = OlTaskStatus.olTaskInProgress;
            report.PercentComplete = 50;
        }

        private static void Import()
        {
            FillOutlook();

            IImporterJob job = ImportRun.Create("MailClient.Importers.Outlook.OutlookImport");
            // Every folder is chosen, as the import menu does.
            Stack<OutlookImportFolder> pending = new Stack<OutlookImportFolder>((List<OutlookImportFolder>)job.GetType().GetProperty("RootFolders").GetValue(job));
            while (pending.Count > 0)
            {
                OutlookImportFolder folder = pending.Pop();
                folder.Import = true;
                foreach (OutlookImportFolder subfolder in folder.SubFolders)
                    pending.Push(subfolder);
            }

            ImportRun.Run(job);

            // The import is expected under an Outlook import folder of the fallback mail account,
            // with one subfolder per Outlook store.
            Folder store = ImportRun.Sub(ImportRun.Sub(AccountManager.Instance.FallbackMailAccount.AccountFolder, "Outlook import"), "Personal Folders");

            MailClient.Storage.Application.Mail.MailItem budget = ImportRun.Sub(store, "Inbox").MailItems.Single();
            Assert.Equal("Budget", budget.Envelope.Subject);
            Assert.Equal("ann@example.org", budget.Envelope.From.Address);
            Assert.Equal("bob@example.org", budget.Envelope.To.Single().Address);
            // Masking with the three flags checks that they are set, whatever other flags the mail
            // has.
            MailFlags flags = MailFlags.HasBeenRead | MailFlags.Flagged | MailFlags.HasAttachments;
            Assert.Equal(flags, budget.Flags & flags);

            MailClient.Storage.Application.Contact.ContactItem carl = ImportRun.Sub(store, "Contacts").ContactItems.Single();
            Assert.Equal("Carl Jones", carl.Name.DisplayName);
            Assert.Equal("carl@example.org", carl.Emails.Single().Email.Address);

            EventItemCollection events = ImportRun.Sub(store, "Calendar").EventItems;
            events.Boundaries = new[] { new TimeInterval(new DateTime(2021, 6, 1, 0, 0, 0, DateTimeKind.Utc), new DateTime(2021, 6, 30, 0, 0, 0, DateTimeKind.Utc)) };
            // The 14 June occurrence is expected to be missing because it was deleted in Outlook.
            Assert.Equal(new[] { 7, 21 }, events.Select(e => e.StartUtc.ToLocalTime().Day).OrderBy(d => d).ToArray());

            Assert.Equal("File the report", ImportRun.Sub(store, "Tasks").TaskItems.Single().Summary);
        }

        [Fact]
        public void AMonthlySeriesOnTheLastFridayFallsOnTheLastFridayOfEveryMonth()
        {
            ProfileDomain.Run(ProfileDomain.NewProfile(), ImportLastFriday);
        }

        private static void ImportLastFriday()
        {
            // Outlook's Instance 5 is the last one: June 2021 has four Fridays, July five.
            MAPIFolder calendar = ApplicationClass.Profile.Folders.Add("Personal Folders").Folders.Add("Calendar", OlDefaultFolders.olFolderCalendar);
            AppointmentItem review = (AppointmentItem)calendar.Items.Add(OlItemType.olAppointmentItem);
            review.Subject = "Review";
            // 28 May 2021 is a Friday before the window checked below, so only the occurrences
            // from June on are listed.
            review.Start = new DateTime(2021, 5, 28, 10, 0, 0);
            review.End = new DateTime(2021, 5, 28, 11, 0, 0);
            RecurrencePattern pattern = review.GetRecurrencePattern();
            pattern.RecurrenceType = OlRecurrenceType.olRecursMonthNth;
            pattern.DayOfWeekMask = OlDaysOfWeek.olFriday;
            // No end is set, so the series runs past the window; the window keeps one occurrence
            // in June and one in July.
            pattern.Instance = 5;

            IImporterJob job = ImportRun.Create("MailClient.Importers.Outlook.OutlookImport");
            // Unlike the first test, only the stores and their direct subfolders are marked, which
            // reaches the Calendar created directly under Personal Folders.
            foreach (OutlookImportFolder store in (List<OutlookImportFolder>)job.GetType().GetProperty("RootFolders").GetValue(job))
            {
                store.Import = true;
                foreach (OutlookImportFolder subfolder in store.SubFolders)
                    subfolder.Import = true;
            }
            ImportRun.Run(job);

            Folder personal = ImportRun.Sub(ImportRun.Sub(AccountManager.Instance.FallbackMailAccount.AccountFolder, "Outlook import"), "Personal Folders");
            EventItemCollection events = ImportRun.Sub(personal, "Calendar").EventItems;
            // The window runs from 1 June to 1 August UTC, covering exactly two months.
            events.Boundaries = new[] { new TimeInterval(new DateTime(2021, 6, 1, 0, 0, 0, DateTimeKind.Utc), new DateTime(2021, 8, 1, 0, 0, 0, DateTimeKind.Utc)) };
            // The expected dates are 25 June, the last of June's four Fridays, and 30 July, July's
            // fifth, compared as local dates.
            Assert.Equal(new[] { "06-25", "07-30" }, events.Select(e => e.StartUtc.ToLocalTime().ToString("MM-dd")).OrderBy(d => d).ToArray());
        }
    }
}
