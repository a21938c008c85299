using System.Windows.Forms;

namespace MailClient.UI.Controls
{
    /// <summary>
    /// A vertical scroll bar that never takes the focus, so the control it scrolls keeps the
    /// keyboard.
    /// </summary>
    public class UnselectableScrollbar : VScrollBar
    {
        public UnselectableScrollbar()
        {
            this.SetStyle(ControlStyles.Selectable, false);
            this.TabStop = false;
        }
    }
}
