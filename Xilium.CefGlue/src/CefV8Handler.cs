/*
 * Wraps a subclass's Execute override behind the internal execute entry point, which logs the
 * returned value and turns any thrown exception into the exception text and a false result, so no
 * exception escapes to the caller.
 */
namespace Xilium.CefGlue;

using System;
using Xilium.CefGlue.Interop;

public abstract class CefV8Handler : IDisposable
{
    protected abstract bool Execute(string name, CefV8Value obj, CefV8Value[] arguments, ref CefV8Value returnValue, ref string exception);

    internal bool execute(string name, CefV8Value obj, CefV8Value[] arguments, ref CefV8Value returnValue, ref string exception)
    {
        try
        {
            var result = Execute(name, obj, arguments, ref returnValue, ref exception);
            CefUtility.WriteLine(" -> " + CefUtility.ToString(returnValue));

            return result;
        }
        catch (Exception e)
        {
            exception = e.ToString();
            Console.Error.WriteLine("CefV8Handler.Execute(name={0},value={1},args={2},) => {3}", name, obj, CefUtility.ToString(arguments), exception);
            // Replaces any partial value the override set before it threw, so the caller still
            // gets a null V8 value.
            returnValue = CefV8Value.CreateNull();
            return false;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing) { }
}
