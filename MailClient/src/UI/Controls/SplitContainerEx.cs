using System.Windows.Forms;

namespace MailClient.UI.Controls
{
    /// <summary>
    /// The split container of the left spine; it paints without flicker.
    /// </summary>
    public class SplitContainerEx : SplitContainer
    {
        public SplitContainerEx()
        {
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
        }
    }
}
