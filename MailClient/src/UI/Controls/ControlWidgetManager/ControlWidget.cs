using System.Drawing;
using System.Windows.Forms;

namespace MailClient.UI.Controls.ControlWidgetManager
{
    /// <summary>
    /// A widget of the widget panel; one that keeps its height says so with FixedHeght, Image is
    /// its icon.
    /// </summary>
    public class ControlWidget : UserControl
    {
        public Image Image { get; set; }

        public virtual bool FixedHeght
        {
            get { return false; }
        }
    }
}
