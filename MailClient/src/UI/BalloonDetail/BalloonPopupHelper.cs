using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace MailClient.UI.BalloonDetail
{
    ///<summary>
    ///A helper class to  show a  popup window that doesn't steal focus from main window
    ///</summary>

    public class BalloonPopupHelper : NativeWindow
    {
        private const int WM_ACTIVATE = 0x6;
        private const int WM_ACTIVATEAPP = 0x1C;
        private const int WM_NCACTIVATE = 0x86;

        /// <summary>
        /// Set by ShowPopup and cleared by ClosePopup, so activation messages are handled only
        /// while the popup is shown.
        /// </summary>
        private MailClient.UI.Forms.FormBalloonDetail popup;
        private Form owner;

        private static int SendMessage(IntPtr handle,int msg, int wParam, IntPtr lParam) => (int)WinApi.Win32.SendMessage(handle, msg, wParam, lParam);

        private static int PostMessage(IntPtr handle,int msg, int wParam, IntPtr lParam) => WinApi.Win32.PostMessage(handle, msg, wParam, lParam) ? 1 : 0;

        private static void keybd_event(byte bVk, byte bScan, int dwFlags, int dwExtraInfo) => WinApi.Win32.keybd_event(bVk, bScan, dwFlags, dwExtraInfo);

        private const int KEYEVENTF_KEYUP = 2;

        public void ShowPopup(Form owner, MailClient.UI.Forms.FormBalloonDetail popup, Point location){
            this.owner = owner;
            this.popup = popup;

            popup.StartPosition = FormStartPosition.Manual;
            popup.Location = location;

            popup.Show(owner);
        }

        protected override void WndProc(ref Message m) {
            base.WndProc (ref m);
            if (popup != null && popup.Visible) {
                if (m.Msg == WM_NCACTIVATE) {
                    // Keeps the owner's title bar looking active while the popup is shown, by
                    // sending back an active state when told it is inactive.
                    if ((int) m.WParam == 0) {
                        SendMessage(this.Handle, WM_NCACTIVATE, 1, IntPtr.Zero);
                    }
                } else if (m.Msg == WM_ACTIVATEAPP) {
                    // When the application loses activation, the popup closes and the title bar is
                    // set back to inactive.
                    if ((int) m.WParam == 0) {
                        ClosePopup ();
                        PostMessage(this.Handle, WM_NCACTIVATE, 0, IntPtr.Zero);
                    }
                }
            }

        }

        public void ClosePopup(){
            // After this call popup is null, so a second call does nothing.
            if (popup != null && !popup.IsDisposed) {
                popup.Hide ();
                popup = null;
                owner = null;
            }
        }
    }
}
