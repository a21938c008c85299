using System;
using System.Collections.Generic;
using System.Linq;
using WebKit;
using Foundation;

namespace Xilium.CefGlue
{
    ///
    /// Class representing a V8 value handle. V8 handles can only be accessed from
    /// the thread on which they are created. Valid threads for creating a V8 handle
    /// include the render process main thread (TID_RENDERER) and WebWorker threads.
    /// A task runner for posting tasks on the associated thread can be retrieved via
    /// the cef_v8context_t::get_task_runner() function.
    ///
    public sealed class CefV8Value : IDisposable
    {
        /// <summary>
        /// The type decides what value holds: Array holds a Dictionary keyed through Key(), Object
        /// holds a CefV8Accessor, Function holds a CefV8Handler, and scalar types hold the boxed
        /// managed value.
        /// </summary>
        internal enum V8ValueType
        {
            Undefined ,
            Null ,
            Bool ,
            Int ,
            UInt ,
            Double ,
            Date ,
            String ,
            Object ,
            Array ,
            Function ,
            UserCreated
        }

        internal V8ValueType type;
        internal object value;
        internal string functionName;
        internal CefUserData userData;
        internal CefV8Exception exception;
        internal CefV8Context context;
        internal WebScriptObject webScriptObject;

        /// <summary>
        /// Both key suffixes must have this length, because TryGetKeys strips exactly this many
        /// characters from every stored key.
        /// </summary>
        const int KeySuffixLegth = 2;
        const string KeySuffixInt = "_d";
        const string KeySuffixString = "_s";

        /// <summary>
        /// Null when no context was captured; function registration and page stubs are then
        /// skipped.
        /// </summary>
        internal CefFrame frame
        {
            get {
                return context?.GetFrame();
            }
        }

        /// <summary>
        /// Index keys and name keys get different suffixes, so index 3 ("3_d") and name "3" ("3_s")
        /// are separate entries. TryGetKeys reports both of them as "3".
        /// </summary>
        internal string Key(int index) { return index.ToString() + KeySuffixInt; }

        internal string Key(string key) { return key + KeySuffixString; }

        #region ctors

        /// <summary>
        /// The current context is captured at construction, and frame is derived from it.
        /// </summary>
        internal CefV8Value()
        {
            this.context = CefV8Context.GetCurrentContext();
        }

        internal CefV8Value(CefFrame frame, CefV8Context context)
        {
            this.context = context;
        }

        internal CefV8Value(V8ValueType type, object value)
        {
            this.type = type;
            this.value = value;
            this.context = CefV8Context.GetCurrentContext();
        }

        internal CefV8Value(string name, CefV8Handler handler)
        {
            this.type = V8ValueType.Function;
            this.value = handler;
            this.functionName = name;
            this.context = CefV8Context.GetCurrentContext();
        }

        #endregion ctors

        #region fromNSAbc

        /// <summary>
        /// Valid only when type is Array; for any other type the cast fails or yields null.
        /// </summary>
        internal Dictionary<string, CefV8Value> D { get { return (Dictionary<string, CefV8Value>)value; } }

        /// <summary>
        /// NSString is tested before NSNumber and NSArray. A script object that passes the array
        /// test but cannot be read by index falls back to an object accessor. Null and unrecognized
        /// types become Undefined.
        /// </summary>
        internal static CefV8Value FromNSObject(WebScriptObject windowObject, NSObject o)
        {
            if (o == null) {
                return CefV8Value.CreateUndefined();
            }
            if (o is NSString) {
                return CefV8Value.CreateString(o.ToString());
            }
            if (o is NSNumber) {
                return CefV8Value.FromNSNumber(o as NSNumber);
            }
            if (o is NSArray) {
                return CefV8Value.FromArray(windowObject,o as NSArray);
            }                
            if (o is WebScriptObject) {
                if (IsJsArray(windowObject,o)) {
                    CefV8Value obj = CefV8Value.FromArray(windowObject, o as WebScriptObject);
                    if (obj != null) {
                        return obj;
                    }
                }
                return CefV8Value.CreateObject(new CefV8WebScriptObjectAccessor(o as WebScriptObject));
            }
            CefUtility.WriteLine($"CefV8Value.FromNSObject({o}) -> \"Undefined\"");            
            return CefV8Value.CreateUndefined();
        }

        /// <summary>
        /// Reads the script "length" property and copies the elements by index. A non-numeric
        /// length or any exception gives null, which callers must check.
        /// </summary>
        internal static CefV8Value FromArray(WebScriptObject windowObject,WebScriptObject o)
        {
            try {
                NSObject obj = o.ValueForKey(new NSString("length"));
                NSNumber len = obj as NSNumber;
                if (len != null) {
                    CefV8Value arr = CefV8Value.CreateArray(len.Int32Value);
                    for (int i = 0; i < len.Int32Value; i++) {
                        CefV8Value v = FromNSObject(windowObject,o.WebScriptValueAtIndex(i));
                        arr.SetValue(i, v);
                    }
                    return arr;
                }
            } catch {
            }
            return null;
        }

        /// <summary>
        /// Any exception while copying gives null rather than a partial array.
        /// </summary>
        internal static CefV8Value FromArray(WebScriptObject windowObject ,NSArray arr)
        {
            try {
                CefV8Value a = CefV8Value.CreateArray((int)arr.Count);
                for (int i = 0; i < (int)arr.Count; i++) {
                    var v = CefV8Value.FromNSObject(windowObject,arr.GetItem<NSObject>((nuint)i));
                    a.SetValue(i, v);
                }
                return a;
            } catch {
            }
            return null;
        }

        /// <summary>
        /// Depends on a dictionaryKeys function defined on the page's window object; if it is
        /// missing or returns no script array, the result is null. The result is an Array-typed
        /// value keyed by name, and non-string keys are skipped. The new value has no
        /// webScriptObject, so SetValue here fills only the local map.
        /// </summary>
        internal static CefV8Value FromDictionary(WebScriptObject windowObject , WebScriptObject o)
        {
            try {
                var dicKeys =  windowObject.CallWebScriptMethod("dictionaryKeys", new NSObject[] { o });
                if (dicKeys is WebScriptObject) {
                    CefV8Value keys = CefV8Value.FromArray(windowObject, dicKeys as WebScriptObject);
                    if (keys != null && keys.IsArray) {
                        int len = keys.GetArrayLength();
                        CefV8Value dic = CefV8Value.CreateArray(len);
                        for (int i = 0; i < len; i++) {
                            CefV8Value key = keys.GetValue(i);
                            if (key.IsString) {
                                string sKey = key.GetStringValue();
                                CefV8Value value = FromNSObject(windowObject, o.ValueForKey(new NSString(sKey)));
                                dic.SetValue(sKey, value, CefV8PropertyAttribute.None);
                            }
                        }
                        return dic;
                    }
                }
            } catch {
            }
            return null;
        }

        internal static bool IsJsArray(WebScriptObject windowObject, NSObject o)
        {                
            // isArray must be defined by the page on the window object; a result that is not an
            // NSNumber counts as false.
            NSObject res = windowObject.CallWebScriptMethod("isArray", new[] { o });
            NSNumber n = res as NSNumber;
            return n != null && n.BoolValue;
        }

        internal static bool IsJsDictionary(WebScriptObject windowObject, NSObject o)
        {
            // isObject must be defined by the page on the window object; a result that is not an
            // NSNumber counts as false.
            NSObject res = windowObject.CallWebScriptMethod("isObject", new[] { o });
            NSNumber n = res as NSNumber;
            return n != null && n.BoolValue;
        }

        internal static CefV8Value FromNSNumber(NSNumber num)
        {
            // Maps the Objective-C type code to a value type. 64-bit values are cast unchecked to
            // 32 bits, so large values wrap: 4294967296 with code "q" becomes 0. Unsigned 16-bit
            // values fit in int and are stored as Int. Unknown codes are read as Int32.
            switch (num.ObjCType) {
                case "c": return CefV8Value.CreateInt(num.SByteValue);
                case "C": return CefV8Value.CreateUInt(num.ByteValue);
                case "s": return CefV8Value.CreateInt(num.Int16Value);
                case "S": return CefV8Value.CreateInt(num.UInt16Value);
                case "i": return CefV8Value.CreateInt(num.Int32Value);
                case "I": return CefV8Value.CreateUInt(num.UInt32Value);
                case "l": return CefV8Value.CreateInt((int)num.Int64Value);
                case "L": return CefV8Value.CreateUInt((uint)num.UInt64Value);
                case "q": return CefV8Value.CreateInt((int)num.Int64Value);
                case "Q": return CefV8Value.CreateUInt((uint)num.UInt64Value);
                case "f": return CefV8Value.CreateDouble(num.FloatValue);
                case "d": return CefV8Value.CreateDouble(num.DoubleValue);
                case "B": return CefV8Value.CreateBool(num.BoolValue);
                default:  return CefV8Value.CreateInt(num.Int32Value);
            }
        }

        #endregion fromNsAbc

        #region toNsAbc

        /// <summary>
        /// Only scalar types convert. Undefined, Null, Date, Object, Array and Function yield null,
        /// and callers pass that null on to the script side.
        /// </summary>
        internal NSObject ToNSObject()
        {
            switch (type) {
                case V8ValueType.Bool: 
                    return new NSNumber(GetBoolValue());
                case V8ValueType.Double:
                    return new NSNumber(GetDoubleValue());
                case V8ValueType.Int:
                    return new NSNumber(GetIntValue());
                case V8ValueType.String:
                    return new NSString(GetStringValue());
                case V8ValueType.UInt:
                    return new NSNumber(GetUIntValue());
            }
            CefUtility.WriteLine("NotImplemented: CefV8Value.ToNSObject() for type " + type.ToString());
            return null;
        }

        #endregion toNSAbc

        #region factories

        /// <summary>
        /// An Array-typed container tied to the frame's window object, so string-keyed SetValue
        /// also writes to the page.
        /// </summary>
        internal static CefV8Value Create(CefFrame frame)
        {
            CefV8Value o = CreateArray(0);
            o.context = frame.V8Context;
            o.webScriptObject = frame.frame.WindowObject;
            return o;
        }

        internal static CefV8Value Create(WebScriptObject webScriptObject)
        {
            // The context comes from the current context at creation, not from the script object.
            CefV8Value o = CreateArray(0);
            o.webScriptObject = webScriptObject;
            return o;
        }

        public static CefV8Value CreateUndefined()
        {
            return new CefV8Value(V8ValueType.Undefined, null);
        }

        public static CefV8Value CreateNull()
        {
            return new CefV8Value(V8ValueType.Null, null);
        }

        public static CefV8Value CreateBool(bool value)
        {
            return new CefV8Value(V8ValueType.Bool, value);
        }

        public static CefV8Value CreateInt(int value)
        {
            return new CefV8Value(V8ValueType.Int, value);
        }

        public static CefV8Value CreateUInt(uint value)
        {
            return new CefV8Value(V8ValueType.UInt, value);
        }

        public static CefV8Value CreateDouble(double value)
        {
            return new CefV8Value(V8ValueType.Double, value);
        }

        public static CefV8Value CreateDate(DateTime value)
        {
            return new CefV8Value(V8ValueType.Date, value);
        }

        public static CefV8Value CreateString(string value)
        {
            return new CefV8Value(V8ValueType.String, value);
        }

        public static CefV8Value CreateObject(CefV8Accessor accessor)
        {
            return new CefV8Value(V8ValueType.Object, accessor);
        }

        public static CefV8Value CreateArray(int length)
        {
            // length presizes nothing. GetArrayLength counts stored entries, so a new array
            // reports 0.
            return new CefV8Value(V8ValueType.Array, new Dictionary<string, CefV8Value>());
        }

        public static CefV8Value CreateFunction(string name, CefV8Handler handler)
        {
            return new CefV8Value(name, handler);
        }

        #endregion factories

        #region V8VALueType Wrappers

        //
        // Returns true (1) if the underlying handle is valid and it can be accessed
        // on the current thread. Do not call any other functions if this function
        // returns false (0).
        //
        public bool IsValid { get { return true; } }

        //
        // True if value type is undefined.
        //
        public bool IsUndefined { get { return type == V8ValueType.Undefined; } }

        //
        // True if value type is null.
        //
        public bool IsNull { get { return type == V8ValueType.Null; } }

        //
        // True if value type is bool.
        //
        public bool IsBool { get { return type == V8ValueType.Bool; } }

        //
        // True if value type is int.
        //
        public bool IsInt { get { return type == V8ValueType.Int; } }

        //
        // True if value type is unsigned int.
        //
        public bool IsUInt { get { return type == V8ValueType.UInt; } }

        //
        // True if value type is double.
        //
        public bool IsDouble { get { return type == V8ValueType.Double; } }

        //
        // True if value type is Date.
        //
        public bool IsDate { get { return type == V8ValueType.Date; } }

        //
        // True if value type is string.
        //
        public bool IsString { get { return type == V8ValueType.String; } }

        //
        // True if value type is object.
        //
        public bool IsObject { get { return type == V8ValueType.Object; } }

        //
        // True if value type is array.
        //
        public bool IsArray { get { return type == V8ValueType.Array; } }

        //
        // True if value type is function.
        //
        public bool IsFunction { get { return type == V8ValueType.Function; } }

        //
        // Returns true (1) if this object is pointing to the same handle as |that|
        // object.
        //
        public bool IsSame(CefV8Value that)
        {
            if (that == null) {
                return false;
            }
            // Compares wrapper identity only, so two wrappers around the same script object are
            // not the same.
            return object.ReferenceEquals(this, that);
        }

        //
        // Return a bool value.
        //
        public bool GetBoolValue()
        {
            // These getters unbox directly and throw InvalidCastException on a type mismatch. For
            // example, GetIntValue on a UInt value throws even when the number would fit.
            return (bool)value;
        }

        //
        // Return an int value.
        //
        public int GetIntValue()
        {
            return (int)value;
        }

        //
        // Return an unsigned int value.
        //
        public uint GetUIntValue()
        {
            return (uint)value;
        }

        //
        // Return a double value.
        //
        public double GetDoubleValue()
        {
            return (double)value;
        }

        //
        // Return a Date value.
        //
        public DateTime GetDateValue()
        {
            return (DateTime)value;
        }

        //
        // Return a string value.
        //
        public string GetStringValue()
        {
            return (string)value;
        }

        #endregion V8VALueType Wrappers

        //
        // Returns true (1) if this is a user created object.
        //
        public bool IsUserCreated { get { return type == V8ValueType.UserCreated; } }

        //
        // Returns true (1) if the last function call resulted in an exception. This
        // attribute exists purely as a convenience and does not impact the statis of
        // the exception.
        //
        public bool HasException { get { return exception != null; } }

        //
        // Returns the exception resulting from the last function call. This returns a
        // reference counted object that the user must manage.
        //
        public CefV8Exception GetException()
        {
            return exception;
        }

        //
        // Clears the last exception and returns true (1) on success.
        //
        public bool ClearException()
        {
            exception = null;
            return false;
        }

        //
        // Returns true (1) if this object will re-throw future exceptions. This
        // attribute exists purely as a convenience.
        //
        public bool WillRethrowExceptions()
        {
            return false;
        }

        //
        // Set whether this object will re-throw future exceptions. By default
        // exceptions are not re-thrown. If a exception is re-thrown the current
        // context should not be accessed again until after the exception has been
        // caught and not at all if the exception is uncaught.
        //
        public bool SetRethrowExceptions(bool rethrow)
        {
            return false;
        }

        #region ObjectValueType

        //
        // Returns true (1) if the object has a value with the specified identifier.
        //
        public bool HasValue(string key)
        {
            // Only Array-typed values hold keys; an Object's accessor is not consulted.
            return this.type == V8ValueType.Array && this.D.ContainsKey(this.Key(key));
        }

        public bool HasValue(int index)
        {
            return this.type == V8ValueType.Array && this.D.ContainsKey(this.Key(index));
        }

        //
        // Deletes the value with the specified identifier and returns true (1) on
        // success. Returns false (0) if this object is not a valid.
        //
        public bool DeleteValue(string key)
        {
            // Returns true for an Array even when the key is absent. A removed function is
            // unregistered from the frame, and the removed value is disposed even if it was marked
            // undisposable.
            if (this.type == V8ValueType.Array) {
                CefV8Value value;
                if (this.D.TryGetValue(Key(key), out value)) {
                    if (value.IsFunction && frame != null) {
                        frame.UnregisterFunctionHandler(value);
                    }
                    this.D.Remove(this.Key(key));
                    value.Undisposable = false;
                    try { value.Dispose(); } catch { }
                }
                return true;
            }
            return false;
        }

        //
        // Deletes the value with the specified identifier and returns true (1) on
        // success. Returns false (0) if this object is not a valid or, for some weird
        // reason, doesn't have property with such index.
        //
        public bool DeleteValue(int index)
        {
            // Removes the entry without disposing or unregistering it, and returns false when the
            // index is absent.
            return this.type == V8ValueType.Array && this.D.Remove(this.Key(index));
        }

        //
        // Returns the value with the specified identifier on success. Returns empty
        // if this object is not valid.
        //
        public CefV8Value GetValue(string key)
        {
            CefV8Value value;
            if (this.type == V8ValueType.Array && this.D.TryGetValue(this.Key(key), out value)) {
                return value;
            }
            string error;
            // An Object asks its accessor; if the accessor declines, the result is null.
            if (this.type == V8ValueType.Object && ((CefV8Accessor)this.value).InvokeGet(key, this, out value, out error)) {
                return value;
            }
            return null;
        }

        //
        // Returns the value with the specified index on success. Returns empty if
        // this object is not valid.
        //
        public CefV8Value GetValue(int index)
        {
            CefV8Value value;
            if (this.type == V8ValueType.Array && this.D.TryGetValue(this.Key(index), out value)) {
                return value;
            }
            return null;
        }

        //
        // Associates a value with the specified identifier. If the value is a function
        // then the function name MUST be provided (e.g. use CreateFunction). Returns
        // true (1) on success. Returns false (0) if this object is not valid.
        //
        public bool SetValue(string key, CefV8Value value, CefV8PropertyAttribute attribute)
        {
            // The page is written before the local map and regardless of this value's type.
            SetWebScriptValue(key, value);
            CefV8Value val0;
            if (type == V8ValueType.Array) {
                // A different value already stored under the key is deleted first, which
                // unregisters and disposes it. Storing the same instance again leaves it
                // untouched.
                if (D.TryGetValue(Key(key), out val0) && (object)val0 != (object)value) {
                    DeleteValue(key);
                }
                D[Key(key)] = value;
                // The child inherits the container's undisposable flag, so values held in a
                // protected container survive their own Dispose calls.
                value.Undisposable = Undisposable;
                if (value.type == V8ValueType.Function && frame != null) {
                    frame.RegisterFunctionHandler(value);
                }
                return true;
            } else if (type == V8ValueType.Object) {
                string error; 
                bool accepted = ((CefV8Accessor)this.value).InvokeSet(key, this, value, out error);
                if (accepted) { 
                    return true; 
                }
            }
            return false;
        }

        internal void SetWebScriptValue(string key, CefV8Value value)
        {
            if (webScriptObject != null) {
                // A function is bound in the page under its function name, not under key. With
                // name "foo" and stub "cef" the script is: foo = function(args) {
                // cef.execute('foo',this,arguments); }; The name is inserted unescaped, so it must
                // be a plain identifier.
                if (value.type == V8ValueType.Function) {
                    if (frame != null) {
                        var js = string.Format(
                            "{0} = function(args) {{ {1}.execute('{0}',this,arguments); }}; ",
                            value.GetFunctionName(),
                            frame.jsStubName
                            );
                        webScriptObject.EvaluateWebScript(js.ToString());
                    }
                } else {
                    // Values go through ToNSObject, so types it cannot convert are set as null.
                    webScriptObject.SetValueForKey(value.ToNSObject(), new NSString(key));
                }
            }
        }

        //
        // Associates a value with the specified identifier and access control
        // settings. Returns true (1) on success. Returns false (0) if this object is
        // not valid.
        //
        public bool SetValue(int index, CefV8Value value)
        {
            if (type == V8ValueType.Array) {
                // Index entries go only to the local map. Nothing is written to the page, and a
                // replaced entry is neither disposed nor unregistered.
                D[Key(index)] = value;
                return true;
            } else {
                return false;
            }
        }

        public bool SetValue(string key, CefV8AccessControl settings, CefV8PropertyAttribute attribute)
        {
            return false;
        }

        //
        // Reads the keys for this object. If |keys| contains exceptions then this
        // function will return false (0). Returns true (1) on success and false (0)
        // if this object is invalid.
        //
        public bool TryGetKeys(out string[] keys)
        {
            if (this.type == V8ValueType.Array) {
                var coll = D.Keys;
                keys = new string[coll.Count];
                int i = 0;
                foreach (string item in coll) {
                    // Strips the two-character suffix, so the index or name tag is lost.
                    keys[i++] = item.Substring(0, item.Length - KeySuffixLegth);
                }
                return true;
            } else {
                keys = null;
                return false;
            }
        }

        public string[] GetKeys()
        {
            string[] keys;
            if (TryGetKeys(out keys)) {
                return keys;
            } else {
                throw new InvalidOperationException();
            }
        }

        //
        // Sets the user data for this object and returns true (1) on success. Returns
        // false (0) if this object is not valid.
        //
        public bool SetUserData(CefUserData userData)
        {
            this.userData = userData;
            return true;
        }

        //
        // Returns this objects user data.
        //
        public CefUserData GetUserData()
        {
            return this.userData;
        }

        //
        // Returns the amount of externally allocated memory registered for the
        // object.
        //
        public int GetExternallyAllocatedMemory()
        {
            return 0;
        }

        //
        // Adjusts the amount of registered external memory for the object. Used to
        // give V8 an indication of the amount of externally allocated memory that is
        // kept alive by JavaScript objects. V8 uses this information to decide when
        // to perform global garbage collection. Each cef_v8value_t tracks the amount
        // of external memory associated with it and automatically decreases the
        // global total by the appropriate amount on its destruction.
        // |change_in_bytes| specifies the number of bytes to adjust by. This
        // function returns the number of bytes associated with the object after the
        // adjustment. This function can only be called on user created objects.
        //
        public int AdjustExternallyAllocatedMemory(int changeInBytes)
        {
            return 0;
        }

        #endregion

        #region ArrayType

        //
        // Returns the number of elements in the array.
        //
        public int GetArrayLength()
        {
            // Counts every stored entry, index-keyed and name-keyed alike: indices 0 and 1 plus
            // key "x" give 3.
            return D.Count;
        }

        #endregion

        #region FunctionType

        //
        // Returns the function name.
        //
        public string GetFunctionName()
        {
            return functionName;
        }

        //
        // Returns the function handler or empty if not a CEF called function.
        //
        public CefV8Handler GetFunctionHandler()
        {
            return (CefV8Handler)value;
        }

        //
        // Execute the function using the specified V8 context. |obj| is the
        // receiver ('this' object) of the function. If |obj| is empty the
        // current context's global object will be used. |args| is the list of
        // arguments that will be passed to the function. Returns the function
        // return value on success. Returns empty if this object is not a
        // function.
        //
        public CefV8Value ExecuteFunction(CefV8Value obj, CefV8Value[] arguments)
        {
            // obj must not be null. Only receivers that wrap a script object are handled, and the
            // method called is this value's function name. Any other receiver gives null.
            var wso = obj.value as CefV8WebScriptObjectAccessor;
            if (wso != null) {
                var r = wso.webScriptObject.CallWebScriptMethod(functionName, ToNSObjects(arguments));
                return CefV8Value.FromNSObject(wso.webScriptObject,r);
            }
            return null;
        }

        //
        // Execute the function using the current V8 context. This function should
        // only be called from within the scope of a CefRenderProcessHandler,
        // CefV8Handler or CefV8Accessor callback, or in combination with calling
        // Enter() and Exit() on a stored CefV8Context reference. |obj| is the
        // receiver ('this' object) of the function. If |obj| is empty the
        // current context's global object will be used. |args| is the list of
        // arguments that will be passed to the function. Returns the function
        // return value on success. Returns empty if this object is not a
        // function.
        //
        public CefV8Value ExecuteFunctionWithContext(CefV8Context context, CefV8Value obj, CefV8Value[] arguments)
        {
            return null;
        }

        internal static NSObject[] ToNSObjects(CefV8Value[] values)
        {
            var  v = new NSObject[values.Length];
            for (int i = 0; i < values.Length; i++) {
                // Uses the ToNSObject conversion, so unsupported argument types arrive as null.
                v[i] = values[i].ToNSObject();
            }
            return v;
        }

        #endregion

        public override string ToString()
        {
            var acc = value is CefV8Accessor ? ((CefV8Accessor)value).ToString() : value;
            return string.Format("[CefV8Value: type={0}, value={1} accessor={2}]", type, value, acc);
        }

        #region IDisposable Support

        private bool disposedValue = false; // To detect redundant calls

        private void Dispose(bool disposing)
        {
            if (!disposedValue) {
                if (disposing) {
                    // Children are disposed recursively, with their undisposable flag cleared
                    // first, so nothing nested in a disposed array survives.
                    if (type == V8ValueType.Array) {
                        foreach (var k in this.D.Keys) {

                            var val = this.D[k];
                            val.Undisposable = false;
                            try { val.Dispose(); } catch { }
                        }
                        this.D.Clear();
                    }
                    context = null;
                    value = null;
                    webScriptObject = null;
                }
                disposedValue = true;
            }
        }

        /// <summary>
        /// While this is true, Dispose does nothing and the value stays usable. Clearing the flag
        /// lets a later Dispose release the value.
        /// </summary>
        internal bool Undisposable { get; set; }

        public void Dispose()
        {
            if (!this.Undisposable) {
                Dispose(true);
            }
        }

        #endregion IDisposable Support
    }
}
