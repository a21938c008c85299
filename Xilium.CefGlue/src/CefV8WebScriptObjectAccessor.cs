/*
 * Exposes the properties of a WebKit script object to V8-style callers as a CefV8Accessor. Reads
 * go through CefUtility.ValueForKey and are wrapped by CefV8Value.FromNSObject with the owning
 * object; writes use key-value coding. Both catch any exception and return false with its text.
 */
using System;

using Foundation;
using WebKit;

namespace Xilium.CefGlue
{
    internal class CefV8WebScriptObjectAccessor : CefV8Accessor
    {
        internal WebScriptObject webScriptObject;

        internal CefV8WebScriptObjectAccessor(WebScriptObject webScriptObject)
        {
            this.webScriptObject = webScriptObject;
        }

        protected override bool Get(string name, CefV8Value obj, out CefV8Value returnValue, out string exception)
        {
            try
            {
                var value = CefUtility.ValueForKey(webScriptObject, name);
                returnValue = CefV8Value.FromNSObject(this.webScriptObject, value);
                // The property name is kept on the wrapped value as its function name.
                returnValue.functionName = name;
                exception = null;
                return true;
            }
            catch (Exception e)
            {
                exception = e.ToString(); 
            }

            // The out value must still be assigned on failure, so the caller gets undefined
            // alongside the exception text.
            returnValue = CefV8Value.CreateUndefined();
            return false;
        }

        protected override bool Set(string name, CefV8Value obj, CefV8Value value, out string exception)
        {
            try
            {
                // Unlike Get, this writes by direct key-value coding without the script helper.
                this.webScriptObject.SetValueForKey(value.ToNSObject(), new NSString(name));
                exception = null;
                return true;
            }
            catch (Exception e)
            {
                exception = e.ToString();
            }

            return false;
        }

        public override string ToString()
        {
            return string.Format("[CefV8WebScriptObjectAccessor objType={0}]", this.webScriptObject.GetType().Name);
        }
    }
}
