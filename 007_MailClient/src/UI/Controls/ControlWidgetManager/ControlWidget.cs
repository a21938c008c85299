using System.Windows.Forms;

namespace MailClient.UI.Controls.ControlWidgetManager
{
    /// <summary>
    /// A widget of the widget panel; one that keeps its height says so with FixedHeght.
    /// </summary>
    public class ControlWidget : UserControl
    {
        public virtual bool FixedHeght
        {
            get { return false; }
        }
    }
}
