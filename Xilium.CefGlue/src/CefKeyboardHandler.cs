/*
 * Keyboard hooks whose defaults return false; OnPreKeyEvent also sets isKeyboardShortcut to false,
 * because an out parameter must be assigned before returning.
 */
using System;

namespace Xilium.CefGlue
{
    public abstract unsafe class CefKeyboardHandler
    {
        protected virtual bool OnPreKeyEvent(CefBrowser browser, CefKeyEvent keyEvent, IntPtr os_event, out bool isKeyboardShortcut)
        {
            isKeyboardShortcut = false;
            return false;
        }

        protected virtual bool OnKeyEvent(CefBrowser browser, CefKeyEvent keyEvent, IntPtr osEvent)
        {
            return false;
        }
    }
}
