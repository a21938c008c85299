using System;
using System.Windows.Forms;

namespace MailClient.UI.Controls
{
    /// <summary>
    /// A NumericUpDown whose height can be forced below the height its font asks for, so it fits
    /// into a grid row.
    /// </summary>
    public class NumericUpDownEx : NumericUpDown
    {
        private int forcedHeight;

        /// <summary>
        /// The height the control keeps whatever its font; 0 leaves the height to the font.
        /// </summary>
        public int ForcedHeight
        {
            get { return forcedHeight; }
            set
            {
                forcedHeight = value;
                if (forcedHeight > 0)
                {
                    this.Height = forcedHeight;
                }
            }
        }

        protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
        {
            if (forcedHeight > 0)
            {
                height = forcedHeight;
            }
            base.SetBoundsCore(x, y, width, height, specified);
        }
    }
}
