/*
 * Shows a borderless popup grid of emoticon images and records the text of the one clicked. The
 * constructor loads the emoticon list, drops unusable entries and sizes the form from the grid.
 * Paint lays the images out row by row, MouseDown maps a click back to a list index, and
 * FormClosing passes on OK after a mouse press or Cancel when the form closes on losing focus.
 */
using System.Windows.Forms;
using System.Drawing;
using MailClient.IM.Emoticons;
using MailClient.Resources.IM;


namespace MailClient.UI.Forms {
    /// <summary>
    /// Represents form for selecting default emoticons
    /// </summary>
    public partial class FormSelectEmoticon : Form {
        const int margin = 2;

        /// <summary>
        /// By default show emoticons in 8 columns
        /// </summary>
        const int colsDefault = 8;


        private readonly int cols;
        private readonly int rows;
        private readonly int emoticonSize;

        private EmoticonList emoticonList;
        public string SelectedEmoticonText = string.Empty;
        private DialogResult result = DialogResult.Cancel;
        private bool closing = false;

        public FormSelectEmoticon() {
            InitializeComponent();
            emoticonList = new EmoticonList(typeof(Emoticons));
            // Only emoticons with an image and a text can be drawn and picked.
            emoticonList.Emoticons.RemoveAll(emoticon => emoticon.Image == null || emoticon.StringRepresentations.Count == 0);
            if (emoticonList.Emoticons.Count > 0) {
                // Every cell uses the first image's width as both its width and height.
                emoticonSize = emoticonList.Emoticons[0].Image.Width;
                //if there are fewer emoticons than colsDefault
                if (emoticonList.Emoticons.Count <= colsDefault) {
                    cols = emoticonList.Emoticons.Count;
                    rows = 1;
                }
                else {
                    cols = colsDefault;
                    //relying on integer division
                    rows = (emoticonList.Emoticons.Count - 1) / cols + 1;
                }
            }
            else {
                rows = 0;
                cols = 0;
            }
            setSize();
        }

        private void setSize() {
            // Each cell takes its size plus one leading margin, and one more margin closes the far
            // edge: 8 columns of 19-pixel images give 21 * 8 + 2 = 170.
            Width = (emoticonSize + margin) * cols + margin;
            Height = (emoticonSize + margin) * rows + margin;
        }

        private void FormSelectEmoticon_Paint(object sender, PaintEventArgs e) {
            e.Graphics.DrawRectangle(new Pen(Brushes.Black),
                new Rectangle(0,0,Width - 1,Height - 1));

            int x = margin;
            int y = margin;
            
            for(int i=0; i<emoticonList.Emoticons.Count; i++ ) {

                e.Graphics.DrawImage(
                    emoticonList.Emoticons[i].Image,
                    new Rectangle(x, y, emoticonSize, emoticonSize)
                );

                // With width 170 and size 19, x = 149 gives 168 > 166, so the next image wraps,
                // while x = 128 gives 147 and stays on the row, keeping 8 per row.
                if (x + emoticonSize > Width - margin * 2) {
                    x = margin;
                    y += emoticonSize + margin;
                }
                else {
                    x += emoticonSize + margin;
                }
            }
        }

        private void FormSelectEmoticon_MouseDown(object sender, MouseEventArgs e) {
            if (
                e.X >= margin &&
                e.X < Width - margin &&
                e.Y >= margin &&
                e.Y < Height - margin 
            ) {
                // The row times cells per row plus the column: at width 170 there are 170 / 21 = 8
                // cells per row, so a click at (50, 30) gives 1 * 8 + 2 = 10.
                int emoticonIndex =
                    (e.Y / (emoticonSize + margin)) * (Width / (emoticonSize + margin)) + 
                    (e.X / (emoticonSize + margin));
                // Clicks on empty cells in the last row leave SelectedEmoticonText unchanged.
                if (emoticonIndex < emoticonList.Emoticons.Count) {
                    SelectedEmoticonText = emoticonList.Emoticons[emoticonIndex].StringRepresentations[0];
                }
            }
            // Any mouse press closes with OK, even when no emoticon was hit.
            result = DialogResult.OK;
            Close();
        }

        private void FormSelectEmoticon_Deactivate(object sender, System.EventArgs e) {
            // Once FormClosing has set the flag, losing focus during the close does not call Close
            // again.
            if(!closing)
                Close();
        }

        /// <summary>
        /// Both, close button and MouseDown affects DialogResult
        /// </summary>
        private void FormSelectEmoticon_FormClosing(object sender, FormClosingEventArgs e) {
            // The result starts as Cancel, so closing on deactivation reports Cancel.
            DialogResult = result;
            closing = true;
        }
    }
}
