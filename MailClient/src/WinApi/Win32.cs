// Stand-in for the user32/gdi32/kernel32 calls the program makes. Linux has none of those
// libraries, so each call is done here with managed WinForms and GDI+ (System.Drawing) instead:
// a device context is the Graphics behind Graphics.GetHdc, a window handle is the Control behind
// Control.FromHandle.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace WinApi
{
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public RECT(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public RECT(Rectangle rectangle)
            : this(rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Bottom)
        {
        }

        public Rectangle ToRectangle()
        {
            return Rectangle.FromLTRB(Left, Top, Right, Bottom);
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct WINDOWPLACEMENT
    {
        public int length;
        public int flags;
        public int showCmd;
        public Point ptMinPosition;
        public Point ptMaxPosition;
        public RECT rcNormalPosition;
    }

    [Flags]
    public enum STARTUPINFOF : int
    {
        STARTF_USESHOWWINDOW = 0x00000001,
        STARTF_USESIZE = 0x00000002,
        STARTF_USEPOSITION = 0x00000004,
    }

    public enum ShowWindowState : short
    {
        HIDE = 0,
        NORMAL = 1,
        MINIMIZED = 2,
        MAXIMIZED = 3,
        SHOWNOACTIVATE = 4,
        SHOW = 5,
        MINIMIZE = 6,
        MINIMIZED_NOT_ACTIVE = 7,
        SHOWNA = 8,
        RESTORE = 9,
    }

    [StructLayout(LayoutKind.Sequential)]
    public class STARTUPINFO
    {
        public int cb;
        public STARTUPINFOF dwFlags;
        public ShowWindowState wShowWindow;
    }

    public static class Win32
    {
        public const int WPF_RESTORETOMAXIMIZED = 2;

        public const uint ETO_OPAQUE = 0x0002;
        public const uint ETO_CLIPPED = 0x0004;

        private const uint TA_RIGHT = 2;
        private const uint TA_CENTER = 6;

        private const int SW_HIDE = 0;
        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_NOMOVE = 0x0002;
        private static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;

            public RECT(Rectangle rectangle)
            {
                Left = rectangle.Left;
                Top = rectangle.Top;
                Right = rectangle.Right;
                Bottom = rectangle.Bottom;
            }
        }

        public enum TernaryRasterOperations : uint
        {
            SRCCOPY = 0x00CC0020,
        }

        /// <summary>
        /// What GDI keeps on a device context between calls: text and background colour, text
        /// alignment and the selected font.
        /// </summary>
        private class DeviceContextState
        {
            public Color TextColor = Color.Black;
            public Color BackColor = Color.White;
            public uint TextAlign;
            public Font Font;
        }

        private static readonly Dictionary<IntPtr, DeviceContextState> states = new Dictionary<IntPtr, DeviceContextState>();

        private static DeviceContextState GetState(IntPtr hdc)
        {
            lock (states)
            {
                DeviceContextState state;
                if (!states.TryGetValue(hdc, out state))
                {
                    // A device context lives for one paint; the states of old ones are dropped
                    // now and then (callers set colours and font again on each paint).
                    if (states.Count >= 64)
                    {
                        foreach (DeviceContextState old in states.Values)
                        {
                            if (old.Font != null)
                            {
                                old.Font.Dispose();
                            }
                        }
                        states.Clear();
                    }
                    state = new DeviceContextState();
                    states[hdc] = state;
                }
                return state;
            }
        }

        public static int SetTextColor(IntPtr hdc, int crColor)
        {
            DeviceContextState state = GetState(hdc);
            int previous = ColorTranslator.ToWin32(state.TextColor);
            state.TextColor = ColorTranslator.FromWin32(crColor);
            return previous;
        }

        public static int SetBkColor(IntPtr hdc, int crColor)
        {
            DeviceContextState state = GetState(hdc);
            int previous = ColorTranslator.ToWin32(state.BackColor);
            state.BackColor = ColorTranslator.FromWin32(crColor);
            return previous;
        }

        public static uint SetTextAlign(IntPtr hdc, uint fMode)
        {
            DeviceContextState state = GetState(hdc);
            uint previous = state.TextAlign;
            state.TextAlign = fMode;
            return previous;
        }

        /// <summary>
        /// Selects a font made by Font.ToHfont into the device context. The font is read back
        /// from its handle at once, so the handle may be deleted right after.
        /// </summary>
        public static IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj)
        {
            Font font = FontFromHandle(hgdiobj);
            if (font != null)
            {
                DeviceContextState state = GetState(hdc);
                Font previous = state.Font;
                state.Font = font;
                if (previous != null)
                {
                    previous.Dispose();
                }
            }
            return IntPtr.Zero;
        }

        public static bool DeleteObject(IntPtr hObject)
        {
            return true;
        }

        /// <summary>
        /// Draws text at x,y (the left, middle or right end of the text by the alignment set on the
        /// device context), in its text colour and font. ETO_OPAQUE first fills lprc with the
        /// background colour; ETO_CLIPPED keeps the text inside lprc.
        /// </summary>
        public static bool ExtTextOut(IntPtr hdc, int X, int Y, uint fuOptions, ref RECT lprc, string lpString, int cbCount, IntPtr lpDx)
        {
            DeviceContextState state = GetState(hdc);
            Rectangle rect = Rectangle.FromLTRB(lprc.Left, lprc.Top, lprc.Right, lprc.Bottom);
            string text = lpString == null ? String.Empty : lpString.Substring(0, Math.Min(cbCount, lpString.Length));
            Font font = state.Font ?? Control.DefaultFont;

            using (Graphics g = Graphics.FromHdc(hdc))
            {
                if ((fuOptions & ETO_OPAQUE) != 0)
                {
                    using (SolidBrush brush = new SolidBrush(state.BackColor))
                    {
                        g.FillRectangle(brush, rect);
                    }
                }
                if ((fuOptions & ETO_CLIPPED) != 0)
                {
                    g.SetClip(rect);
                }

                TextFormatFlags flags = TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.NoPadding;
                int width = TextRenderer.MeasureText(g, text, font, new Size(Int32.MaxValue, Int32.MaxValue), flags).Width;
                int left = X;
                if ((state.TextAlign & TA_CENTER) == TA_CENTER)
                {
                    left = X - width / 2;
                }
                else if ((state.TextAlign & TA_RIGHT) == TA_RIGHT)
                {
                    left = X - width;
                }
                TextRenderer.DrawText(g, text, font, new Point(left, Y), state.TextColor, flags);
            }
            return true;
        }

        /// <summary>
        /// Copies a block of pixels. Only a copy inside one device context is asked for (rows kept
        /// while scrolling), and GDI+ cannot read back from a Graphics, so nothing is copied: the
        /// caller repaints every row it invalidated after the call.
        /// </summary>
        public static bool BitBlt(IntPtr hdc, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, TernaryRasterOperations dwRop)
        {
            return true;
        }

        /// <summary>
        /// Hands the message to the window procedure of the control that owns the handle and
        /// returns its result.
        /// </summary>
        public static IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam)
        {
            Control control = Control.FromHandle(hWnd);
            if (control == null || control.IsDisposed)
            {
                return IntPtr.Zero;
            }

            object[] args = new object[] { Message.Create(hWnd, Msg, wParam, lParam) };
            typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, args);
            return ((Message)args[0]).Result;
        }

        public static IntPtr SendMessage(IntPtr hWnd, int Msg, int wParam, IntPtr lParam)
        {
            return SendMessage(hWnd, Msg, new IntPtr(wParam), lParam);
        }

        /// <summary>
        /// Queues the message to the control's thread; it is handled like SendMessage once the
        /// thread's message loop runs.
        /// </summary>
        public static bool PostMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam)
        {
            Control control = Control.FromHandle(hWnd);
            if (control == null || control.IsDisposed)
            {
                return false;
            }

            control.BeginInvoke(new MethodInvoker(delegate { SendMessage(hWnd, Msg, wParam, lParam); }));
            return true;
        }

        public static bool PostMessage(IntPtr hWnd, int Msg, int wParam, IntPtr lParam)
        {
            return PostMessage(hWnd, Msg, new IntPtr(wParam), lParam);
        }

        /// <summary>
        /// Shows or hides the window. Forms that do not want to be activated say so through
        /// ShowWithoutActivation, which WinForms honours when they become visible.
        /// </summary>
        public static bool ShowWindow(IntPtr hWnd, int nCmdShow)
        {
            Control control = Control.FromHandle(hWnd);
            if (control == null)
            {
                return false;
            }

            bool wasVisible = control.Visible;
            control.Visible = nCmdShow != SW_HIDE;
            return wasVisible;
        }

        /// <summary>
        /// Moves and sizes the window unless SWP_NOMOVE / SWP_NOSIZE say otherwise; HWND_TOPMOST
        /// keeps a form above the others.
        /// </summary>
        public static bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags)
        {
            Control control = Control.FromHandle(hWnd);
            if (control == null)
            {
                return false;
            }

            BoundsSpecified specified = BoundsSpecified.None;
            if ((uFlags & SWP_NOMOVE) == 0)
            {
                specified |= BoundsSpecified.Location;
            }
            if ((uFlags & SWP_NOSIZE) == 0)
            {
                specified |= BoundsSpecified.Size;
            }
            control.SetBounds(X, Y, cx, cy, specified);

            Form form = control as Form;
            if (form != null && hWndInsertAfter == HWND_TOPMOST)
            {
                form.TopMost = true;
            }
            return true;
        }

        /// <summary>
        /// The window next to hWnd in the z-order. WinForms does not expose the z-order of
        /// top-level windows, so there is never one: callers then show their window the ordinary
        /// way.
        /// </summary>
        public static IntPtr GetWindow(IntPtr hWnd, uint uCmd)
        {
            return IntPtr.Zero;
        }

        /// <summary>
        /// The handle of the innermost visible control of this program under the screen point,
        /// IntPtr.Zero over other programs' windows.
        /// </summary>
        public static IntPtr WindowFromPoint(Point point)
        {
            Control found = null;
            foreach (Form form in Application.OpenForms)
            {
                if (form.Visible && form.Bounds.Contains(point) && (found == null || form.TopMost))
                {
                    found = form;
                }
            }
            if (found == null)
            {
                return IntPtr.Zero;
            }

            Control child = found.GetChildAtPoint(found.PointToClient(point), GetChildAtPointSkip.Invisible);
            while (child != null)
            {
                found = child;
                child = found.GetChildAtPoint(found.PointToClient(point), GetChildAtPointSkip.Invisible);
            }
            return found.Handle;
        }

        /// <summary>
        /// Keyboard input is not synthesised; the call does nothing.
        /// </summary>
        public static void keybd_event(byte bVk, byte bScan, int dwFlags, int dwExtraInfo)
        {
        }

        public static bool GetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT lpwndpl)
        {
            lpwndpl = new WINDOWPLACEMENT();
            lpwndpl.length = Marshal.SizeOf(lpwndpl);

            Form form = Control.FromHandle(hWnd) as Form;
            if (form == null)
            {
                return false;
            }

            switch (form.WindowState)
            {
                case FormWindowState.Maximized:
                    lpwndpl.showCmd = (int)ShowWindowState.MAXIMIZED;
                    break;
                case FormWindowState.Minimized:
                    lpwndpl.showCmd = (int)ShowWindowState.MINIMIZED;
                    break;
                default:
                    lpwndpl.showCmd = (int)ShowWindowState.NORMAL;
                    break;
            }
            Rectangle normal = form.WindowState == FormWindowState.Normal ? form.Bounds : form.RestoreBounds;
            lpwndpl.rcNormalPosition = new WinApi.RECT(normal);
            lpwndpl.ptMaxPosition = form.WindowState == FormWindowState.Maximized ? form.Location : normal.Location;
            return true;
        }

        /// <summary>
        /// A program started on Linux gets no show command from its starter, so no flag is set.
        /// </summary>
        public static void GetStartupInfo(STARTUPINFO lpStartupInfo)
        {
            lpStartupInfo.dwFlags = 0;
            lpStartupInfo.wShowWindow = ShowWindowState.NORMAL;
        }

        [DllImport("gdiplus")]
        private static extern int GdipGetFontSize(IntPtr font, out float size);

        [DllImport("gdiplus")]
        private static extern int GdipGetFontStyle(IntPtr font, out int style);

        [DllImport("gdiplus")]
        private static extern int GdipGetFontUnit(IntPtr font, out int unit);

        [DllImport("gdiplus")]
        private static extern int GdipGetFamily(IntPtr font, out IntPtr family);

        [DllImport("gdiplus", CharSet = CharSet.Unicode)]
        private static extern int GdipGetFamilyName(IntPtr family, StringBuilder name, int language);

        /// <summary>
        /// On Mono Font.ToHfont hands out the GDI+ font itself; its family, size, style and unit
        /// give the same font again.
        /// </summary>
        private static Font FontFromHandle(IntPtr hfont)
        {
            float size;
            int style, unit;
            IntPtr family;
            StringBuilder name = new StringBuilder(64);
            if (hfont == IntPtr.Zero
                || GdipGetFontSize(hfont, out size) != 0
                || GdipGetFontStyle(hfont, out style) != 0
                || GdipGetFontUnit(hfont, out unit) != 0
                || GdipGetFamily(hfont, out family) != 0
                || GdipGetFamilyName(family, name, 0) != 0)
            {
                return null;
            }
            return new Font(name.ToString(), size, (FontStyle)style, (GraphicsUnit)unit);
        }
    }
}
