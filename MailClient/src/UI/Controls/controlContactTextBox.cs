/*
 * Suggests mail addresses under an address text box. Typing in the focused box raises
 * SuggestionNeeded; a handler calls SetContactsSuggestions, which queries all items for matching
 * contacts and passes up to MaxEntries addresses to showSuggestions. showSuggestions fills a
 * ListView placed on the form just below the box and selects its first row. ProcessCmdKey moves
 * that selection with the arrow keys, and choose copies the selected Suggestion's Value into the
 * box while the choosing flag keeps that change from raising SuggestionNeeded again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using MailClient.Contact;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Contact;
using MailClient.Storage.Query;

namespace MailClient.UI.Controls
{
    /// <summary>
    /// A text box for a mail address that offers matching contacts while the user types: on
    /// each change it raises SuggestionNeeded, and the handler fills the list below the box
    /// (SetContactsSuggestions). Enter, Tab or a click takes the selected suggestion.
    /// </summary>
    public class controlContactTextBox : TextBox
    {
        /// <summary>
        /// One offered value: the text shown and the text the box takes.
        /// </summary>
        public class Suggestion
        {
            private readonly string text;
            private readonly string value;

            public Suggestion(string text, string value)
            {
                this.text = text;
                this.value = value;
            }

            public string Text
            {
                get { return text; }
            }

            public string Value
            {
                get { return value; }
            }
        }

        public class SuggestionNeededEventArgs : EventArgs
        {
            private readonly string text;

            public SuggestionNeededEventArgs(string text)
            {
                this.text = text;
            }

            /// <summary>
            /// What the user typed.
            /// </summary>
            public string Text
            {
                get { return text; }
            }
        }

        /// <summary>
        /// The suggestion list, shown under the box on its form while it has entries.
        /// </summary>
        protected ListView listView;

        private int maxEntries = 10;
        /// <summary>
        /// True only while choose sets Text, so OnTextChanged does not ask for new suggestions for
        /// a value just taken.
        /// </summary>
        private bool choosing;

        public event EventHandler<SuggestionNeededEventArgs> SuggestionNeeded;

        public controlContactTextBox()
        {
            listView = new ListView();
            listView.View = View.Details;
            listView.HeaderStyle = ColumnHeaderStyle.None;
            listView.FullRowSelect = true;
            listView.MultiSelect = false;
            listView.HideSelection = false;
            listView.Columns.Add(String.Empty, -2);
            listView.Visible = false;
            listView.TabStop = false;
            listView.Click += delegate { choose(); };
        }

        /// <summary>
        /// The most suggestions the list shows.
        /// </summary>
        public int MaxEntries
        {
            get { return maxEntries; }
            set { maxEntries = value; }
        }

        /// <summary>
        /// Offers the contacts whose name or an address starts with the text, as
        /// "Name &lt;address&gt;".
        /// </summary>
        public void SetContactsSuggestions(string text)
        {
            List<Suggestion> suggestions = new List<Suggestion>();
            if (!String.IsNullOrEmpty(text))
            {
                QueryCondition[] conditions =
                {
                    new FieldQuery("displayName", text, FieldQuery.QueryMatchType.StartsWith),
                    new FieldQuery("firstName", text, FieldQuery.QueryMatchType.StartsWith),
                    new FieldQuery("lastName", text, FieldQuery.QueryMatchType.StartsWith),
                    new FieldQuery("address", text, FieldQuery.QueryMatchType.StartsWith)
                };
                // The four StartsWith conditions on the display, first and last names and the
                // address are combined in one BooleanQuery and run as a filtered view of
                // Folder.AllItems.
                Folder found = Folder.AllItems.CreateFilteredFolder(new QueryDefinition(new BooleanQuery(false, conditions)));
                foreach (ContactItem contact in found.ContactItems)
                {
                    foreach (IContactEmail email in contact.Emails)
                    {
                        // Each address of a contact becomes a row of its own; addresses with a
                        // null Email are skipped, and once the cap is reached the remaining
                        // addresses are skipped too.
                        if (email.Email == null || suggestions.Count >= maxEntries)
                        {
                            continue;
                        }
                        string value = email.Email.ToString();
                        suggestions.Add(new Suggestion(value, value));
                    }
                    // Ends the search at the cap, so with MaxEntries 10 no contact after the tenth
                    // address is read; a MaxEntries of zero or less gives no suggestions.
                    if (suggestions.Count >= maxEntries)
                    {
                        break;
                    }
                }
            }
            showSuggestions(suggestions);
        }

        private void showSuggestions(List<Suggestion> suggestions)
        {
            listView.BeginUpdate();
            listView.Items.Clear();
            foreach (Suggestion suggestion in suggestions)
            {
                ListViewItem item = new ListViewItem(suggestion.Text);
                item.Tag = suggestion;
                listView.Items.Add(item);
            }
            listView.EndUpdate();

            Form form = FindForm();
            // A box not yet on a form has nowhere to show the list, so it stays hidden; an empty
            // text also arrives here with no suggestions.
            if (suggestions.Count == 0 || form == null)
            {
                listView.Visible = false;
                return;
            }

            // The list lives on the form, not in the box's parent, so it can lie over the controls
            // below the box; it is added once and only moved on later calls.
            if (listView.Parent != form)
            {
                form.Controls.Add(listView);
            }
            // The box's bottom-left corner is in its parent's coordinates, so it goes through
            // screen coordinates into the form's.
            Point location = form.PointToClient(Parent.PointToScreen(new Point(Left, Bottom)));
            int rowHeight = listView.GetItemRect(0).Height;
            // Height fits every row: three suggestions with 17-pixel rows give 3 * 17 + 4 = 55
            // pixels; GetItemRect(0) is valid because an empty list returned above.
            listView.SetBounds(location.X, location.Y, Width, rowHeight * suggestions.Count + 4);
            listView.Columns[0].Width = Width - 4;
            // Selecting the first row lets Enter or Tab take the top suggestion at once.
            listView.Items[0].Selected = true;
            listView.BringToFront();
            listView.Visible = true;
        }

        /// <summary>
        /// Takes the selected suggestion into the box and closes the list.
        /// </summary>
        private void choose()
        {
            if (listView.SelectedItems.Count > 0)
            {
                Suggestion suggestion = (Suggestion)listView.SelectedItems[0].Tag;
                choosing = true;
                Text = suggestion.Value;
                // Puts the caret after the taken value so typing continues at the end.
                SelectionStart = Text.Length;
                choosing = false;
            }
            listView.Visible = false;
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            // Only text changed while the box has focus asks for suggestions; text set while it is
            // unfocused does not.
            if (!choosing && Focused && SuggestionNeeded != null)
            {
                SuggestionNeeded(this, new SuggestionNeededEventArgs(Text));
            }
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (listView.Visible && listView.Items.Count > 0)
            {
                int index = listView.SelectedIndices.Count > 0 ? listView.SelectedIndices[0] : 0;
                switch (keyData)
                {
                    case Keys.Down:
                        // Moves clamp at the ends: with three rows, Down on row 2 stays on row 2,
                        // and Up on row 0 stays on row 0; with no selected row the move counts
                        // from row 0.
                        listView.Items[Math.Min(index + 1, listView.Items.Count - 1)].Selected = true;
                        return true;
                    case Keys.Up:
                        listView.Items[Math.Max(index - 1, 0)].Selected = true;
                        return true;
                    case Keys.Enter:
                    case Keys.Tab:
                        choose();
                        // Returning true consumes the key, so while the list is shown Tab does not
                        // move the focus and Enter goes no further; keys with modifiers, such as
                        // Shift+Tab, match no case and pass on.
                        return true;
                    case Keys.Escape:
                        listView.Visible = false;
                        return true;
                }
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        protected override void OnLeave(EventArgs e)
        {
            base.OnLeave(e);
            // Hides the list when the box loses focus, unless the list itself has the focus.
            if (!listView.Focused)
            {
                listView.Visible = false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The list is not among this box's child controls, so the box disposes it itself.
                listView.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
