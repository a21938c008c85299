using System;
using System.Windows.Forms;

namespace MailClient.Common.UI.Forms
{
    /// <summary>
    /// A form that scales its layout to the screen's resolution (AutoScaleMode.Dpi). A form
    /// whose saved bounds were already scaled asks to skip the scaling of its first bounds.
    /// </summary>
    public class DPIScalableForm : Form
    {
        private bool initialDpiBoundsScalingSuppressed;

        public DPIScalableForm()
        {
            this.AutoScaleMode = AutoScaleMode.Dpi;
        }

        public void SuppressInitialDpiBoundsScaling()
        {
            initialDpiBoundsScalingSuppressed = true;
        }

        protected override void ScaleControl(System.Drawing.SizeF factor, BoundsSpecified specified)
        {
            if (initialDpiBoundsScalingSuppressed)
            {
                initialDpiBoundsScalingSuppressed = false;
                specified &= ~BoundsSpecified.Size;
            }
            base.ScaleControl(factor, specified);
        }
    }
}
