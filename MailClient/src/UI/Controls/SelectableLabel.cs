/*
 * A label whose text the user can select with the mouse or the arrow keys and copy with the C key.
 * It paints a highlight over the selected range and can show a blinking caret. The selection is
 * kept as two character indexes, selectionStart and selectionEnd, which may be in either order, so
 * readers take the min and max. Mouse, keyboard and timer handlers update those indexes and
 * caretPos, then call Invalidate. OnPaint converts indexes to x positions with
 * getPosFromCharIndex, while the mouse handlers convert the other way with getCharIndexFromPos.
 * Only x positions are used, so the text is treated as one line.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MailClient.UI.Controls
{
    public class SelectableLabel : Label
    {
        private int selectionStart;
        private int selectionEnd;
        /// <summary>
        /// The character index the caret is drawn at. With the arrow keys it moves by one and
        /// selectionEnd follows it; after a mouse-up or key press with ShowCaret on, setCaret moves
        /// it to selectionEnd.
        /// </summary>
        private int caretPos;
        private bool mouseDown;
        private bool showCaret;
        /// <summary>
        /// Flipped by each timer tick to make the caret blink; the caret is drawn only while this
        /// is true and no mouse button is held.
        /// </summary>
        private bool caretVisible;
        private Timer timerCaret;
        private IContainer components;

        [Browsable(false)]
        public string SelectedText
        {
            get
            {
                // The ends can be in either order because a drag can run leftwards, so they are
                // sorted before Substring; for example, start 7 and end 3 return the 4 characters
                // from index 3.
                int start = Math.Min(selectionStart, selectionEnd);
                int end = Math.Max(selectionStart, selectionEnd);

                if(end - start > 0)
                    return this.Text.Substring(start, end - start);
                return string.Empty;
            }
        }

        [Browsable(false)]
        public int SelectionStart
        {
            get
            {
                return selectionStart;
            }
            set
            {
                this.selectionStart = value;
                Invalidate();
            }
        }

        [Browsable(false)]
        public int SelectionEnd
        {
            get
            {
                return selectionEnd;
            }
            set
            {
                this.selectionEnd = value;
                Invalidate();
            }
        }

        public bool ShowCaret
        {
            get
            {
                return showCaret;
            }
            set
            {
                showCaret = value;

                // A blink time of 0 or less keeps the timer off; otherwise the timer simply
                // follows ShowCaret.
                timerCaret.Enabled = showCaret && SystemInformation.CaretBlinkTime > 0;

                // Hiding only clears the blink state without invalidating, so an already drawn
                // caret remains until the next repaint.
                if(!showCaret)
                    caretVisible = false;
            }
        }

        public override string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                // The old indexes could lie past the end of the new text, so the selection and
                // caret are reset to 0 before the text changes.
                selectionStart = 0;
                selectionEnd = 0;
                caretPos = 0;

                base.Text = value;
            }
        }

        /// <summary>
        /// Creates new instance of <c>SelectableLabel</c>.
        /// </summary>
        public SelectableLabel()
        {
            InitializeComponent();

            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            // Selectable lets the label take focus, which keyboard selection and copying depend
            // on.
            SetStyle(ControlStyles.Selectable, true);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.ResizeRedraw, true);

            Cursor = Cursors.IBeam;

            // Disable Mnemonic (ampersand)
            UseMnemonic = false;

            // Set caret timer
            if(SystemInformation.CaretBlinkTime < 0)
                timerCaret.Enabled = false;
            else
                timerCaret.Interval = SystemInformation.CaretBlinkTime;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Selects the entire content of the label.
        /// </summary>
        public void SelectAll()
        {
            selectionStart = 0;
            selectionEnd = this.Text.Length;
            // The caret goes to the end, after the last character.
            caretPos = selectionEnd;

            this.Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Focus is taken first so that later key presses reach this control.
            Focus();

            // A right-click over an existing selection leaves that selection unchanged and starts
            // no drag. Any other press starts a new, empty selection at the clicked character.
            if(!(e.Button == MouseButtons.Right && SelectedText.Length > 0))
            {
                mouseDown = true;

                selectionStart = getCharIndexFromPos(e.X);
                selectionEnd = selectionStart;
            }

            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {            
            // With ShowCaret on, the caret moves to where the drag ended and is made visible.
            setCaret();

            mouseDown = false;

            base.OnMouseUp(e);
            Invalidate();
        }


        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            // Select all first
            selectionStart = 0;
            selectionEnd = this.Text.Length;

            // Get char under mouse
            int charIndex = getCharIndexFromPos(e.X);

            // Collects every index of a space, tab, CR or LF. The scan stops when no more are
            // found or when one sits at the last position.
            int startIndex = 0;

            List<int> listSpaceIndexes = new List<int>();
            bool iterating;
            do
            {
                iterating = false;

                int index = this.Text.IndexOfAny(new char[] { '\n', '\t', '\r', ' ' }, startIndex);

                if (index >= 0)
                {
                    listSpaceIndexes.Add(index);

                    // Set new start index
                    if(index < this.Text.Length - 1)
                    {
                        startIndex = index + 1;
                        iterating = true;
                    }
                }
            }
            while (iterating);

            // Walks the whitespace indexes in order. Each one before the clicked character moves
            // the start just past it. The first one at or after it ends the selection one past
            // that whitespace, so the trailing whitespace is included. For example, in "ab cd ef",
            // clicking index 4 gives start 3 and end 6, selecting "cd ". If no whitespace follows,
            // the end stays at Text.Length. caretPos is not changed.
            for(int i = 0; i < listSpaceIndexes.Count; i++)
            {
                if(listSpaceIndexes[i] < charIndex)
                {
                    selectionStart = listSpaceIndexes[i] + 1;
                }
                else
                {
                    selectionEnd = listSpaceIndexes[i] + 1;
                    break;
                }
            }

            Invalidate();
            base.OnMouseDoubleClick(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if(mouseDown)
            {
                // If current char is different from selection end
                int currentIndex = getCharIndexFromPos(e.X);
                // Repaints only when the character under the pointer changes, not on every pixel
                // of movement.
                if(selectionEnd != currentIndex)
                {
                    // Set new end point
                    selectionEnd = currentIndex;
                    Invalidate();
                }
            }
        }

        protected override void OnPreviewKeyDown(PreviewKeyDownEventArgs e)
        {
            // Marks every key as an input key so the arrows reach OnKeyDown instead of moving
            // focus to another control.
            e.IsInputKey = true;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            Keys key = e.KeyData;
            base.OnKeyDown(e);

            bool shiftPressed = e.Shift;

            // Masks off the modifier bits, so both Ctrl+C and a plain C match Keys.C below.
            Keys keyCode = key & Keys.KeyCode;

            // Left Key
            if(keyCode == Keys.Left)
            {
                // Clamped to the range 0 to Text.Length. Without Shift the selection collapses
                // onto the caret; with Shift only the end moves and the start stays anchored.
                caretPos = Math.Max(caretPos -1, 0);
                selectionEnd = caretPos;

                if(!shiftPressed)
                    selectionStart = caretPos;
            }

            // Right Key
            else if(keyCode == Keys.Right)
            {
                caretPos = Math.Min(caretPos + 1, Text.Length);
                selectionEnd = caretPos;

                if(!shiftPressed)
                    selectionStart = caretPos;
            }

            // CTRL + C
            else if(keyCode == Keys.C && !string.IsNullOrEmpty(SelectedText))
            {
                try
                {
                    // SetText rejects empty text, hence the emptiness check above. It throws
                    // ExternalException when the clipboard cannot be opened, which is caught so a
                    // failed copy does nothing.
                    Clipboard.SetText(SelectedText);
                }
                catch (System.Runtime.InteropServices.ExternalException)
                {
                }
            }

            // Every key press ends by syncing the caret to selectionEnd and repainting, even keys
            // that changed nothing.
            setCaret();
            Invalidate();
        }

        private void setCaret()
        {
            if (showCaret)
            {
                // The caret is made visible at once, so it shows right after a move rather than
                // waiting for a tick.
                caretPos = selectionEnd;
                caretVisible = true;
                timerCaret.Enabled = true;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // In design mode only the plain label is drawn.
            if (UIUtils.DesignMode)
                return;

            Graphics g = e.Graphics;

            // Get x pos of start and end positions
            int startPos = this.getPosFromCharIndex(selectionStart);
            int endPos = this.getPosFromCharIndex(selectionEnd);
            int caretXPos = this.getPosFromCharIndex(caretPos);

            // The positions are swapped so the highlight width is never negative for a selection
            // made leftwards.
            if (startPos > endPos)
            {
                int tmp = startPos;
                startPos = endPos;
                endPos = tmp;
            }

            // Draw highlight
            if (selectionStart != selectionEnd)
            {
                int startIndex = Math.Min(selectionStart, selectionEnd);
                int endIndex = Math.Max(selectionStart, selectionEnd);

                // The highlight spans the full control height, not just the text line.
                g.FillRectangle(new SolidBrush(SystemColors.Highlight), new Rectangle(new Point(startPos, 0), new Size(endPos - startPos, this.Height)));

                // XOR with 0xffffff flips the RGB bits and keeps alpha; for example, black text is
                // drawn white over the highlight.
                Color color = invertColor(this.ForeColor);

                // The selected substring is drawn on top in the inverted colour. It is shifted
                // left by an amount derived from the font size: a 9pt font gives (int)3 + 1 = 4
                // before DisplaySettingsManager scaling.
                Rectangle textRect = new Rectangle(new Point(startPos - DisplaySettingsManager.Instance.Scale((int)(this.Font.Size / 3f) + 1), 0), this.Size);

                TextRenderer.DrawText(g, Text.Substring(startIndex, endIndex - startIndex), Font, textRect, color, TextFormatFlags.NoPrefix | TextFormatFlags.TextBoxControl | TextFormatFlags.VerticalCenter);
            }

            // Draw caret
            if(caretVisible && !mouseDown)
                g.DrawLine(new Pen(this.ForeColor), new Point(caretXPos, 0), new Point(caretXPos, this.Height));
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);

            // Losing focus hides the caret and clears the selection, so only the focused label
            // shows one.
            caretVisible = false;
            timerCaret.Enabled = false;

            selectionStart = 0;
            selectionEnd = 0;

            Invalidate();
        }

        #region Helper Functions

        /// <summary>
        /// Gets char index for POS on label. 
        /// </summary>
        /// <param name="pos">
        /// X position on label.
        /// </param>
        /// <returns>
        /// Char index.
        /// </returns>
        public int getCharIndexFromPos(int pos)
        {
            const TextFormatFlags flags = TextFormatFlags.NoPrefix | TextFormatFlags.TextBoxControl;

            // Empty text always maps to index 0.
            if(Text.Length == 0)
                return 0;

            int result = 0;

            // Measures each prefix of length 0 to Length - 1 and keeps the longest one whose width
            // is still at or left of pos. This is one MeasureText call per character, so the cost
            // grows with the text length.
            for(int i = 0; i < this.Text.Length; i++)
            {
                Size size = TextRenderer.MeasureText(this.Text.Substring(0, i), this.Font, this.Size, flags);

                if(size.Width <= pos)
                {
                    result = i;
                }   
            }

            // Compares the distances to the boundaries on either side of that character and picks
            // the nearer one. For example, boundaries at 20 and 30 with pos 26 give result + 1,
            // which can equal Text.Length.
            int startSize = TextRenderer.MeasureText(Text.Substring(0, result), Font, this.Size, flags).Width;
            int endSize = TextRenderer.MeasureText(Text.Substring(0, result + 1), Font, this.Size, flags).Width;

            // Take index where distance is shorter
            if(pos - startSize > endSize - pos)
                result++;

            return result;
        }

        /// <summary>
        /// Gets char pos for INDEX on label.
        /// </summary>
        /// <param name="index">
        /// Char index.
        /// </param>
        /// <returns>
        /// X position.
        /// </returns>
        private int getPosFromCharIndex(int index)
        {
            const TextFormatFlags flags = TextFormatFlags.NoPrefix | TextFormatFlags.TextBoxControl;

            if(this.Text.Length == 0)
                return 0;

            // Indexes past the end are clamped to the text length.
            if(index >= this.Text.Length)
                index = this.Text.Length;

            string sub = Text.Substring(0, index);

            int width = TextRenderer.MeasureText(sub, Font, this.Size, flags).Width;

            // Non-empty prefixes are shifted left by 2 plus a third of the font size. The empty
            // prefix measures 0 and lands slightly right of 0. For example, a 9pt font gives width
            // - 5, or 0 + 1 + 2 = 3 for index 0.
            if(width != 0)
                return width - 2 - (int)Font.Size / 3;
            return width + 1 + (int)(1.2 * Font.Size / (double)4);
        }

        private Color invertColor(Color clr)
        {
            return Color.FromArgb(clr.ToArgb() ^ 0xffffff);
        }

        #endregion

        /// <summary>
        /// Creates the container that owns the caret timer, so Dispose(true) disposes the timer
        /// with it, and hooks the tick handler. It runs first in the constructor because later
        /// lines set the timer's interval.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            timerCaret = new Timer(components);
            SuspendLayout();

            //
            // timerCaret
            //
            timerCaret.Tick += timerCaret_Tick;

            ResumeLayout(false);
        }
        #region Caret Timer

        private void timerCaret_Tick(object sender, EventArgs e)
        {
            // Each tick flips visibility, so the caret is on for one blink interval and off for
            // the next.
            this.caretVisible = !caretVisible;
            Invalidate();
        }

        #endregion
    }
}
