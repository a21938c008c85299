/*
 * Shows a sidebar details form as a popup at a given screen point without taking focus, and hides
 * it when a context-menu message reaches this window. ShowPopup stores the owner and popup, then
 * either inserts the popup behind a form opened after the owner through Win32 calls, or shows it
 * as an owned form. WndProc and ClosePopup share the stored popup reference, which ClosePopup
 * clears so that later calls and messages do nothing.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;

namespace MailClient.UI.Controls.ControlSidebar
{
    public class SidebarPopupHelper : NativeWindow
    {
        private const int WM_CONTEXTMENU = 0x7B;

        private static bool ShowWindow(IntPtr hWnd, int nCmdShow) => WinApi.Win32.ShowWindow(hWnd, nCmdShow);
        private const int SW_SHOWNOACTIVATE = 4;

        private static bool SetWindowPos(int hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags) => WinApi.Win32.SetWindowPos(new IntPtr(hWnd), hWndInsertAfter, X, Y, cx, cy, uFlags);
        private const int HWND_TOPMOST = -1;
        private const uint SWP_NOACTIVATE = 0x0010; 

        private Forms.SidebarForms.FormSidebarDetails popup;

        private Form owner;

        public void ShowPopup(Form owner, Forms.SidebarForms.FormSidebarDetails popup, Point location)
        {
            this.owner = owner;

            this.popup = popup; 

            popup.StartPosition = FormStartPosition.Manual; 
            popup.Location = location;

            // Scans open forms in list order, and each form after owner overwrites formFound, so
            // it ends as the last one listed: owner, A, B gives B, while owner listed last gives
            // null.
            bool isFound = false;
            Form formFound = null; 
            foreach (var form in Application.OpenForms)
            {
                if (form == owner)
                {
                    isFound = true;
                }
                else
                {
                    if (isFound)
                    {
                        formFound = form as Form;
                    }
                }
            }

            // With such a form, the popup is shown without activation and placed in z-order
            // directly below that form, at location and at its current size.
            if (formFound != null)
            {
                ShowWindow(popup.Handle, SW_SHOWNOACTIVATE); 
                SetWindowPos(popup.Handle.ToInt32(), formFound.Handle, location.X, location.Y, popup.Width, popup.Height, SWP_NOACTIVATE);
            }
            else
            {
                // Otherwise the popup becomes an owned window of owner.
                popup.Show(owner); 
            }            
        }
                                                                              
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);

            // Base handling runs first, and the popup closes only while it is still visible.
            if (popup != null && popup.Visible)
            {
                if (m.Msg == WM_CONTEXTMENU)
                {
                    ClosePopup();
                }
            }
        }

        public void ClosePopup()
        {
            // Hides rather than disposes, so the caller keeps the form; clearing the references
            // makes repeated calls no-ops.
            if (popup != null && !popup.IsDisposed)
            {
                popup.Hide();
                popup = null; 
                owner = null;
            }
        }
    }
}
