/*
 * Lets controlContactTextBox act as a DataGridView cell editor through
 * IDataGridViewEditingControl. Suggestions are capped at five and filled from contacts whenever
 * SuggestionNeeded fires. While the suggestion list is visible, the cell value is the suggestion
 * under the pointer or the selected one; otherwise it is the typed text. Each text change marks
 * the value changed and the grid's current cell dirty, so EditingControlDataGridView must be set
 * before the text changes.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using MailClient.Communication.Servers;
using Google.GData.Client;
using Google.GData.Extensions;
using MailClient.Plugins.GoogleIntegration;
using MailClient.UI.Controls.controlAddressTextBox;
using MailClient.Storage.Application;
using MailClient.Storage.ClassExtensions;


namespace MailClient.UI.Controls.controlFreebusy
{
    public class controlDataGridContactTextBox : controlContactTextBox, IDataGridViewEditingControl
    {
        /// <summary>
        /// The control takes on the cell's font and colors so editing looks like the cell it
        /// replaces.
        /// </summary>
        public void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle)
        {
            Font = dataGridViewCellStyle.Font;
            ForeColor = dataGridViewCellStyle.ForeColor;
            BackColor = dataGridViewCellStyle.BackColor;
        }

        private int rowIndex;

        private DataGridView dataGridView;

        private bool valueChanged = false;

        public DataGridView EditingControlDataGridView
        {
            get
            {
                return dataGridView;
            }
            set
            {
                dataGridView = value;
            }
        }

        public object EditingControlFormattedValue
        {
            get
            {
                // The item under the mouse wins over the selection. If the pointer is over no
                // item, at least one item must be selected, or SelectedItems[0] throws.
                if (listView.Visible)
                {
                    Point pt = listView.PointToClient(Control.MousePosition);
                    ListViewItem ch = listView.GetItemAt(pt.X, pt.Y);
                    controlContactTextBox.Suggestion suggestion;
                    if (ch != null)
                    {
                        suggestion = ch.Tag as controlContactTextBox.Suggestion;
                    }
                    else
                    {
                        suggestion = listView.SelectedItems[0].Tag as controlContactTextBox.Suggestion;
                    }
                    return suggestion.Value;
                }
                else
                {
                    return this.Text;
                }
            }

            set
            {
                // Non-string values are ignored and the current text is kept.
                if (value is string)
                {
                    this.Text = (string)value;
                }
            }
        }

        public int EditingControlRowIndex
        {
            get
            {
                return rowIndex;
            }
            set
            {
                rowIndex = value;
            }
        }

        public bool EditingControlValueChanged
        {
            get
            {
                return valueChanged;
            }
            set
            {
                valueChanged = value;
            }
        }

        public bool EditingControlWantsInputKey(Keys keyData, bool dataGridViewWantsInputKey)
        {
            // Returning true for every key keeps arrows, Enter and similar keys in the text box
            // instead of letting the grid handle them.
            return true;
        }

        public Cursor EditingPanelCursor
        {
            get { return base.Cursor; }
        }

        public object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
        {
            return EditingControlFormattedValue;
        }

        public void PrepareEditingControlForEdit(bool selectAll)
        {
            // Only the width is matched to the current cell; selectAll has no effect.
            Width = dataGridView.CurrentCell.Size.Width;
        }

        public bool RepositionEditingControlOnValueChange
        {
            get { return false; }
        }

        public controlDataGridContactTextBox() : base()
        {
            MaxEntries = 5;
            SuggestionNeeded += new EventHandler<SuggestionNeededEventArgs>(controlDataGridContactTextBox_SuggestionNeeded);
        }

        void controlDataGridContactTextBox_SuggestionNeeded(object sender, SuggestionNeededEventArgs e)
        {
            SetContactsSuggestions(e.Text);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            valueChanged = true; // Just needed this line to work when a suggestion is selected
            // Tells the grid the cell was edited so it commits the value when editing ends.
            this.EditingControlDataGridView.NotifyCurrentCellDirty(true);
        }
    }
}
