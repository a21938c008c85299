using System;
using System.Drawing;
using System.Windows.Forms;
using MailClient.UI.BalloonDetail;
using MailClient.UI.Forms;

namespace MailClient.UI
{
    /// <summary>
    /// Keeps the one detail balloon of the main window: a balloon is shown over its owner without
    /// taking the focus (BalloonPopupHelper) and is hidden when the view under it changes.
    /// </summary>
    public class BalloonManager
    {
        private static readonly BalloonManager instance = new BalloonManager();

        private readonly BalloonPopupHelper popupHelper = new BalloonPopupHelper();
        private Form owner;
        private FormBalloonDetail balloon;

        public static BalloonManager Instance
        {
            get { return instance; }
        }

        private BalloonManager()
        {
        }

        /// <summary>
        /// Sets the window the balloons belong to; its activation messages keep it looking active
        /// while a balloon is up.
        /// </summary>
        public void Initialize(Form owner)
        {
            if (owner == null || owner == this.owner)
            {
                return;
            }

            if (this.owner != null)
            {
                popupHelper.ReleaseHandle();
            }
            this.owner = owner;
            if (owner.IsHandleCreated)
            {
                popupHelper.AssignHandle(owner.Handle);
            }
            else
            {
                owner.HandleCreated += delegate { popupHelper.AssignHandle(owner.Handle); };
            }
        }

        public bool IsBalloonShown
        {
            get { return balloon != null && !balloon.IsDisposed && balloon.Visible; }
        }

        /// <summary>
        /// Shows the balloon at the screen location, hiding the one shown before.
        /// </summary>
        public void ShowBalloon(FormBalloonDetail balloon, Point location)
        {
            HideBalloon();
            this.balloon = balloon;
            popupHelper.ShowPopup(owner, balloon, location);
        }

        public void HideBalloon()
        {
            popupHelper.ClosePopup();
            balloon = null;
        }
    }
}
