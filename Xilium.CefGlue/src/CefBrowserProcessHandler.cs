/*
 * Base class for browser-process events; every hook is virtual and does nothing by default, and
 * GetPrintHandler returns null, meaning no print handler.
 */
namespace Xilium.CefGlue
{
    public unsafe abstract class CefBrowserProcessHandler
    {
        protected virtual void OnContextInitialized() { }

        protected virtual void OnBeforeChildProcessLaunch(CefCommandLine commandLine) { }

        protected virtual void OnRenderProcessThreadCreated(CefListValue extraInfo) { }
        protected virtual void OnScheduleMessagePumpWork(long delayMs) { }

        protected virtual CefPrintHandler GetPrintHandler() { return null; }
    }
}
