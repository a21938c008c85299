/*
 * Adapts two optional delegates to the callback interface, so Continue and Cancel each run their
 * own delegate when it was supplied and otherwise do nothing.
 */
using System;

namespace Xilium.CefGlue
{
    internal class CefUrlProtocolCallback : ICefCallback
    {
        private Action continueDelegate;
        private Action cancelDelegate;

        /// <summary>
        /// Both delegates are kept as given, and nothing stops either method from running its
        /// delegate more than once.
        /// </summary>
        public CefUrlProtocolCallback(Action continueDelegate, Action cancelDelegate)
        {
            this.continueDelegate = continueDelegate;
            this.cancelDelegate = cancelDelegate;
        }

        public void Continue()
        {
            if (continueDelegate != null) continueDelegate(); 
        }

        public void Cancel()
        {
            if (cancelDelegate != null) cancelDelegate(); 
        }
    }
}
