/*
 * Script command registered under its Objective-C class name. Its default handling passes itself
 * to AppExtension.HandleMailTo and returns null as the result.
 */
using AppKit;
using Foundation;
using ObjCRuntime;

namespace MailClient.Mac.Scripting
{
    [Register("RENRILIOMailToCommand")]
    public class RENRILIOMailToCommand : RENRILIOScriptCommand
    {
        protected internal RENRILIOMailToCommand(NativeHandle handle) : base(handle)
        {
        }

        public override NSObject PerformDefaultImplementation()
        {
            AppExtension.HandleMailTo(NSApplication.SharedApplication, this);
            return null;
        }
    }
}
