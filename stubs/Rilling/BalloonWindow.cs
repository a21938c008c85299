// Stand-in for the balloon window of an outside library: a borderless, topmost popup form that
// stays out of the taskbar. Derived classes add to its window styles and show behaviour.
using System.Windows.Forms;

namespace Rilling.Common.UI.Forms
{
    public class BalloonWindow : Form
    {
        public BalloonWindow()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            TopMost = true;
        }
    }
}
