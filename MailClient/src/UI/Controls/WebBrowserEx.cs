/*
 * Extends the WinForms browser control so that, once each document finishes loading, a custom
 * document-host UI handler is attached to that document. The handler suppresses the built-in
 * context menu and sets host flags from the control's scroll-bar setting and the application's
 * visual-style state. It also swallows some keyboard shortcuts while the control's shortcuts are
 * disabled, and hands ObjectForScripting to page script. Zoom and CanZoom both gate optical zoom
 * on the control's reported major version being 7 or more.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using HtmlInterop;

namespace MailClient.UI.Controls
{
    public class WebBrowserEx:WebBrowser
    {
        /// <summary>
        /// Answers the browser's host UI callbacks with COM HRESULT integers: 0 (S_OK) reports that
        /// the host handled the call, and 1 (S_FALSE) lets the browser fall back to its own
        /// behaviour.
        /// </summary>
        private class WebBrowserUIHandler:IDocHostUIHandler
        {
            /// <summary>
            /// The owning control is read on every callback rather than copied, so the current
            /// ScrollBarsEnabled, WebBrowserShortcutsEnabled and ObjectForScripting values are
            /// always used.
            /// </summary>
            WebBrowserEx webBrowser;
            #region IDocHostUIHandler Members

            public WebBrowserUIHandler(WebBrowserEx webBrowser)
            {
                this.webBrowser = webBrowser;
            }

            int IDocHostUIHandler.ShowContextMenu(uint dwID, ref tagPOINT pt, object pcmdtReserved, object pdispReserved)
            {
                // Reporting S_OK marks the menu as already shown, so the browser displays no
                // context menu of its own for any element.
                return 0;
            }

            int IDocHostUIHandler.GetHostInfo(ref DOCHOSTUIINFO info)
            {
                info.dwDoubleClick = 0;
                // The result starts from a fixed flag set and then gains one of two bits for the
                // scroll-bar setting and one of two for visual styles, both read when the browser
                // asks.
                info.dwFlags = 0x00200010;
                if (!webBrowser.ScrollBarsEnabled)
                {
                    info.dwFlags = info.dwFlags | 0x00000008;
                }
                else
                {
                    info.dwFlags = info.dwFlags | 0x00000080;
                }
                if (Application.RenderWithVisualStyles)
                {
                    info.dwFlags = info.dwFlags | 0x00040000;
                }
                else
                {
                    info.dwFlags = info.dwFlags | 0x00080000;
                }

                return 0; //S_OK;
            }

            int IDocHostUIHandler.ShowUI(int dwID, IOleInPlaceActiveObject activeObject, IOleCommandTarget commandTarget, IOleInPlaceFrame frame, IOleInPlaceUIWindow doc)
            {
                return 1; //S_FALSE;
            }

            int IDocHostUIHandler.HideUI()
            {
                return unchecked((int)0x80004001); //E_NOTIMPL;
            }

            int IDocHostUIHandler.UpdateUI()
            {
                return unchecked((int)0x80004001); //E_NOTIMPL;
            }

            int IDocHostUIHandler.EnableModeless(bool fEnable)
            {
                return unchecked((int)0x80004001); //E_NOTIMPL;
            }

            int IDocHostUIHandler.OnDocWindowActivate(bool fActivate)
            {
                return unchecked((int)0x80004001); //E_NOTIMPL;
            }

            int IDocHostUIHandler.OnFrameWindowActivate(bool fActivate)
            {
                return unchecked((int)0x80004001); //E_NOTIMPL;
            }

            int IDocHostUIHandler.ResizeBorder(ref tagRECT rect, IOleInPlaceUIWindow doc, bool fFrameWindow)
            {
                return unchecked((int)0x80004001); //E_NOTIMPL;
            }

            int IDocHostUIHandler.TranslateAccelerator(ref tagMSG msg, ref Guid group, uint nCmdID)
            {
                // Keys are filtered only while the control's shortcuts are disabled; with
                // shortcuts enabled every key returns S_FALSE and the browser handles it normally.
                if (!webBrowser.WebBrowserShortcutsEnabled)
                {
                    // Any key the browser passes with a nonzero command ID is reported as handled,
                    // so that command does not run.
                    if (nCmdID != 0)
                    {
                        return 0; //S_OK
                    }

                    // The low byte of wParam holds the virtual-key code, and OR-ing in the current
                    // modifier state gives a Keys value, e.g. P (0x50) with Ctrl held becomes
                    // Keys.P | Keys.Control.
                    KeyEventArgs e = new KeyEventArgs((Keys)((int)msg.wParam & 0xFF | (int)Control.ModifierKeys));

                    // Modifiers must equal Control alone, so Ctrl+N, Ctrl+P and Ctrl+H are
                    // swallowed while Ctrl+Shift+P falls through to S_FALSE.
                    if (e.Modifiers == Keys.Control &&
                        (((e.KeyCode == Keys.N || e.KeyCode == Keys.P)) || e.KeyCode == Keys.H))
                    {
                        return 0; //S_OK
                    }
                }

                return 1; //S_FALSE
            }

            int IDocHostUIHandler.GetOptionKeyPath(out string pbstrKey, uint dw)
            {
                pbstrKey = null;
                return unchecked((int)0x80004001); //E_NOTIMPL;
            }

            int IDocHostUIHandler.GetDropTarget(IDropTarget pDropTarget, out IDropTarget ppDropTarget)
            {
                ppDropTarget = null;
                return unchecked((int)0x80004001); //E_NOTIMPL;
            }

            int IDocHostUIHandler.GetExternal(out object ppDispatch)
            {
                // The control's ObjectForScripting becomes the object page script reaches as
                // window.external, and it may be null.
                ppDispatch = webBrowser.ObjectForScripting;
                return 0; //.NET handles any control levels - so ignore semantics.
            }

            int IDocHostUIHandler.TranslateUrl(uint dwTranslate, string strURLIn, out string pstrURLOut)
            {
                // S_FALSE with a null output leaves every URL unchanged.
                pstrURLOut = null;
                return 1; //S_FALSE - no translation.
            }

            int IDocHostUIHandler.FilterDataObject(System.Runtime.InteropServices.ComTypes.IDataObject pDO, out System.Runtime.InteropServices.ComTypes.IDataObject ppDORet)
            {
                ppDORet = null;
                return 1; //S_FALSE - no filtering of source data object.
            }
            #endregion
        }

        private object site;

        public WebBrowserEx()
        {
            
        }

        protected override void OnDocumentCompleted(WebBrowserDocumentCompletedEventArgs e)
        {
            // The handler is set on each completed document before the base method raises
            // DocumentCompleted, so subscribers already see the custom host behaviour. Until the
            // first completion the browser uses its defaults.
            ICustomDoc doc = (ICustomDoc)Document.DomDocument;
            doc.SetUIHandler(new WebBrowserUIHandler(this));
            base.OnDocumentCompleted(e);
        }

        protected override System.Windows.Forms.WebBrowserSiteBase CreateWebBrowserSiteBase()
        {
            // Keeps a reference to the site that the base class builds, and returns that same
            // object unchanged.
            WebBrowserSiteBase site = base.CreateWebBrowserSiteBase();
            this.site = site;
            return site;
        }

        public bool CanZoom
        {
            // Version is the browser's reported version, and Zoom uses the same major-version
            // test.
            get { return Version.Major >= 7; }
        }

        public void Zoom(int factor)
        {
            // The cast runs before the version check, and below major version 7 the method returns
            // without zooming. The factor is boxed because ExecWB takes its input by ref as an
            // object, and the don't-prompt option runs the command without asking the user.
            IWebBrowser2 browser = (IWebBrowser2)ActiveXInstance;

            object zoom = factor;
            if (Version.Major >= 7)
                browser.ExecWB(OLECMDID.OLECMDID_OPTICAL_ZOOM, OLECMDEXECOPT.OLECMDEXECOPT_DONTPROMPTUSER,
                    ref zoom, IntPtr.Zero);
        }
    }
}
