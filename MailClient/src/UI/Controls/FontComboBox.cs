/*
 * Lists installed font families that support a regular style and draws each entry in its own
 * typeface at size 9. Measuring each item records the widest name in maxWidth, which sets the
 * drop-down list's width when it opens. The list is filled from OnParentChanged when AutoPopulate
 * is set and the designer is not running.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

namespace MailClient.UI.Controls
{
    public class FontComboBox : ComboBox
    {
        private const int DEFAULT_SIZE = 9;
        /// <summary>
        /// Width in pixels of the widest item text measured so far; it only ever grows.
        /// </summary>
        private int maxWidth;
        private bool autoPopulate = true;

        public bool AutoPopulate
        {
            get { return autoPopulate; }
            set { autoPopulate = value; }
        }

        public FontComboBox()
        {
            MaxDropDownItems = 20;
            IntegralHeight = false;
            Sorted = false;
            DropDownStyle = ComboBoxStyle.DropDownList;
            // Variable owner draw makes OnMeasureItem run for each item, so each item's height and
            // width can be measured separately.
            DrawMode = DrawMode.OwnerDrawVariable;
        }

        protected override void OnParentChanged(EventArgs e)
        {
            if (autoPopulate && !UIUtils.DesignMode)
            {
                Populate();
            }

            base.OnParentChanged(e);
        }

        public void Populate()
        {
            // Families without a regular style are skipped, since each item is later built with
            // new Font(name, size), which uses the regular style.
            foreach (FontFamily fontFamily in FontFamily.Families)
            {
                if (fontFamily.IsStyleAvailable(FontStyle.Regular))
                    Items.Add(fontFamily.Name);
            }

            if (Items.Count > 0)
                SelectedIndex = 0;
        }

        protected override void OnMeasureItem(MeasureItemEventArgs e)
        {
            if (e.Index > -1)
            {
                int w = 0;
                string font = Items[e.Index].ToString();
                Font f;

                using (f = new Font(font, DEFAULT_SIZE))
                {
                    SizeF fontSizeF = e.Graphics.MeasureString(font, f);
                    e.ItemHeight = (int)fontSizeF.Height;
                    w = (int)fontSizeF.Width;
                }

                maxWidth = Math.Max(maxWidth, w);
                // Caps item height at 20 pixels: a measured height of 26.7 becomes 26 and then 20,
                // while 14.2 stays 14.
                e.ItemHeight = Math.Min(e.ItemHeight, 20);
            }

            base.OnMeasureItem(e);
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            if (e.Index > -1)
            {
                string font = Items[e.Index].ToString();

                using (Font f = new Font(font, DEFAULT_SIZE))
                {
                    e.DrawBackground();

                    // Selected items get highlight text over the background DrawBackground has
                    // painted; when state bit 4 is set, the item is redrawn as a control-coloured
                    // box with gray text.
                    if ((e.State & DrawItemState.Selected) != DrawItemState.None)
                    {
                        e.Graphics.DrawString(font, f, new SolidBrush(SystemColors.HighlightText),
                            e.Bounds.X * 2, e.Bounds.Y);
                    }
                    else if ((Convert.ToInt16(e.State) & 4) == 4)
                    {
                        e.Graphics.FillRectangle(new SolidBrush(SystemColors.Control), e.Bounds);
                        e.Graphics.DrawString(font, f, new SolidBrush(SystemColors.GrayText), e.Bounds.X * 2, e.Bounds.Y);
                    }
                    else
                    {
                        e.Graphics.DrawString(font, f, new SolidBrush(ForeColor),
                            e.Bounds.X * 2, e.Bounds.Y);
                    }

                    e.DrawFocusRectangle();
                }
            }

            base.OnDrawItem(e);
        }

        protected override void OnDropDown(EventArgs e)
        {
            // Adds 20 pixels to the widest name, so a widest width of 143 gives a 163-pixel list.
            DropDownWidth = maxWidth + 20;
        }
    }
}
