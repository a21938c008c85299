using System;
using System.Windows.Forms;

namespace MailClient.Common.UI.Forms
{
    /// <summary>
    /// A window that draws its own frame. Here the frame is the window manager's; what callers
    /// rely on is BeforeFirstShow, raised once just before the window first becomes visible (the
    /// saved position is applied then).
    /// </summary>
    public class BorderlessForm : DPIScalableForm
    {
        private bool shown;

        public event EventHandler BeforeFirstShow;

        protected override void SetVisibleCore(bool value)
        {
            if (value && !shown)
            {
                shown = true;
                BeforeFirstShow?.Invoke(this, EventArgs.Empty);
            }
            base.SetVisibleCore(value);
        }
    }
}
