/*
 * Tests the advanced query the search dialog builds by running it against a folder of parsed
 * messages. The first test fills in the advanced panel inside a shown dialog, with a nested answer
 * for the folder picker; the second sets only the time range on a form that is never shown and
 * reads AdvancedQuery straight away. addMail builds each message from raw header text, and all
 * walks the picker's tree so the folder can be ticked at any depth.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using MailClient.Mail;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Mail;
using MailClient.UI.Forms;
using Xunit;
using static MailClient.Tests.Dialogs.DialogSupport;

namespace MailClient.Tests.Dialogs
{
    /// <summary>
    /// The search window as the main window opens it: the advanced query it builds finds the
    /// messages of the folder chosen through Browse.
    /// </summary>
    [Collection("Dialogs")]
    public class SearchDialogTests
    {
        [Fact]
        public void AdvancedSearchFindsTheMessagesOfTheChosenFolder()
        {
            Folder folder = NewFolder(FolderType.Mail);
            // Of the three messages, only one has both the sender given below and the word in its
            // subject.
            AddMail(folder, "alice@example.org", "Quarterly figures");
            AddMail(folder, "carol@example.org", "Quarterly figures");
            AddMail(folder, "alice@example.org", "Lunch");

            using (formSearch form = new formSearch())
            {
                Answer<formSearch>(dialog =>
                {
                    Click(dialog, "buttonAdvanced");
                    Assert.False(Find<Panel>(dialog, "panelSimple").Visible);
                    Find<ComboBox>(dialog, "combo_Advanced_Standard_Words").Text = "figures";
                    Find<ComboBox>(dialog, "combo_Advanced_Standard_Where").SelectedIndex = 1;
                    Find<TextBox>(dialog, "text_Advanced_Standard_From").Text = "alice@example.org";
                    Answer<formSelectFolder>(select =>
                    {
                        TreeView tree = Find<TreeView>(select, "treeView");
                        // The whole tree is walked because the test folder may sit below other
                        // nodes rather than at the top level.
                        foreach (TreeNode node in all(tree.Nodes))
                            if (folder.Equals(node.Tag))
                                node.Checked = true;
                        Click(select, "buttonOk");
                    });
                    // Browse opens the folder picker answered above, whose choice then appears in
                    // the folders text box.
                    Click(dialog, "button_Advanced_Browse");
                    Assert.Equal(folder.DisplayName, Find<TextBox>(dialog, "text_Advanced_Folders").Text);
                    Click(dialog, "buttonAdvancedSearch");
                });
                Assert.Equal(DialogResult.OK, form.ShowDialog());
                Assert.Equal(formSearch.SearchTypeEnum.Advanced, form.SearchType);
                Assert.Equal(folder, form.Folders.Single());

                // The query is applied to the single chosen folder; Single requires exactly one
                // match.
                MailItem found = form.Folders.Single().CreateFilteredFolder(form.AdvancedQuery).MailItems.Single();
                Assert.Equal("Quarterly figures", found.Envelope.Subject);
                Assert.Equal("alice@example.org", found.Envelope.From.Address);
            }
        }

        /// <summary>
        /// "This month" finds the messages from the first of the month on, not those of the day
        /// before.
        /// </summary>
        [Fact]
        public void ThisMonthFindsOnlyTheMessagesOfThisMonth()
        {
            // Midnight on the first of the current month: on the 15th, AddDays(1 - 15) goes back
            // 14 days.
            DateTime first = DateTime.Now.Date.AddDays(1 - DateTime.Now.Day);
            Folder folder = NewFolder(FolderType.Mail);
            // Twelve hours before that midnight falls on the last day of the previous month, and
            // twelve hours after it falls inside this month.
            addMail(folder, "Last month", first.AddHours(-12));
            addMail(folder, "This month", first.AddHours(12));

            using (formSearch form = new formSearch())
            {
                // Index 6 of the time list is expected to mean this month; the form is never
                // shown, so only its constructor has run when AdvancedQuery is read.
                Find<ComboBox>(form, "combo_Advanced_Standard_Time").SelectedIndex = 6;
                MailItem found = folder.CreateFilteredFolder(form.AdvancedQuery).MailItems.Single();
                Assert.Equal("This month", found.Envelope.Subject);
            }
        }

        private static void addMail(Folder folder, string subject, DateTime date)
        {
            // The zzz format gives an offset like +01:00, and dropping the colon gives +0100, the
            // form a Date header carries.
            string sent = date.ToString("ddd, d MMM yyyy HH:mm:ss ", CultureInfo.InvariantCulture) + date.ToString("zzz", CultureInfo.InvariantCulture).Replace(":", "");
            folder.MailItems.Add(new MailItem(new MailParser(new MemoryStream(Encoding.ASCII.GetBytes(
                "From: alice@example.org\r\nTo: bob@example.org\r\nSubject: " + subject + "\r\nDate: " + sent + "\r\n\r\nText\r\n")))));
        }

        /// <summary>
        /// Pre-order, depth first: each node is yielded before all of its children.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<TreeNode> all(TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                yield return node;
                foreach (TreeNode child in all(node.Nodes))
                    yield return child;
            }
        }
    }
}
