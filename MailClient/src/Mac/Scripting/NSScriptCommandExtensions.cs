/*
 * Sends the Cocoa suspendExecution and resumeExecutionWithResult: messages to a script command
 * directly through objc_msgSend, with selectors looked up once. Suspending lets a command finish
 * later, and resuming then delivers its result; a null result is sent as nil.
 */
using System;
using Foundation;
using ObjCRuntime;

namespace MailClient.Mac.Scripting
{
    static class NSScriptCommandExtensions
    {
        static readonly nint selSuspendExecution = Selector.GetHandle("suspendExecution");
        static readonly nint selResumeExecutionWithResult = Selector.GetHandle("resumeExecutionWithResult:");

        public static void SuspendExecution(this NSScriptCommand command)
        {
            MacApi.LibObjc.void_objc_msgSend(command.Handle, selSuspendExecution);
        }

        public static void ResumeExecutionWithResult(this NSScriptCommand command, NSObject result)
        {
            MacApi.LibObjc.void_objc_msgSend_IntPtr(command.Handle, selResumeExecutionWithResult, result?.Handle ?? IntPtr.Zero);
        }
    }
}
