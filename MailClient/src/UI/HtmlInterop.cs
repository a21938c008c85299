// Declarations of the MSHTML / OLE interfaces that the message view hands to Internet Explorer's
// browser control (Windows headers mshtmhst.h, docobj.h, oleidl.h, exdisp.h). Only what the
// program calls or implements is declared; the dispatch interfaces declare just the members
// used, by dispatch id. Mono's WebBrowser hosts no such control, so on Linux none is reached.
using System;
using System.Runtime.InteropServices;

namespace HtmlInterop
{
    /// <summary>
    /// Laid out sequentially so the two ints match the native POINT that ShowContextMenu passes by
    /// reference.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct tagPOINT
    {
        public int x;
        public int y;
    }

    /// <summary>
    /// The edges keep the native RECT's order; ResizeBorder receives the struct by reference.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct tagRECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    /// <summary>
    /// Field order and types follow the native MSG; the IntPtr fields keep the handle and
    /// parameters pointer-sized in both 32-bit and 64-bit processes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct tagMSG
    {
        public IntPtr hwnd;
        public uint message;
        public IntPtr wParam;
        public IntPtr lParam;
        public uint time;
        public tagPOINT pt;
    }

    /// <summary>
    /// GetHostInfo receives this by reference, so the implementer fills the flags and the two
    /// wide-character style strings in the caller's struct.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DOCHOSTUIINFO
    {
        public uint cbSize;
        public uint dwFlags;
        public uint dwDoubleClick;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pchHostCss;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pchHostNS;
    }

    /// <summary>
    /// Only the commands used are listed; each value must equal the one Windows defines, because
    /// ExecWB passes the number on unchanged.
    /// </summary>
    public enum OLECMDID
    {
        OLECMDID_PRINT = 6,
        OLECMDID_PRINTPREVIEW = 7,
        OLECMDID_OPTICAL_ZOOM = 63,
    }

    /// <summary>
    /// Tells ExecWB how to treat the user during a command, for example whether printing shows its
    /// dialog first.
    /// </summary>
    public enum OLECMDEXECOPT
    {
        OLECMDEXECOPT_DODEFAULT = 0,
        OLECMDEXECOPT_PROMPTUSER = 1,
        OLECMDEXECOPT_DONTPROMPTUSER = 2,
        OLECMDEXECOPT_SHOWHELP = 3,
    }

    /// <summary>
    /// With no methods, these interfaces can only be handed on through ShowUI and ResizeBorder,
    /// never called through.
    /// </summary>
    [ComImport, Guid("00000115-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleInPlaceUIWindow
    {
    }

    [ComImport, Guid("00000116-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleInPlaceFrame
    {
    }

    [ComImport, Guid("00000117-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleInPlaceActiveObject
    {
    }

    /// <summary>
    /// COM looks the interface up by this GUID, so it has to equal the native one for the cast to
    /// succeed.
    /// </summary>
    [ComImport, Guid("b722bccb-4e68-101b-a2bc-00aa00404770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleCommandTarget
    {
        /// <summary>
        /// PreserveSig hands back the HRESULT as an int instead of throwing, so the caller has to
        /// check it.
        /// </summary>
        [PreserveSig]
        int QueryStatus(ref Guid pguidCmdGroup, uint cCmds, IntPtr prgCmds, IntPtr pCmdText);

        [PreserveSig]
        int Exec(ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, [MarshalAs(UnmanagedType.Struct)] object pvaIn, IntPtr pvaOut);
    }

    /// <summary>
    /// Lets the host decide on context menus, accelerators, drop targets and the look of the
    /// document. The methods stand in the order of the interface's table.
    /// </summary>
    [ComImport, Guid("bd3f23c0-d43e-11cf-893b-00aa00bdce1a"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDocHostUIHandler
    {
        /// <summary>
        /// Each method keeps PreserveSig, so the implementer's int return value goes back to the
        /// browser unchanged instead of through an exception.
        /// </summary>
        [PreserveSig]
        int ShowContextMenu(uint dwID, ref tagPOINT pt, [MarshalAs(UnmanagedType.IUnknown)] object pcmdtReserved, [MarshalAs(UnmanagedType.IDispatch)] object pdispReserved);

        [PreserveSig]
        int GetHostInfo(ref DOCHOSTUIINFO info);

        [PreserveSig]
        int ShowUI(int dwID, IOleInPlaceActiveObject activeObject, IOleCommandTarget commandTarget, IOleInPlaceFrame frame, IOleInPlaceUIWindow doc);

        [PreserveSig]
        int HideUI();

        [PreserveSig]
        int UpdateUI();

        [PreserveSig]
        int EnableModeless(bool fEnable);

        [PreserveSig]
        int OnDocWindowActivate(bool fActivate);

        [PreserveSig]
        int OnFrameWindowActivate(bool fActivate);

        [PreserveSig]
        int ResizeBorder(ref tagRECT rect, IOleInPlaceUIWindow doc, bool fFrameWindow);

        [PreserveSig]
        int TranslateAccelerator(ref tagMSG msg, ref Guid group, uint nCmdID);

        [PreserveSig]
        int GetOptionKeyPath([MarshalAs(UnmanagedType.BStr)] out string pbstrKey, uint dw);

        [PreserveSig]
        int GetDropTarget(System.Windows.Forms.IDropTarget pDropTarget, out System.Windows.Forms.IDropTarget ppDropTarget);

        [PreserveSig]
        int GetExternal([MarshalAs(UnmanagedType.IDispatch)] out object ppDispatch);

        [PreserveSig]
        int TranslateUrl(uint dwTranslate, [MarshalAs(UnmanagedType.LPWStr)] string strURLIn, [MarshalAs(UnmanagedType.LPWStr)] out string pstrURLOut);

        [PreserveSig]
        int FilterDataObject(System.Runtime.InteropServices.ComTypes.IDataObject pDO, out System.Runtime.InteropServices.ComTypes.IDataObject ppDORet);
    }

    [ComImport, Guid("3050f3f0-98b5-11cf-bb82-00aa00bdce0b"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICustomDoc
    {
        /// <summary>
        /// Without PreserveSig, a failing HRESULT from this call reaches the caller as an
        /// exception.
        /// </summary>
        void SetUIHandler(IDocHostUIHandler pUIHandler);
    }

    /// <summary>
    /// Calls go through IDispatch by DispId, so only the ids have to match and the native
    /// interface's other members can stay undeclared.
    /// </summary>
    [ComImport, Guid("D30C1661-CDAF-11d0-8A3E-00C04FC9E26E"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IWebBrowser2
    {
        [DispId(502)]
        void ExecWB(OLECMDID cmdID, OLECMDEXECOPT cmdexecopt, ref object pvaIn, IntPtr pvaOut);
    }

    [ComImport, Guid("332c4425-26cb-11d0-b483-00c04fd90119"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLDocument2
    {
        /// <summary>
        /// Read through IDispatch by this id; the selection's kind is then read from the returned
        /// object's type property.
        /// </summary>
        [DispId(1017)]
        IHTMLSelectionObject selection { get; }
    }

    [ComImport, Guid("3050f25a-98b5-11cf-bb82-00aa00bdce0b"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLSelectionObject
    {
        [DispId(1004)]
        string type { get; }
    }
}
