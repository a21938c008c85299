/*
 * Draws a one-line search filter for the sidebar: a label, a borderless text box and a small
 * painted close button laid out in a row over a gradient taken from the active theme. Every change
 * to the text box's text, whether typed or set through FilterText, is passed on as
 * FilterTextChanged. Clicking the close button or pressing Escape in the box raises CloseNeeded.
 * Hiding the control empties the text, which in turn raises FilterTextChanged when there was text
 * to clear. The nested CloseButton paints its own cross and darkens it while the pointer is over
 * the cross.
 */
using System;
using System.Text;
using System.Drawing;
using Drawing = System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Forms = System.Windows.Forms;
using Drawing2D = System.Drawing.Drawing2D;
using Data = System.Data;
using Runtime = System.Runtime.Serialization;
using InteropServices = System.Runtime.InteropServices;
using Xml = System.Xml.Serialization;
using Text = System.Text;
using Net = System.Net;
using IO = System.IO;
using Collections = System.Collections;
using Diagnostics = System.Diagnostics;
using Reflection = System.Reflection;
using Threading = System.Threading;
using Encoding = System.Text.Encoding;
using Regex = System.Text.RegularExpressions.Regex;
using Match = System.Text.RegularExpressions.Match;
using System.Security;
using MailClient.UI.Themes;

namespace MailClient.UI.Controls.ControlSidebar
{
    /// <summary>
    /// Represents the search box filter
    /// <para />Shows still needed buttons when the user is performing a search query.
    /// </summary>
    public class ControlFilter : UserControl
    {
        private IContainer components;
        private TextBox textFilter;
        private Label labelFilter;
        private CloseButton closeButt;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ControlFilter));
            this.textFilter = new System.Windows.Forms.TextBox();
            this.labelFilter = new System.Windows.Forms.Label();
            this.closeButt = new ControlFilter.CloseButton();
            this.SuspendLayout();
            // 
            // textFilter
            // 
            resources.ApplyResources(this.textFilter, "textFilter");
            this.textFilter.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textFilter.Name = "textFilter";
            this.textFilter.TextChanged += new System.EventHandler(this.textFilter_TextChanged);
            this.textFilter.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.textFilter_PreviewKeyDown);
            this.textFilter.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textFilter_KeyDown);
            // 
            // labelFilter
            // 
            resources.ApplyResources(this.labelFilter, "labelFilter");
            this.labelFilter.BackColor = System.Drawing.Color.Transparent;
            this.labelFilter.Name = "labelFilter";
            // 
            // closeButt
            // 
            resources.ApplyResources(this.closeButt, "closeButt");
            this.closeButt.BackColor = System.Drawing.SystemColors.Window;
            this.closeButt.Name = "closeButt";
            this.closeButt.Click += new System.EventHandler(this.closeButt_Click);
            // 
            // ControlFilter
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.closeButt);
            this.Controls.Add(this.textFilter);
            this.Controls.Add(this.labelFilter);
            this.DoubleBuffered = true;
            resources.ApplyResources(this, "$this");
            this.Name = "ControlFilter";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Browsable(false) keeps the property out of the designer's property grid.
        /// </summary>
        [Browsable(false)]
        public string FilterText
        {
            get { return this.textFilter.Text; }
            // Setting the text raises FilterTextChanged through the text box, then clears any
            // selection and puts the caret at the end.
            set 
            { 
                this.textFilter.Text = value;
                this.textFilter.SelectionLength = 0;
                this.textFilter.SelectionStart = this.textFilter.Text.Length;
            }
        }

        public event EventHandler FilterTextChanged;

        /// <summary>
        /// Occurs wheter the query should be closed.
        /// </summary>
        public event EventHandler CloseNeeded;

        protected virtual void OnFilterTextChanged(EventArgs e)
        {
            if (FilterTextChanged != null)
            {
                FilterTextChanged(this, e);
            }
        }

        protected virtual void OnCloseNeeded(EventArgs e)
        {
            if (CloseNeeded != null)
            {
                CloseNeeded(this, e);
            }
        }

        public ControlFilter()
        {
            InitializeComponent();      
    
            // Must run after InitializeComponent, since it sizes the control to the text box
            // height plus top and bottom padding.
            this.Height = this.textFilter.Height + this.Padding.Top + this.Padding.Bottom;
        }

        private void closeButt_Click(object sender, EventArgs e)
        {
            this.OnCloseNeeded(e);
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);

            // button
            closeButt.Width = textFilter.Height - 4;
            closeButt.Height = textFilter.Height;
            // Right padding is subtracted twice, leaving that gap after the button as well. With
            // Width 200, Padding.Right 3 and a text box 20 high, the button is 16 wide and starts
            // at 200 - 3 - 16 - 3 = 178.
            closeButt.Left = this.Width - this.Padding.Right - closeButt.Width - this.Padding.Right;
            closeButt.Top = textFilter.Top;

            //textbox
            textFilter.Top = this.Padding.Top;
            // The text box fills the space from the label's right edge to the button: with
            // label.Right 40 and the numbers above, 200 - 40 - 3 - 16 = 141.
            textFilter.Width = this.Width - labelFilter.Right - this.Padding.Right - closeButt.Width;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // The brush is disposed after each paint; the gradient runs top to bottom across the
            // whole client area.
            using (Drawing2D.LinearGradientBrush brush = new Drawing2D.LinearGradientBrush(this.ClientRectangle,
                ThemeManager.Instance.ActiveTheme.ToolStripColors.ToolStripGradientBegin,
                ThemeManager.Instance.ActiveTheme.ToolStripColors.ToolStripGradientEnd,
                Drawing2D.LinearGradientMode.Vertical))
            {
                e.Graphics.FillRectangle(brush, this.ClientRectangle);
            }

            // A one-pixel separator on the bottom row.
            e.Graphics.DrawLine(SystemPens.ControlDark, 0, this.Height - 1, this.Width, this.Height - 1);
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);

            if (!this.Visible)
            {
                // Clearing here means a reshown filter starts empty.
                textFilter.Text = string.Empty;
            }
        }

        private void textFilter_TextChanged(object sender, EventArgs e)
        {
            this.OnFilterTextChanged(e);
        }

        private void textFilter_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                // Reached only because PreviewKeyDown marks Escape as an input key.
                this.OnCloseNeeded(EventArgs.Empty);
            }
        }

        private void textFilter_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            // Marking every key but Tab as an input key lets Escape reach the KeyDown handler instead of
            // being taken as a dialog key by the hosting form, while Tab still moves the focus.
            if (e.KeyCode != Keys.Tab)
            {
                e.IsInputKey = true;
            }
        }

        private class CloseButton : Control
        {
            /// <summary>
            /// Set only by mouse moves over crossRect and cleared on leave; it selects the darker
            /// gray cross.
            /// </summary>
            private bool mouseOver;
            private Rectangle crossRect;

            public CloseButton()
            {
                // User painting with all drawing in WM_PAINT and double buffering lets OnPaint
                // draw the cross with less flicker.
                this.SetStyle(ControlStyles.UserPaint, true);
                this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
                this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
                this.BackColor = SystemColors.Window;
                // Default size only; ControlFilter.OnLayout resizes it from the text box height.
                this.Size = new Size(16, 16);
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);

                Color c = mouseOver ? Color.Gray : Color.LightGray;

                using (Pen pen = new Pen(c, 1.6f))
                {
                    // Right - 1 and Bottom - 1 keep both diagonals inside crossRect.
                    e.Graphics.DrawLine(pen, crossRect.Left, crossRect.Top, crossRect.Right - 1, crossRect.Bottom - 1);
                    e.Graphics.DrawLine(pen, crossRect.Right - 1, crossRect.Top, crossRect.Left, crossRect.Bottom - 1);
                }
            }

            protected override void OnMouseLeave(EventArgs e)
            {
                base.OnMouseLeave(e);
                this.mouseOver = false;
                this.Invalidate();
            }

            protected override void OnLayout(LayoutEventArgs levent)
            {
                 base.OnLayout(levent);

                int min = Math.Min(this.Width, this.Height);
                // Centres a square of the shorter side and lifts it one pixel: a 16 by 20 button
                // gives min 16 and a rectangle at (0, 1) of size 16.
                this.crossRect = new Rectangle((this.Width - min) / 2, (this.Height - min) / 2 - 1, min, min);
            }

            protected override void OnMouseMove(MouseEventArgs e)
            {
                base.OnMouseMove(e);

                bool mov = this.crossRect.Contains(e.Location);
                // Repaints only when the hover state flips, not on every move.
                if (mov != this.mouseOver)
                {
                    this.mouseOver = mov;
                    this.Invalidate();
                }
            }
        }
    }
}
