using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace MailClient.UI.Controls
{
    /// <summary>
    /// Standard Link label, with the a plus button added at the end that can be toggled.
    /// </summary>
    public class ControlLinkLabel : UserControl
    {

        #region attributes

        private Font fontUnderlined;
        private string text;
        /// <summary>
        /// Collection of all links in this control.
        /// </summary>
        public LinkCollection Links;

        public override string Text
        {
            get { return text; }
            set
            {
                text = value;
                // The plus button is checked before autosizing. Autosizing changes only Height,
                // while the check depends on the width.
                checkPlusButton();
                if (verticalAutoSize && multiLine)
                    performAutoSize();
                Invalidate();
            }
        }
        #endregion

        #region events

        /// <summary>
        /// Event arguments holding a ControlLink.
        /// </summary>
        public class ControlLinkClickedEventArgs : EventArgs
        {
            private Link link;

            public  Link Link
            {
                get { return link; }
            }

            public ControlLinkClickedEventArgs(Link mylink)
            {
                this.link=mylink;
            }
        }

        /// <summary>
        /// delegate type for an event.
        /// </summary>
        /// <param name="sender">Who raised the event.</param>
        /// <param name="e">Additional event information.</param>
        public delegate void DelegateControlLinkClicked(object sender, ControlLinkClickedEventArgs e);

        private DelegateControlLinkClicked ControlLinkClicked;
        /// <summary>
        /// called when the user clicks on a link.
        /// </summary>
        public event DelegateControlLinkClicked LinkClicked
        {
            add { ControlLinkClicked += value; }
            remove { ControlLinkClicked -= value; }
        }

        /// <summary>
        /// delegate type for an event.
        /// </summary>
        /// <param name="sender">Who raised the event.</param>
        public delegate void DelegateControlLinkLabelNeedPlusButton(object sender);

        private DelegateControlLinkLabelNeedPlusButton NeedsPlusButton;
        /// <summary>
        /// called when the link label suddenly needs a plus button to show all its content.
        /// </summary>
        public event DelegateControlLinkLabelNeedPlusButton StartedToNeedPlusButton
        {
            add { NeedsPlusButton += value; }
            remove { NeedsPlusButton -= value; }
        }

        /// <summary>
        /// delegate type for an event.
        /// </summary>
        /// <param name="sender">Who raised the event.</param>
        public delegate void DelegateControlLinkLabelDontNeedPlusButton(object sender);

        private DelegateControlLinkLabelDontNeedPlusButton DontNeedPlusButton;
        /// <summary>
        /// called when the link label suddenly doesn't need a plus button to show all its content.
        /// </summary>
        public event DelegateControlLinkLabelDontNeedPlusButton StoppedNeedingPlusButton
        {
            add { DontNeedPlusButton += value; }
            remove { DontNeedPlusButton -= value; }
        }

        #endregion

        #region multiple update style 
        // for more beautiful effects.
        private bool updatingEnabled;

        public bool UpdatingEnabled
        {
            get { return updatingEnabled; }
        }
        #endregion

        private Dictionary<Rectangle, Link> linksRectangles;
        private Link activeLink;
        private bool plusButtonToBeShown;

        #region multiline support

        private bool multiLine;

        /// <summary>
        /// sets or gets whether the text will be shown in one or more lines.
        /// </summary>
        [System.ComponentModel.Browsable(true)]
        public bool MultiLine
        {
            get { return multiLine; }
            set
            {
                multiLine = value;
                checkPlusButton();
                if (verticalAutoSize)
                    performAutoSize();
                Invalidate();
            }
        }
        #endregion

        #region vertical autosizing

        private bool verticalAutoSize;

        /// <summary>
        /// sets or gets whether the control changes its during a text change
        /// or when the font changes to always fit all its text.
        /// every change will call a a <see cref="ControlLinkLabel.performAutoSize()"/> method first.
        /// </summary>
        [System.ComponentModel.Browsable(true)]
        public bool VerticalAutoSize
        {
            get { return verticalAutoSize; }
            set
            {
                verticalAutoSize = value;
                if (value)
                    performAutoSize();
                Invalidate();
            }
        }
        #endregion

        public ControlLinkLabel()
        {
            InitializeComponent();

            // Wrapping depends on the width, so any resize must redraw everything.
            this.SetStyle(ControlStyles.ResizeRedraw, true);
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);

            Links = new LinkCollection(this);
            linksRectangles = new Dictionary<Rectangle, Link>();


        }

        protected override void OnFontChanged(EventArgs e)
        {
            // The underlined font must be rebuilt before measuring, because the active link is
            // measured and drawn with it.
            fontUnderlined = new Font(Font, FontStyle.Underline);
            checkPlusButton();
            if (verticalAutoSize)
                performAutoSize();
            Invalidate();
            base.OnFontChanged(e);
        }


        private void checkPlusButton()
        {
            // The events fire only on a change of state. Because the stored flag starts false, the
            // first check that finds a button necessary raises StartedToNeedPlusButton.
            bool aux = isPlusButtonNecessary();
            if (!plusButtonToBeShown && aux)
            {//we gotta show the button
                if (NeedsPlusButton != null)
                    NeedsPlusButton(this);
            }
            else
                if (plusButtonToBeShown && !aux)
                {//we gotta remove the button
                    if (DontNeedPlusButton != null)
                        DontNeedPlusButton(this);
                }
            plusButtonToBeShown = aux;
        }


        #region auto resizing of controls
        private void performAutoSize()
        {
            int myheight;
            // Empty or whitespace-only text, an out-of-range link, or single-line mode gives a
            // fixed height of two font sizes, for example 18 pixels at 9pt.
            if (Text == null || Text.Trim() == string.Empty || !areAllLinkRangesValid()||!multiLine) //everything's perfect.
                myheight = (int)(this.Font.Size * 2.0f); //so we don't display it anymore
            else
            {//we gotta calculate
                int linkbegin = 0;//where's the next link?
                
                // A height of 10000 is effectively unbounded. Measuring therefore never stops
                // early at the bottom of the control.
                Size blocksize = new Size(this.ClientSize.Width, 10000);
                Font drawfont;
                Point startloc = new Point(0, 0);

                List<Rectangle> aux;
                Point auxpoint = new Point(-1, -1);

                Graphics gi = this.CreateGraphics();
                foreach (Link l in Links)
                {
                    if (linkbegin < l.From)//so let's write the text that's before the next link
                    {
                        drawTextBlock(gi, blocksize, startloc, this.Font, 
                            Text.Substring(linkbegin, l.From-linkbegin), MultiLine,ForeColor,true, out auxpoint, out aux);
                        
                        startloc = auxpoint;
                    }
                    // The hovered link is measured with the underlined font, so that its measured
                    // width matches the painted one.
                    if (l == activeLink)
                        drawfont = fontUnderlined;
                    else
                        drawfont = this.Font;

                    drawTextBlock(gi, blocksize, startloc, drawfont, 
                        Text.Substring(l.From, l.Length), MultiLine, Color.Blue, true, out auxpoint, out aux);
                    
                    startloc = auxpoint;
                    linkbegin = l.From + l.Length;
                }
                if (linkbegin < Text.Length)//so let's write the rest
                {
                    drawTextBlock(gi, blocksize, startloc, this.Font,
                            Text.Substring(linkbegin), MultiLine, ForeColor, true, out auxpoint, out aux);
                    startloc = auxpoint;
                }
                gi.Dispose();
                // If the last block ended exactly at the start of a new line, that empty line is
                // not counted.
                if (auxpoint.X == 0)
                    startloc.Y -= this.Font.Height;

                // Height is the top of the last line plus twice the font size in points. Example:
                // three lines with Font.Height 15 give Y 30, and at 9pt the result is 30 + 18 =
                // 48.
                myheight = startloc.Y + (int)(this.Font.Size * 2.0f);
            }
            // Setting Height raises OnResize, which calls this method again. Skipping an unchanged
            // height ends that recursion.
            if (myheight != this.Height)
                this.Height = myheight;
        }
        #endregion

        /// <summary>
        /// checks if the current settings require a plus button for the linklabel.
        /// </summary>
        /// <returns>true, iff a plus button is necessary to show the whole linkLabel.</returns>
        private bool isPlusButtonNecessary()
        {
            //some shortcuts:
            if (multiLine)
                return true;
            if (Text == null || Text.Trim() == string.Empty || !areAllLinkRangesValid())
                return false;


            int linkbegin = 0;//where's the next link?

            Size blocksize = this.ClientSize;
            blocksize = new Size(blocksize.Width, 10000);
            Font drawfont;
            Point startloc = new Point(0, 0);
            List<Rectangle> aux;
            Point auxpoint = new Point(-1, -1);

            Graphics gi = this.CreateGraphics();
            foreach (Link l in Links)
            {
                //we don't need the output of drawTextBlock,
                //except for measuring the lengths of texts,
                //one of its parameters is the bool onlymeasure.
                if (linkbegin < l.From)//so let's write the text that's before the next link
                {
                    drawTextBlock(gi, blocksize, startloc, this.Font, 
                        Text.Substring(linkbegin, l.From-linkbegin), MultiLine, 
                        ForeColor, true, out auxpoint, out aux);
                    startloc = auxpoint;
                }
                // The hovered link is measured with the underlined font, so that its measured
                // width matches the painted one.
                if (l == activeLink)
                    drawfont = fontUnderlined;
                else
                    drawfont = this.Font;

                drawTextBlock(gi, blocksize, startloc, drawfont, 
                    Text.Substring(l.From, l.Length), MultiLine, Color.Blue, true, out auxpoint, out aux);
                startloc = auxpoint;
                linkbegin = l.From + l.Length;
            }
            if (linkbegin < Text.Length)//so let's write the rest
            {
                drawTextBlock(gi, blocksize, startloc, this.Font,
                    Text.Substring(linkbegin), MultiLine, ForeColor, true, out auxpoint, out aux);
                startloc = auxpoint;
            }
            gi.Dispose();
            // If the last block ended exactly at the start of a new line, that empty line is not
            // counted.
            if (auxpoint.X == 0)
                startloc.Y -= this.Font.Height;


            // The plus button is needed when the text reached a second line or ran past the right
            // edge.
            if (startloc.Y > 0 || startloc.X > this.ClientSize.Width)
                return true;
            else
                return false;
        }


        /// <summary>
        /// Starts updating the linklabel, so calls to Text and Links are not followed by invalidations.
        /// You should call this method before adding text or many Links, to reduce flickering.
        /// </summary>
        public void BeginUpdate()
        {
            updatingEnabled = true;
        }

        /// <summary>
        /// Ends the bulk updating of this linklabel.
        /// </summary>
        public void EndUpdate()
        {
            updatingEnabled = false;
            // Repaints once for all changes made since BeginUpdate.
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // The click reports the link found under the pointer by the last mouse move, for any
            // mouse button.
            if (ControlLinkClicked != null && activeLink != null)
                ControlLinkClicked(this, new ControlLinkClickedEventArgs(activeLink));
        }

        /// <summary>
        /// internal method to actually do the text drawing/measuring work.
        /// </summary>
        /// <param name="g">The device context in which the drawing will take place</param>
        /// <param name="blocksize">how big is the drawing area? dim. in pixels.</param>
        /// <param name="startlocation">where does the text start?</param>
        /// <param name="drawfont">with which font will the text be drawn? font height must be positive.</param>
        /// <param name="str">the text to be drawn. '\n' are used as paragraph seperators for breaking lines for example.</param>
        /// <param name="multiline">will more than one line be used or should the text be cut off at the right border?</param>
        /// <param name="color">with which color will the text be rendered?</param>
        /// <param name="onlymeasure">shall the text only be measured or should it really be drawn?</param>
        /// <param name="endlocation">where did the text end?</param>
        /// <param name="filledrects">the rectangles that were filled with text.</param>
        /// <returns>true once the whole text has been processed.</returns>
        private bool drawTextBlock(Graphics g, Size blocksize, Point startlocation, Font drawfont,
            string str, bool multiline, Color color, bool onlymeasure, out Point endlocation, out List<Rectangle> filledrects)
        {
            List<Rectangle> rects = new List<Rectangle>();

            int lastword = 0;
            Point curpos= startlocation;
            Size curwordsize;
            // Single-line mode measures the whole string without limits, but draws it clipped with
            // an ellipsis. X still advances by the full measured width, so it can end past
            // ClientSize.Width, and isPlusButtonNecessary relies on that.
            if (!multiline)//we gotta cut off some stuff.
            {
                curwordsize = TextRenderer.MeasureText(g,str, drawfont,
                        new Size(int.MaxValue, int.MaxValue), TextFormatFlags.NoPrefix|TextFormatFlags.NoPadding);
                if (!onlymeasure)
                {
                    TextRenderer.DrawText(g, str, drawfont,
                        new Rectangle(curpos.X, curpos.Y, blocksize.Width - curpos.X, blocksize.Height - curpos.Y),
                        color, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine|TextFormatFlags.NoPadding);
                    rects.Add(new Rectangle(curpos.X, curpos.Y, curwordsize.Width, drawfont.Height));
                }
                curpos.X += curwordsize.Width;
                endlocation = curpos;
                filledrects = rects;
                return true;
            }
            bool end = false;

            string rest = str;

            // Leading whitespace is dropped only when a block starts at the left edge, so lines do
            // not begin with blanks.
            if (curpos.X == 0)
                rest = rest.TrimStart();
            while (true)//we go on until darwtextblock tells us he's finished
            {
                // Searching from lastword grows the candidate prefix rest[0..curspace) by one word
                // per pass. Each pass re-measures from the start of the line, so the width
                // includes the spaces between words.
                int curspace = rest.IndexOf(' ', lastword);
                if (curspace < 0)
                    curspace = rest.Length;
                curwordsize = TextRenderer.MeasureText(g,rest.Substring(0, curspace), drawfont,
                    new Size(blocksize.Width - curpos.X, blocksize.Height - curpos.Y),
                    TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
                
                // An empty size for a non-empty prefix is handled as an overflow. Either way the
                // line is broken before the word that did not fit, at lastword.
                if ((curwordsize.IsEmpty && curspace != 0) || //returned by uninitialized DCs although text fits
                    (curwordsize.Width > blocksize.Width - curpos.X))//if the text width is too big
                {
                    // Stops only when the final word is reached and the line is already below the
                    // block. Otherwise the loop keeps wrapping to new lines.
                    if (curspace == rest.Length && curpos.Y>blocksize.Height)
                    {//i will never fit!
                        end = true;
                    }
                    else
                    {
                        // When the first word is wider than a whole line, nothing has been
                        // accepted yet. The word is then forced onto this line so that the loop
                        // always consumes text. Example: with rest "abcdefghij" and no space,
                        // curspace is 10, lastword becomes 11 and is clamped back to 10, so the
                        // whole word is drawn and rest becomes empty.
                        if (curpos.X == 0 && lastword == 0)
                        {
                            lastword = curspace + 1;
                            if (lastword > rest.Length)//if the text doesn't fit in a line, break off
                                lastword--;
                        }
                        if (!onlymeasure)
                        {
                            TextRenderer.DrawText(g,
                                rest.Substring(0, lastword), drawfont, curpos,
                            color,TextFormatFlags.NoPrefix|TextFormatFlags.NoPadding);
                            rects.Add(new Rectangle(curpos.X, curpos.Y, curwordsize.Width, drawfont.Height));
                        }
                        // lastword points just past the separating space, so that space is
                        // consumed along with the drawn words.
                        rest = rest.Substring(lastword);
                        lastword = 0;
                        curpos.X = 0;
                        curpos.Y += drawfont.Height;
                    }
                }
                else
                {//so it fits, but is there anything allowed after it?
                    // After the last word, X stays at its end so the next block continues on the
                    // same line.
                    if (curspace == rest.Length)//so its the last word
                    {
                        
                        if (!onlymeasure)
                        {
                            TextRenderer.DrawText(g,
                                rest.Substring(0, rest.Length), drawfont, curpos,
                                color,TextFormatFlags.NoPrefix|TextFormatFlags.NoPadding);
                            rects.Add(new Rectangle(curpos.X, curpos.Y, curwordsize.Width, drawfont.Height));
                        }
                        end = true;
                        curpos.X += curwordsize.Width;
                        endlocation = curpos;
                    }
                    else
                        lastword = curspace + 1;//just go to the next word
                }
                if (end)
                    break;
            }
            endlocation = curpos;
            filledrects = rects;
            return end;
        }
        /// <summary>
        /// internal method to check if all links are inside the borders of the content
        /// so we detect user bugs and protect the program.
        /// </summary>
        private bool areAllLinkRangesValid()
        {
            foreach (Link l in Links)
            {
                // Only the end of each link is checked against the text length. Links past the end
                // disable painting and measuring entirely.
                if (l.From + l.Length > text.Length)
                    return false;
            }
            return true;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            base.OnPaint(e);
            // Nothing is painted between BeginUpdate and EndUpdate. EndUpdate invalidates so that
            // the text appears afterwards.
            if (Text == null || updatingEnabled||!areAllLinkRangesValid())
                return;//no painting at all
            int textpos = 0;

            // Hit-test rectangles are rebuilt on every paint, so OnMouseMove always matches what
            // was last drawn. Only link text adds rectangles.
            linksRectangles.Clear();
            Font drawfont;
            Point startpoint= new Point(0,0);
            List<Rectangle> drect;
            Point pointaux;
            foreach (Link link in Links)
            {
                if (textpos < link.From)//write the text between two links
                {
                    drawTextBlock(g,ClientSize, startpoint, this.Font, Text.Substring(textpos, link.From-textpos),
                        MultiLine, ForeColor, false, out pointaux, out drect);
                    startpoint = pointaux;
                }

                //now comes the Link
                if (link == activeLink)
                    drawfont = fontUnderlined;
                else
                    drawfont = this.Font;
                drawTextBlock(g,ClientSize,startpoint, drawfont, Text.Substring(link.From, link.Length),
                    MultiLine, Color.Blue, false, out pointaux, out drect);
                startpoint = pointaux;
                // A link that wraps covers several rectangles, and all of them map to the same
                // link.
                foreach (Rectangle er in drect)
                    linksRectangles.Add(er, link);
                textpos = link.From + link.Length;
            }
            if (textpos < Text.Length)//write the rest
                drawTextBlock(g,ClientSize, startpoint, this.Font, Text.Substring(textpos),
                    MultiLine, ForeColor, false, out pointaux, out drect);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            bool linkFound = false;
            
            Link oldactivelink = activeLink;
            // If rectangles overlap, the last matching one wins.
            foreach (Rectangle r in linksRectangles.Keys)
            {
                if (r.Contains(e.Location))
                {
                    activeLink = linksRectangles[r];
                    linkFound = true;
                }
            }
            if (linkFound)
            {
                // Repainting only when the hovered link changes avoids a redraw on every mouse
                // move. The redraw moves the underline.
                if (oldactivelink != activeLink)
                {
                    Cursor = System.Windows.Forms.Cursors.Hand;
                    Invalidate();
                }
                //otherwise we've found the same link again, so we won't invalidate the control
            }
            else if (oldactivelink != null)
            {
                Cursor = System.Windows.Forms.Cursors.Arrow;
                activeLink = null;
                Invalidate();
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            if (activeLink != null)
            {
                activeLink = null;
                Cursor = System.Windows.Forms.Cursors.Arrow;
                Invalidate();
            }
        }


        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // A width change re-wraps the text, so the plus-button state and the height are
            // recomputed.
            checkPlusButton();
            if (verticalAutoSize)
                performAutoSize();
        }

        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ControlLinkLabel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.DoubleBuffered = true;
            this.Name = "ControlLinkLabel";
            this.Size = new System.Drawing.Size(251, 133);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
