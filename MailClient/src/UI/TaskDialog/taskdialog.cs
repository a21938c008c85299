/*
 * Builds and shows a modal Windows Forms dialog with a bold instruction, body text, an optional
 * icon, an optional verification check box and a row of buttons. Show gathers custom and common
 * buttons into text/result pairs and lays them out wrapped at half the screen width. It
 * right-aligns short rows, places the labels above the buttons, then runs the form modally. Event
 * handlers on the form write into the instance fields verificationFlagChecked and customResult,
 * and Show reads both after ShowDialog returns to build its result.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace MailClient.UI.TaskDialog
{
    /// <summary>
    /// A task dialog is a dialog box that can be customized to suit the needs of your application.
    /// </summary>
    public class TaskDialog
    {
        private string windowTitle;
        private string mainInstruction;
        private string content;
        private TaskDialogCommonButtons commonButtons;
        private TaskDialogButton[] customButtons;
        /// <summary>
        /// Id of the custom button that closed the dialog; zero means none did. It is written only
        /// by button_Click.
        /// </summary>
        private int customResult;
        /// <summary>
        /// Compared with each button's integer result, so it can name a custom id or a DialogResult
        /// value, for example 6 for Yes.
        /// </summary>
        private int defaultButton;
        private string verificationText;
        /// <summary>
        /// Holds the check box's starting state and is updated on every change by
        /// checkBox_CheckedChanged, so after Show it holds the final state.
        /// </summary>
        private bool verificationFlagChecked;
        private MessageBoxIcon mainIcon;
        private Icon customMainIcon;
        /// <summary>
        /// Set at layout time: topArea covers the icon and text, and splitArea is a one-pixel strip
        /// directly beneath it.
        /// </summary>
        private Rectangle topArea;
        private Rectangle splitArea;

        public string WindowTitle
        {
            get { return this.windowTitle; }
            set { this.windowTitle = value; }
        }

        public string MainInstruction
        {
            get { return this.mainInstruction; }
            set { this.mainInstruction = value; }
        }

        public string Content
        {
            get { return this.content; }
            set { this.content = value; }
        }

        public TaskDialogCommonButtons CommonButtons
        {
            get { return this.commonButtons; }
            set { this.commonButtons = value; }
        }

        /// <summary>
        /// Custom buttons appear before common buttons. Assigning null throws, but the field starts
        /// null and Show treats that as no custom buttons.
        /// </summary>
        public TaskDialogButton[] Buttons
        {
            get { return this.customButtons; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                this.customButtons = value;
            }
        }

        public int DefaultButton
        {
            get { return this.defaultButton; }
            set { this.defaultButton = value; }
        }

        public string VerificationText
        {
            get { return this.verificationText; }
            set { this.verificationText = value; }
        }

        public bool VerificationFlagChecked
        {
            get { return this.verificationFlagChecked; }
            set { this.verificationFlagChecked = value; }
        }

        public MessageBoxIcon MainIcon
        {
            get { return this.mainIcon; }
            set { this.mainIcon = value; }
        }

        public Icon CustomMainIcon
        {
            get { return this.customMainIcon; }
            set { this.customMainIcon = value; }
        }


        /// <summary>
        /// Shows without an owner, centred on the screen, and discards the check box state.
        /// </summary>
        public int Show()
        {
            bool flagChecked;
            return this.Show((IWin32Window)null, out flagChecked);
        }

        public int Show(IWin32Window owner)
        {
            bool flagChecked;
            return this.Show(owner, out flagChecked);
        }

        /// <summary>
        /// Returns the id of the custom button that closed the dialog, or otherwise the form's
        /// DialogResult as an int, for example 7 for No or 2 after Escape.
        /// </summary>
        public int Show(IWin32Window owner, out bool verificationFlagChecked)
        {
            List<KeyValuePair<string, DialogResult>> resultButtons = new List<KeyValuePair<string, DialogResult>>();
            int maxY = 0;
            int x = 0;
            int maxWidth = 0;

            Form form = null;

            // The wrap width is half the width of the owner's screen, or of the primary screen
            // when there is no owner; a 1920-pixel screen gives 960.
            if (owner != null || form != null)
            {
                Rectangle workingArea = Screen.FromHandle(owner != null ? owner.Handle : form.Handle).Bounds;
                maxWidth = workingArea.Width / 2;
            }
            else
            {
                maxWidth = Screen.PrimaryScreen.Bounds.Width/2;
            }

            // Minimum width of the button row: a narrower row is pushed right to end at this
            // width, which is capped by the wrap width on narrow screens.
            int horSpacing = Math.Min(343, maxWidth);

            int maxX = 0;
            int maxRight = 0;
            int maxBottom = 0;

            // Custom ids are cast to DialogResult so they travel in the same list as the common
            // buttons and are told apart later by value.
            if (this.customButtons != null)
            {
                foreach (TaskDialogButton x2 in this.customButtons)
                {
                    resultButtons.Add(new KeyValuePair<string, DialogResult>(x2.ButtonText, (DialogResult)x2.ButtonId));
                }
            }

            // Common buttons are appended in a fixed order: Ok, Yes, No, Cancel, Retry, Close. The
            // Close button returns Abort.
            if ((this.commonButtons & TaskDialogCommonButtons.Ok) != 0)
                resultButtons.Add(new KeyValuePair<string, DialogResult>(MailClient.Resources.UI.TaskDialog.Ok, DialogResult.OK));

            if ((this.commonButtons & TaskDialogCommonButtons.Yes) != 0)
                resultButtons.Add(new KeyValuePair<string, DialogResult>(MailClient.Resources.UI.TaskDialog.Yes, DialogResult.Yes));

            if ((this.commonButtons & TaskDialogCommonButtons.No) != 0)
                resultButtons.Add(new KeyValuePair<string, DialogResult>(MailClient.Resources.UI.TaskDialog.No, DialogResult.No));

            if ((this.commonButtons & TaskDialogCommonButtons.Cancel) != 0)
                resultButtons.Add(new KeyValuePair<string, DialogResult>(MailClient.Resources.UI.TaskDialog.Cancel, DialogResult.Cancel));

            if ((this.commonButtons & TaskDialogCommonButtons.Retry) != 0)
                resultButtons.Add(new KeyValuePair<string, DialogResult>(MailClient.Resources.UI.TaskDialog.Retry, DialogResult.Retry));

            if ((this.commonButtons & TaskDialogCommonButtons.Close) != 0)
                resultButtons.Add(new KeyValuePair<string, DialogResult>(MailClient.Resources.UI.TaskDialog.CloSe, DialogResult.Abort));

            // With no buttons requested, a single OK button is added so the dialog still has one.
            if (resultButtons.Count == 0)
                resultButtons.Add(new KeyValuePair<string, DialogResult>(MailClient.Resources.UI.TaskDialog.Ok2, DialogResult.OK));

            using (Form taskForm = new Form())
            {
                Label infoLabel = new Label();
                Label contentLabel = new Label();
                CheckBox verificationBox = null;

                taskForm.SuspendLayout();

                // The check box starts the first row at the left, 4 pixels lower than the buttons
                // on that row.
                if (this.verificationText != null)
                {
                    verificationBox = new CheckBox();
                    verificationBox.Font = SystemFonts.MessageBoxFont;
                    verificationBox.Text = this.verificationText;
                    verificationBox.Checked = this.verificationFlagChecked;
                    verificationBox.CheckedChanged += new EventHandler(this.checkBox_CheckedChanged);
                    verificationBox.Location = new Point(x, maxY+4);
                    verificationBox.Size = verificationBox.GetPreferredSize(new Size(int.MaxValue, int.MaxValue));
                    x = verificationBox.Right + 10;
                    // Estimates the whole row: each button costs its text width plus 35, which is
                    // 25 of padding plus the 10-pixel gap used below. If the running total passes
                    // the wrap width, the buttons start on a new row under the check box;
                    // otherwise they follow it on the same row.
                    bool breakDone = false;
                    foreach (KeyValuePair<string, DialogResult> pair1 in resultButtons)
                    {
                        x += 35 + TextRenderer.MeasureText(pair1.Key, SystemFonts.MessageBoxFont,
                                                             new Size(int.MaxValue, int.MaxValue),
                                                             TextFormatFlags.NoPrefix).Width;

                        if (x > maxWidth)
                        {
                            breakDone = true;
                        }
                    }

                    if (breakDone)
                    {
                        x = 0;
                        maxY += verificationBox.Height + 6;
                    }
                    else
                        x = verificationBox.Right + 10;
                }

                // Buttons flow left to right with 10-pixel gaps. The wrap test runs after a button
                // is placed, so the button that crosses maxWidth stays on its row, and the next
                // one starts at x 0, 6 pixels below it.
                foreach (KeyValuePair<string, DialogResult> pair in resultButtons)
                {
                    Button button = new Button();
                    button.Location = new Point(x, maxY);
                    // Measured in the dialog's font, which the button takes from the form.
                    button.ClientSize = new Size(25 + TextRenderer.MeasureText(pair.Key, SystemFonts.MessageBoxFont,
                      new Size(int.MaxValue, int.MaxValue), TextFormatFlags.NoPrefix).Width, button.ClientSize.Height);
                    // maxX tracks the right edge of the widest row. maxRight starts equal to it
                    // and later shrinks to the width available for text.
                    maxRight = maxX = Math.Max(maxX, button.Left + button.Width);

                    x = button.Right + 10;
                    if (x > maxWidth)
                    {
                        x = 0;
                        maxY += button.Height + 6;
                    }

                    button.Text = pair.Key;
                    // DialogResult values below 8 are the standard ones, OK 1 through No 7, and
                    // they close the form by themselves. Larger ids get no DialogResult; they keep
                    // their id in Tag and close the form through button_Click.
                    button.DialogResult = (int)pair.Value < 8 ? pair.Value : DialogResult.None;

                    if ((int)pair.Value >= 8)
                    {
                        button.Tag = pair.Value;
                        button.Click += new EventHandler(this.button_Click);
                    }

                    // The match is on the integer value, so DefaultButton may name a custom id or
                    // a standard result.
                    if ((int)pair.Value == this.defaultButton)
                        taskForm.AcceptButton = button;
                    // If several buttons carry Cancel, the last one added becomes the form's
                    // CancelButton.
                    if (button.DialogResult == DialogResult.Cancel)
                        taskForm.CancelButton = button;

                    taskForm.Controls.Add(button);
                }

                if (this.verificationText != null)
                    taskForm.Controls.Add(verificationBox);

                // Right-aligns short rows: with maxX 200 and horSpacing 343, every button moves
                // 143 pixels right and maxX becomes 343. The check box is not a Button, so it
                // stays at the left.
                if (maxX < horSpacing)
                {
                    foreach (Control control in taskForm.Controls)
                    {
                        if (control is Button)
                            control.Left = control.Left + (horSpacing - maxX);
                    }

                    maxRight = maxX = Math.Max(maxX, horSpacing);
                }

                // The custom icon is drawn only when MainIcon matches none of the four cases
                // below. Error, Stop, Information and Warning are aliases of Hand and Asterisk and
                // Exclamation, so they land in those cases.
                if (this.mainIcon != MessageBoxIcon.None || this.CustomMainIcon != null)
                {
                    PictureBox pictureBox = new PictureBox();
                    pictureBox.BackColor = Color.Transparent;
                    pictureBox.Location = new Point(12, 9);
                    switch (this.mainIcon)
                    {
                        case MessageBoxIcon.Hand:
                            pictureBox.Image = SystemIcons.Error.ToBitmap();
                            break;
                        case MessageBoxIcon.Asterisk:
                            pictureBox.Image = SystemIcons.Information.ToBitmap();
                            break;
                        case MessageBoxIcon.Question:
                            pictureBox.Image = SystemIcons.Question.ToBitmap();
                            break;
                        case MessageBoxIcon.Exclamation:
                            pictureBox.Image = SystemIcons.Warning.ToBitmap();
                            break;
                        default:
                            pictureBox.Image = this.CustomMainIcon.ToBitmap();
                            break;
                    }

                    pictureBox.Size = pictureBox.Image.Size;
                    // The text width is the row width minus the icon and a 12-pixel gap. With maxX
                    // 343 and a 32-pixel icon, maxRight is 299, and the labels start at 10 + 343 -
                    // 299 = 54.
                    maxRight -= pictureBox.Size.Width + 12;
                    taskForm.Controls.Add(pictureBox);
                }

                infoLabel.Text = this.mainInstruction;
                infoLabel.Font = new Font(SystemFonts.MessageBoxFont, FontStyle.Bold);
                infoLabel.BackColor = Color.Transparent;
                infoLabel.Location = new Point(10 + maxX - maxRight, 19);
                // Measured with word breaking at maxRight, so a long instruction wraps and the
                // label grows downwards.
                infoLabel.Size = TextRenderer.MeasureText(infoLabel.Text, infoLabel.Font, new Size(maxRight, int.MaxValue),
                                        TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak);
                taskForm.Controls.Add(infoLabel);

                contentLabel.Text = this.content;
                contentLabel.Font = SystemFonts.MessageBoxFont;
                contentLabel.BackColor = Color.Transparent;
                // With no main instruction, the content moves up into its place; otherwise it sits
                // 9 pixels below it.
                if (string.IsNullOrEmpty(infoLabel.Text))
                    contentLabel.Top = infoLabel.Top;
                else
                    contentLabel.Top = infoLabel.Bottom + 9;
                contentLabel.Left = infoLabel.Left;
                contentLabel.Size = TextRenderer.MeasureText(contentLabel.Text, contentLabel.Font,
                                        new Size(maxRight, int.MaxValue),
                                        TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak);
                taskForm.Controls.Add(contentLabel);

                // topArea spans the full client width, which is maxX plus a 10-pixel margin on
                // each side, and ends 19 pixels below the content.
                this.topArea = new Rectangle(0, 0, maxX + 20, contentLabel.Bottom + 19);
                this.splitArea = new Rectangle(0, this.topArea.Bottom, this.topArea.Width, 1);

                // Buttons and the check box were laid out from y 0. This moves them below the text
                // area plus a 10-pixel gap and in by the 10-pixel left margin, and it records the
                // lowest edge for the form height.
                foreach (Control control in taskForm.Controls)
                {
                    if (control is Button || control is CheckBox)
                    {
                        control.Top += this.topArea.Bottom + 10;
                        control.Left += 10;

                        maxBottom = Math.Max(maxBottom, control.Bottom);
                    }
                }

                taskForm.FormBorderStyle = FormBorderStyle.FixedDialog;
                taskForm.MaximizeBox = false;
                taskForm.MinimizeBox = false;
                taskForm.ShowIcon = false;
                taskForm.ShowInTaskbar = false;

                // Width is the button row plus two 10-pixel margins; height ends 9 pixels below
                // the lowest control.
                taskForm.ClientSize = new Size(maxX + 20, maxBottom + 9);
                taskForm.StartPosition = owner == null ? FormStartPosition.CenterScreen : FormStartPosition.CenterParent;
                taskForm.Font = SystemFonts.MessageBoxFont;
                taskForm.Text = this.windowTitle;
                // KeyPreview lets taskForm_KeyDown see Escape before the focused control does.
                taskForm.KeyPreview = true;
                taskForm.Paint += new PaintEventHandler(this.taskForm_Paint);
                taskForm.Shown += new EventHandler(this.taskForm_Shown);
                taskForm.KeyDown += new KeyEventHandler(this.taskForm_KeyDown);
                taskForm.ResumeLayout();

                using (taskForm)
                {
                    // Cleared before showing, so the id of a custom button pressed during an
                    // earlier Show on this instance is not returned.
                    this.customResult = 0;
                    taskForm.ShowDialog(owner);
                    // The field is kept in step by checkBox_CheckedChanged, so the out value is
                    // the check box state at close.
                    verificationFlagChecked = this.verificationFlagChecked;

                    // A custom button leaves its id in customResult and closes the form without
                    // setting DialogResult, so a nonzero customResult wins. customResult is reset
                    // before each showing, so only a custom button pressed this time counts.
                    int result = (int)(this.customResult != 0 ? (DialogResult)this.customResult : taskForm.DialogResult);
                    return result;
                }
            }
        }

        /// <summary>
        /// Setting DialogResult to Cancel ends the modal loop even when no button carries Cancel.
        /// Show then returns 2 unless a custom id was recorded.
        /// </summary>
        private void taskForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == System.Windows.Forms.Keys.Escape)
            {
                e.Handled = true;
                ((Form)sender).DialogResult = DialogResult.Cancel;
            }
        }

        private void checkBox_CheckedChanged(object sender, EventArgs e)
        {
            this.verificationFlagChecked = ((CheckBox)sender).Checked;
        }

        /// <summary>
        /// Wired only to buttons with ids of 8 and up. It takes the id from Tag, and it relies on
        /// the button's parent being the dialog form, which holds because Show adds the buttons
        /// directly to taskForm.
        /// </summary>
        private void button_Click(object sender, EventArgs e)
        {
            this.customResult = (int)((Button)sender).Tag;
            ((Form)((Control)sender).Parent).Close();
        }

        /// <summary>
        /// Runs once the form is visible: it focuses the default button, if any, and plays the
        /// system sound matching MainIcon, falling back to the plain beep for any other value,
        /// including None.
        /// </summary>
        private void taskForm_Shown(object sender, EventArgs e)
        {
            Form form = (Form)sender;
            if (form.AcceptButton != null)
                form.ActiveControl = (Control)form.AcceptButton;

            switch (this.mainIcon)
            {
                case MessageBoxIcon.Asterisk:
                    System.Media.SystemSounds.Asterisk.Play();
                    break;
                case MessageBoxIcon.Exclamation:
                    System.Media.SystemSounds.Exclamation.Play();
                    break;
                case MessageBoxIcon.Hand:
                    System.Media.SystemSounds.Hand.Play();
                    break;
                case MessageBoxIcon.Question:
                    System.Media.SystemSounds.Question.Play();
                    break;
                default:
                    System.Media.SystemSounds.Beep.Play();
                    break;
            }
        }

        private void taskForm_Paint(object sender, PaintEventArgs e)
        {
        }
    }
}
