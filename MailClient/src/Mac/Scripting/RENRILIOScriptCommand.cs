/*
 * Base class for the app's script commands. The exported performDefaultImplementation calls the
 * superclass method through objc_msgSendSuper and wraps the returned pointer, so subclasses
 * override it only to handle commands themselves.
 */
using System;
using Foundation;
using ObjCRuntime;

namespace MailClient.Mac.Scripting
{
    public class RENRILIOScriptCommand : NSScriptCommand
    {
        protected internal RENRILIOScriptCommand(nint handle) : base(handle)
        {
        }

        [Export("performDefaultImplementation")]
        public virtual NSObject PerformDefaultImplementation()
        {
            return Runtime.GetNSObject(MacApi.LibObjc.IntPtr_objc_msgSendSuper(SuperHandle, Selector.GetHandle("performDefaultImplementation")));
        }
    }
}
