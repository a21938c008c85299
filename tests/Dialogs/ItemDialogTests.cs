/*
 * Opens the event, task, contact and distribution-list windows for a fresh folder, fills their
 * named controls, saves, and reads the stored item back from the folder, then reopens it and edits
 * it where a test checks editing. These item windows are returned open rather than shown modally,
 * so their controls are set directly and Click, which pumps messages once, lets the save run
 * before the next line. Answer is only needed where a click or ShowDialog opens a modal window:
 * the member input box, the contact picker and the folder chooser for a new contact. Single on the
 * folder's item collection checks both the content and that a save stored one item and an edit
 * replaced it.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using MailClient.Contact;
using MailClient.Mail;
using MailClient.Schedule.Recurrence;
using MailClient.Schedule.Task;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Contact;
using MailClient.Storage.Application.Event;
using MailClient.Storage.Application.Task;
using MailClient.UI.Forms;
using Xunit;
using static MailClient.Tests.Dialogs.DialogSupport;

namespace MailClient.Tests.Dialogs
{
    /// <summary>
    /// The windows of events, tasks, contacts and distribution lists, opened as the folder tree
    /// and the lists open them, filled in and saved; the stored items are read back.
    /// </summary>
    [Collection("Dialogs")]
    public class ItemDialogTests
    {
        [Fact]
        public void EventIsStoredWithItsRepetitionAndReminderAndEditedAfterwards()
        {
            Folder folder = NewFolder(FolderType.Event);
            // Tomorrow at 9:00 local time; the recurrence start is expected to be this exact
            // value.
            DateTime start = DateTime.Today.AddDays(1).AddHours(9);

            formEvent form = formEvent.ShowEventForm(folder, start, false);
            Find<TextBox>(form, "textSubject").Text = "Review";
            Find<TextBox>(form, "textLocation").Text = "Room 4";
            // Repeat index 2 is expected to mean weekly, and reminder index 2 ten minutes, per the
            // assertions below.
            Find<ComboBox>(form, "comboRepeat").SelectedIndex = 2;
            Find<CheckBox>(form, "checkUntil").Checked = true;
            Find<DateTimePicker>(form, "dateUntil").Value = start.Date.AddDays(20);
            Find<ComboBox>(form, "comboReminder").SelectedIndex = 2;
            Click(form, "buttonSave");
            // Saving closes the window and disposes it, so the same form object cannot be used for
            // the edit.
            Assert.True(form.IsDisposed);

            EventItem stored = folder.EventItems.Single();
            Assert.Equal("Review", stored.Summary);
            Assert.Equal("Room 4", stored.Location);
            Assert.Equal(RecurringItemType.Recurring, stored.Type);
            Assert.Equal(RecurrenceFrequency.Weekly, stored.Recurrence.Frequency);
            Assert.Equal(start, stored.Recurrence.RecurrenceStart);
            // No end time is set in the form, yet a one-hour duration is expected from what the
            // new-event window starts with.
            Assert.Equal(TimeSpan.FromHours(1), stored.Recurrence.RecurrenceDuration);
            Assert.Equal(TimeSpan.FromMinutes(10), stored.ReminderAdvance);

            // This overload opens the window for an existing item, so its fields start out filled
            // from the stored event.
            formEvent edit = formEvent.ShowEventForm(stored);
            Assert.Equal("Room 4", Find<TextBox>(edit, "textLocation").Text);
            Find<TextBox>(edit, "textSubject").Text = "Weekly review";
            Find<CheckBox>(edit, "checkAllDay").Checked = true;
            Click(edit, "buttonSave");

            // Single again: saving the edit must replace the event, not add a second one.
            stored = folder.EventItems.Single();
            Assert.Equal("Weekly review", stored.Summary);
            Assert.True(stored.IsAllDay);

            // Every week from tomorrow until twenty days later: three days.
            EventItemCollection window = folder.EventItems;
            // The window runs from the day before the start to forty days after it, in UTC, so it
            // is wider than the until date: the count shows that the until date ends the series,
            // since the occurrence twenty-one days after the start would still lie inside it.
            window.Boundaries = new[] { new TimeInterval(start.Date.AddDays(-1).ToUniversalTime(), start.Date.AddDays(40).ToUniversalTime()) };
            Assert.Equal(3, window.Count());
        }

        [Fact]
        public void TaskIsStoredWithDueDateAndProgressAndCompletedAfterwards()
        {
            Folder folder = NewFolder(FolderType.Task);
            DateTime due = DateTime.Today.AddDays(3);

            // The new-task window for the folder, given the current time.
            formTask form = formTask.ShowTaskForm(folder, DateTime.Now);
            Find<TextBox>(form, "textSubject").Text = "Write report";
            Find<CheckBox>(form, "checkDue").Checked = true;
            Find<DateTimePicker>(form, "dateDue").Value = due;
            // Status index 2 is expected to mean in process, and index 3 completed.
            Find<ComboBox>(form, "comboStatus").SelectedIndex = 2;
            Find<NumericUpDown>(form, "numericPercent").Value = 40;
            Click(form, "buttonSave");

            TaskItem stored = folder.TaskItems.Single();
            Assert.Equal("Write report", stored.Summary);
            // Only the date part of the local end is compared, because due is midnight and the
            // stored end may carry a time.
            Assert.Equal(due, stored.EndLocal.Date);
            Assert.Equal(TaskStatus.InProcess, stored.Status);
            Assert.Equal(40, stored.PercentComplete);
            // MinValue stands for no completion time yet.
            Assert.Equal(DateTime.MinValue, stored.Completed);

            formTask edit = formTask.ShowTaskForm(stored);
            Find<ComboBox>(edit, "comboStatus").SelectedIndex = 3;
            Click(edit, "buttonSave");

            stored = folder.TaskItems.Single();
            Assert.Equal(TaskStatus.Completed, stored.Status);
            // Only the status was changed, but completing is expected to raise the 40 left in the
            // form to 100 and to set a completion time.
            Assert.Equal(100, stored.PercentComplete);
            Assert.NotEqual(DateTime.MinValue, stored.Completed);
        }

        [Fact]
        public void ContactIsStoredWithNamesAddressesAndPhonesAndAnEmptiedPhoneGoes()
        {
            Folder folder = NewFolder(FolderType.Contact);

            formContact form = formContact.ShowContactForm(folder);
            Find<TextBox>(form, "textFirstName").Text = "Carol";
            Find<TextBox>(form, "textLastName").Text = "Smith";
            Find<TextBox>(form, "textEmail1").Text = "carol@example.org";
            Find<TextBox>(form, "textMobilePhone").Text = "+1 555 0100";
            Find<TextBox>(form, "workStreet").Text = "1 Main Street";
            Find<TextBox>(form, "workCity").Text = "Springfield";
            Find<TextBox>(form, "textNotes").Text = "Met at the fair";
            Click(form, "buttonSave");

            ContactItem stored = folder.ContactItems.Single();
            // The display name is expected to be built from the two name fields: "Carol" and
            // "Smith" give "Carol Smith".
            Assert.Equal("Carol Smith", stored.Name.DisplayName);
            Assert.Equal("carol@example.org", stored.Email1Address);
            Assert.Equal("+1 555 0100", stored.MobilePhone);
            Assert.Equal("Springfield", stored.WorkAddress.City);
            Assert.Equal("Met at the fair", stored.Comment);

            formContact edit = formContact.ShowContactForm(stored);
            // Clearing the only phone field must remove the number, not store an empty one, as the
            // Empty check below shows.
            Find<TextBox>(edit, "textMobilePhone").Text = "";
            Find<TextBox>(edit, "textEmail2").Text = "carol@work.example";
            Click(edit, "buttonSave");

            stored = folder.ContactItems.Single();
            Assert.Empty(stored.Telephones);
            // Both addresses are sorted, so the check does not depend on how the contact orders
            // its emails.
            Assert.Equal(new[] { "carol@example.org", "carol@work.example" }, stored.Emails.Select(e => e.Email.Address).OrderBy(a => a).ToArray());
        }

        [Fact]
        public void DistributionListKeepsTheMembersTypedIn()
        {
            Folder folder = NewFolder(FolderType.Contact);

            FormDistributionList form = FormDistributionList.ShowDistributionListForm(folder);
            Find<TextBox>(form, "textName").Text = "Team";
            // Registered before buttonAddNew because that click opens the input box modally and
            // does not return until the box is closed.
            Answer<FormInputBox>(box =>
            {
                // Typed in name-and-address form; the member is expected to be split into the name
                // "Dan" and the address.
                Find<TextBox>(box, "textResult").Text = "Dan <dan@example.org>";
                Click(box, "buttonOk");
            });
            Click(form, "buttonAddNew");
            Click(form, "buttonSave");

            ContactItem list = folder.ContactItems.Single();
            Assert.Equal(ContactType.DistributionList, list.Type);
            Assert.Equal("Team", list.Name.DisplayName);
            MailAddress member = list.Emails.Single().Email;
            Assert.Equal("dan@example.org", member.Address);
            Assert.Equal("Dan", member.Name);
        }

        [Fact]
        public void AddressesArePickedFromTheContacts()
        {
            Folder folder = NewFolder(FolderType.Contact);
            // A unique address, so that the filter matches only this contact even though other
            // tests add contacts to the same profile.
            string address = "erin-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.org";
            ContactComposer erin = new ContactComposer(ContactType.Contact);
            erin.Name.DisplayName = "Erin";
            erin.Emails.Add(new MailClient.Contact.ContactEmail(new MailAddress("Erin", address), "EMAIL_1", "", true));
            folder.ContactItems.Add(new ContactItem(erin));

            using (formSelectContact form = new formSelectContact(formSelectContact.SelectContactType.ChooseEmail, false))
            {
                Answer<formSelectContact>(dialog =>
                {
                    Find<TextBox>(dialog, "textFilter").Text = address;
                    ListView list = Find<ListView>(dialog, "listContacts");
                    // Setting the filter text is expected to narrow the list at once, to this one
                    // contact.
                    Assert.Equal(1, list.Items.Count);
                    list.Items[0].Selected = true;
                    Click(dialog, "buttonOk");
                });
                Assert.Equal(DialogResult.OK, form.ShowDialog());
                // The chosen address is expected in the text with a trailing semicolon as
                // separator.
                Assert.Equal(address + ";", form.textUsers.Text);
            }
        }

        [Fact]
        public void AnAddressIsAddedToTheContactFolderChosenAndItsWindowOpens()
        {
            Folder folder = NewFolder(FolderType.Contact);
            string address = "dan-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.org";

            using (FormCreateContactInFolder form = new FormCreateContactInFolder(new MailAddress("Dan", address)))
            {
                Answer<FormCreateContactInFolder>(dialog =>
                {
                    // The folder is set on the folder chooser directly instead of being clicked in
                    // its tree.
                    Find<MailClient.UI.Controls.controlFolders>(dialog, "folders").SelectedFolder = folder;
                    Find<TextBox>(dialog, "textName").Text = "Dan Brown";
                    Click(dialog, "buttonOk");
                });
                Assert.Equal(DialogResult.OK, form.ShowDialog());
            }

            ContactItem stored = folder.ContactItems.Single();
            Assert.Equal("Dan Brown", stored.Name.DisplayName);
            Assert.Equal(address, stored.Email1Address);
            // After OK, the new contact's window is left open as a non-modal form and found among
            // the open forms.
            formContact window = Application.OpenForms.OfType<formContact>().Single();
            Assert.Equal(address, Find<TextBox>(window, "textEmail1").Text);
            // Closing it keeps it out of Application.OpenForms, where later OfType lookups in
            // other tests would find it.
            window.Close();
        }
    }
}
