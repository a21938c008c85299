/*
 * Drives the folder dialogs through their named controls as a user would, each test working in a
 * fresh folder from NewFolder so that tests sharing the profile do not see each other's folders. A
 * modal dialog is answered by registering an Answer handler before the call that shows it. That
 * call blocks in the dialog's message loop, and the handler's timer fires inside that loop, finds
 * the visible dialog among the open forms, fills it in and clicks a button. The results are then
 * read back from the returned folder, the folder objects or the dialog's own properties.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MailClient.Filters;
using MailClient.Filters.UserRules;
using MailClient.Storage.Application;
using MailClient.Storage.Rule;
using MailClient.UI.Forms;
using Xunit;
using static MailClient.Tests.Dialogs.DialogSupport;

namespace MailClient.Tests.Dialogs
{
    /// <summary>
    /// The folder dialogs as the folder tree, the search window and the move commands use them.
    /// </summary>
    [Collection("Dialogs")]
    public class FolderDialogTests
    {
        /// <summary>
        /// Depth-first search of the tree for the node whose Tag equals the folder, returning the
        /// first match in preorder, or null when no node matches.
        /// </summary>
        private static TreeNode findNode(TreeNodeCollection nodes, Folder folder)
        {
            foreach (TreeNode node in nodes)
            {
                // Equals is called on the folder rather than on the Tag, so nodes with no Tag are
                // simply skipped.
                if (folder.Equals(node.Tag))
                    return node;
                TreeNode found = findNode(node.Nodes, folder);
                if (found != null)
                    return found;
            }
            return null;
        }

        [Fact]
        public void NewFolderIsMadeInTheParentWithTheKindChosen()
        {
            Folder parent = NewFolder(FolderType.Mail);

            // The handler has to be registered first: Show does not return until the dialog is
            // closed, so anything set up after it would run too late.
            Answer<formNewFolder>(dialog =>
            {
                Find<TextBox>(dialog, "textName").Text = "Projects";
                // Index 1 of the kind list is expected to be the event kind, as the assertion on
                // Type below checks.
                Find<ComboBox>(dialog, "comboType").SelectedIndex = 1;
                Click(dialog, "buttonOk");
            });
            Folder created = formNewFolder.Show(null, parent);

            Assert.Equal("Projects", created.Name);
            Assert.Equal(FolderType.Event, created.Type);
            Assert.Contains(created, parent.Subfolders);
        }

        [Fact]
        public void NewFolderStaysOpenWithoutANameAndClosesWithOne()
        {
            Folder parent = NewFolder(FolderType.Mail);

            // The first click comes with an empty name. The nested handler is registered only
            // after that click, so on a later tick it finds the same dialog, still visible, and
            // completes it.
            Answer<formNewFolder>(dialog =>
            {
                Click(dialog, "buttonOk");
                // Still open: the name is given now.
                Answer<formNewFolder>(still =>
                {
                    Find<TextBox>(still, "textName").Text = "Later";
                    Click(still, "buttonOk");
                });
            });
            Folder created = formNewFolder.Show(null, parent);

            // With ?. a dialog that closed without creating a folder fails this assertion rather
            // than throwing a NullReferenceException.
            Assert.Equal("Later", created?.Name);
        }

        [Fact]
        public void PropertiesRenameAndColourTheFolder()
        {
            Folder folder = NewFolder(FolderType.Event);

            Answer<FormFolderProperties>(dialog =>
            {
                Find<TextBox>(dialog, "textName").Text = "Holidays";
                // As the colour dialog leaves it.
                Find<Button>(dialog, "buttonColor").BackColor = Color.FromArgb(255, 200, 30, 30);
                Find<CheckBox>(dialog, "checkReminders").Checked = false;
                Click(dialog, "buttonOk");
            });
            Assert.Equal(DialogResult.OK, FormFolderProperties.ShowDialog(null, folder));

            Assert.Equal("Holidays", folder.Name);
            // The ARGB integers are compared, so only the channel values count and not how each
            // Color value was built.
            Assert.Equal(Color.FromArgb(255, 200, 30, 30).ToArgb(), folder.Color.ToArgb());
            Assert.False(folder.ProcessReminders);
        }

        [Fact]
        public void CheckingAFolderChecksItsSubfoldersAndOnlyFoldersOfTheKindAreChosen()
        {
            Folder parent = NewFolder(FolderType.Mail);
            // Two mail subfolders and one event subfolder, so that both the recursive check and
            // the filtering by kind can be seen.
            Folder first = parent.CreateFolder(new Folder(FolderType.Mail, "first"));
            Folder second = parent.CreateFolder(new Folder(FolderType.Mail, "second"));
            Folder calendar = parent.CreateFolder(new Folder(FolderType.Event, "calendar"));

            using (formSelectFolder form = new formSelectFolder(null, FolderType.Mail, true, true))
            {
                Answer<formSelectFolder>(dialog =>
                {
                    TreeView tree = Find<TreeView>(dialog, "treeView");
                    // When the dialog is limited to mail folders, the event folder must not appear
                    // in the tree at all.
                    Assert.Null(findNode(tree.Nodes, calendar));
                    // Only the parent is checked; the expected result below also holds its two
                    // mail subfolders.
                    findNode(tree.Nodes, parent).Checked = true;
                    Click(dialog, "buttonOk");
                });
                Assert.Equal(DialogResult.OK, form.ShowDialog());
                // Both sides are sorted by Path, so the comparison does not depend on the order in
                // which the dialog collects the checked folders: parent, first and second make
                // three.
                Assert.Equal(new[] { first, parent, second }.OrderBy(f => f.Path), form.CheckedFolders.OrderBy(f => f.Path));
            }

            // The second dialog is built for event folders, with the two flags that the first
            // dialog had set now cleared, and is read through SelectedFolder.
            using (formSelectFolder form = new formSelectFolder(null, FolderType.Event, false, false))
            {
                Answer<formSelectFolder>(dialog =>
                {
                    TreeView tree = Find<TreeView>(dialog, "treeView");
                    // The mail folder above the calendar is shown but cannot be chosen.
                    tree.SelectedNode = findNode(tree.Nodes, parent);
                    // Selecting a folder of the wrong kind leaves SelectedFolder null rather than
                    // returning the mail folder.
                    Assert.Null(dialog.SelectedFolder);
                    tree.SelectedNode = findNode(tree.Nodes, calendar);
                    Click(dialog, "buttonOk");
                });
                Assert.Equal(DialogResult.OK, form.ShowDialog());
                Assert.Equal(calendar, form.SelectedFolder);
            }
        }

        [Fact]
        public void CheckedRulesAreRunOverTheMessagesOfTheFolder()
        {
            Folder folder = NewFolder(FolderType.Mail);
            Folder invoices = folder.CreateFolder(new Folder(FolderType.Mail, "Invoices"));
            // Only the first message comes from the address named in the rule, so exactly one
            // message should move.
            AddMail(folder, "alice@example.org", "Invoice 7");
            AddMail(folder, "bob@example.org", "Lunch");
            UIRule wizard = new UIRule
            {
                name = "Invoices " + folder.Name,
                fromPeople = true,
                fromPeopleData = new[] { "alice@example.org" },
                moveToFolder = true,
                moveToFolderData = invoices.Path
            };
            // The rule goes into the shared RuleManager, where every later test could see it, so
            // the finally block deletes it even when an assertion fails.
            Rule rule = RuleManager.Instance.CreateRule(wizard.name, true, wizard.invocation, wizard.ToSieve(SieveConversionOptions.NoSpam),
                Rule.RuleScope.AllAccounts, null, RuleType.FilterRule, wizard.Serialize(), UIRule.SieveCodeVersion);
            try
            {
                using (formApplyRule form = new formApplyRule(new[] { folder }))
                {
                    Answer<formApplyRule>(dialog =>
                    {
                        CheckedListBox rules = Find<CheckedListBox>(dialog, "listRules");
                        // The list's items are the rule objects themselves, so the new rule is
                        // found by reference among any others that are stored.
                        rules.SetItemChecked(rules.Items.IndexOf(rule), true);
                        Click(dialog, "buttonApply");
                    });
                    form.ShowDialog();
                }

                // Single also checks the counts: exactly one message stays and exactly one reaches
                // Invoices.
                Assert.Equal("Lunch", folder.MailItems.Single().Envelope.Subject);
                Assert.Equal("Invoice 7", invoices.MailItems.Single().Envelope.Subject);
            }
            finally
            {
                RuleManager.Instance.DeleteRule(rule);
            }
        }
    }
}
