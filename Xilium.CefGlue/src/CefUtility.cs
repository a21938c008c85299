/*
 * Gathers WebKit glue helpers for the CEF layer. They map WebKit navigation types to CEF
 * navigation and transition types, render CEF and script values as short one-line strings, and
 * read script object properties through an injected JavaScript helper. They also turn menu models
 * into AppKit menu items and write log lines. The string renderers call one another recursively
 * and all pass through LeftCondensed. Log output goes nowhere unless ShouldWriteToConsole or
 * ShouldWriteToLogFile is switched on, and both start off.
 */
namespace Xilium.CefGlue
{
    using System;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Text.RegularExpressions;

    using Foundation;
    using AppKit;

    using WebKit;

    internal static class CefUtility
    {
        /// <summary>
        /// Per-argument character limit in ToString(CefProcessMessage); LeftCondensed also compares
        /// against it to decide whether to append an ellipsis.
        /// </summary>
        public static int TrimLength { get; set; } = 1024;

        /// <summary>
        /// Shared counter behind ToIdentifier; it only grows, and because of the pre-increment the
        /// first identifier handed out is 1.
        /// </summary>
        public static long requestCounter = 0;

        /// <summary>
        /// Log file path, built lazily by the first WriteLine that has file logging on and reused
        /// for the rest of the process.
        /// </summary>
        static string logPath;

        /// <summary>
        /// The request is not inspected: every call returns a fresh number, so calling this twice
        /// for the same request yields two different identifiers.
        /// </summary>
        public static NSObject ToIdentifier(this NSUrlRequest request)
        {
            return new NSNumber(++requestCounter);
        }

        /// <summary>
        /// Reads the navigation type from the action information dictionary; a missing key or a
        /// value that is not an NSNumber falls back to Other.
        /// </summary>
        public static WebNavigationType GetNavigationType(this WebNavigationPolicyEventArgs e)
        {
            var info = e.ActionInformation;
            NSObject navTypeObj;
            if (info.TryGetValue(CefUtility.WebActionNavigationTypeKey, out navTypeObj))
            {
                var navTypeNum = navTypeObj as NSNumber;
                if (navTypeNum != null)
                {
                    return (WebNavigationType)navTypeNum.Int32Value;
                }
            }

            return WebNavigationType.Other;
        }

        public static CefNavigationType GetCefNavigationType(this WebNavigationPolicyEventArgs e)
        {
            return GetNavigationType(e).ToCefNavigationType();
        }

        public static CefTransitionType GetCefTransitionType(this WebNavigationPolicyEventArgs e)
        {
            return GetNavigationType(e).ToCefTransitionType();
        }

        /// <summary>
        /// One-to-one mapping of same-named members; Other and any unlisted value become
        /// CefNavigationType.Other.
        /// </summary>
        public static CefNavigationType ToCefNavigationType(this WebNavigationType type)
        {
            switch (type)
            {
                case WebNavigationType.LinkClicked:
                    return CefNavigationType.LinkClicked;

                case WebNavigationType.FormSubmitted:
                    return CefNavigationType.FormSubmitted;

                case WebNavigationType.BackForward:
                    return CefNavigationType.BackForward;

                case WebNavigationType.Reload:
                    return CefNavigationType.Reload;

                case WebNavigationType.FormResubmitted:
                    return CefNavigationType.FormResubmitted;

                case WebNavigationType.Other:
                default:
                    return CefNavigationType.Other;
            }
        }

        /// <summary>
        /// Starts from Link and ORs in the flag for the case, so every result carries the Link
        /// bits; FormResubmitted yields Link | FormSubmit | Reload, and a value matching no case
        /// returns Link alone.
        /// </summary>
        public static CefTransitionType ToCefTransitionType(this WebNavigationType type)
        {
            CefTransitionType ctt = CefTransitionType.Link;
            switch (type)
            {
                case WebNavigationType.LinkClicked:
                    ctt |= CefTransitionType.Link;
                    break;

                case WebNavigationType.FormSubmitted:
                    ctt |= CefTransitionType.FormSubmit;
                    break;

                case WebNavigationType.BackForward:
                    ctt |= CefTransitionType.ForwardBackFlag;
                    break;

                case WebNavigationType.Reload:
                    ctt |= CefTransitionType.Reload;
                    break;

                case WebNavigationType.FormResubmitted:
                    ctt |= CefTransitionType.FormSubmit | CefTransitionType.Reload;
                    break;

                case WebNavigationType.Other:
                    ctt |= CefTransitionType.Explicit;
                    break;
            }

            return ctt;
        }

        /// <summary>
        /// Matches any run of whitespace; WriteLine also uses this instance as its lock object.
        /// </summary>
        public static readonly Regex trimmer = new Regex(@"\s+", RegexOptions.Compiled);

        /// <summary>
        /// Key under which the action information dictionary stores the navigation type.
        /// </summary>
        public static readonly NSString WebActionNavigationTypeKey = new NSString("WebActionNavigationTypeKey");

        /// <summary>
        /// Turns null into an empty string, replaces each whitespace run with one space, then keeps
        /// at most l characters, appending "..." when the collapsed string is longer than
        /// TrimLength. For example, "a \n\t b" becomes "a b".
        /// </summary>
        public static string LeftCondensed(string s, int l = 255)
        {
            s = s == null ? "" : trimmer.Replace(s.ToString(), " ");
            return s.Substring(0, Math.Min(s.Length, l)) + (s.Length > TrimLength ? "..." : "");
        }
        
        /// <summary>
        /// Calls to this method are dropped from builds that do not define DEBUG, and the caller
        /// attributes fill in the call site automatically.
        /// </summary>
        [Conditional("DEBUG")]
        public static void NotImplemented(
            [CallerMemberName]string memberName = "",
            [CallerFilePath]string filePath = "",
            [CallerLineNumber]int lineNumber = 0)
        {
        }

        /// <summary>
        /// Each argument goes through ToString(CefValue) and is cut to TrimLength; the doubled
        /// brace in the format emits a literal one. A message named ping with arguments 1 and "ok"
        /// renders as { Name=ping, Args=[1, ok] }.
        /// </summary>
        public static string ToString(CefProcessMessage m)
        {
            var sb = new StringBuilder();
            sb.AppendFormat("{{ Name={0}, Args=[", m.Name);
            for (var i = 0; i < m.Arguments.Count; i++)
            {
                sb.Append(LeftCondensed(ToString(m.Arguments.GetValue(i)), TrimLength));
                if (i != m.Arguments.Count - 1)
                {
                    sb.Append(", ");
                }
            }
            sb.Append("] }");
            return sb.ToString();
        }

        /// <summary>
        /// Strings come back unquoted, and any value type without a case of its own is shown by its
        /// type name.
        /// </summary>
        public static string ToString(CefValue v)
        {
            switch (v.GetValueType())
            {
                case CefValueType.Bool:
                    return v.GetBool().ToString();

                case CefValueType.Int:
                    return v.GetInt().ToString();

                case CefValueType.Double:
                    return v.GetDouble().ToString();

                case CefValueType.String:
                    return v.GetString();

                case CefValueType.Dictionary:
                    return v.GetDictionary().ToString();

                default:
                    return v.GetValueType().ToString();
            }
        }

        /// <summary>
        /// The checks run in this order and the first match wins. Strings are quoted, and arrays
        /// recurse through PrintArray with at most 64 characters per element.
        /// </summary>
        public static string ToString(CefV8Value v)
        {
            if (v.IsBool) return v.GetBoolValue().ToString();
            if (v.IsArray) return PrintArray(v, 64);
            if (v.IsDate) return v.GetDateValue().ToString("yyyy-MM-dd HH:mm:ss");
            if (v.IsDouble) return v.GetDoubleValue().ToString();
            if (v.IsFunction) return v.GetFunctionName() + "()";
            if (v.IsInt) return v.GetIntValue().ToString();
            if (v.IsNull) return "null";
            if (v.IsUndefined) return "undefined";
            if (v.IsUInt) return v.GetUIntValue().ToString();
            if (v.IsUserCreated) return "<user created>";
            if (v.IsString) return "\"" + v.GetStringValue() + "\"";
            return "unknown";
        }

        /// <summary>
        /// Script property read by PrintValues to get an array's element count.
        /// </summary>
        static readonly NSString lengthKey = new NSString("length");

        /// <summary>
        /// Walks indices 0 to length-1 of a script array. A null object or a length that is not an
        /// NSNumber gives "[]", and a null element is shown as an empty string.
        /// </summary>
        public static string PrintValues(WebScriptObject a, int maxChars = 64)
        {
            var sb = new StringBuilder("[");
            var n = a?.ValueForKey(CefUtility.lengthKey) as NSNumber;
            if (n != null)
            {
                var len = n.Int32Value;
                for (int i = 0; i < len; i++)
                {
                    sb.Append(LeftCondensed(a.WebScriptValueAtIndex(i)?.ToString() ?? String.Empty, maxChars));
                    if (i != len - 1)
                    {
                        sb.Append(", ");
                    }
                }
            }
            sb.Append("]");
            return sb.ToString();
        }

        /// <summary>
        /// Iterates the array's keys rather than counting indices and separates items with a bare
        /// comma; nested arrays recurse back through ToString(CefV8Value).
        /// </summary>
        public static string PrintArray(CefV8Value a, int maxChars = 64)
        {
            string sep = "";
            var sb = new StringBuilder("[");
            foreach (var key in a.GetKeys())
            {
                sb.Append(sep);
                sep = ",";
                var chv = a.GetValue(key);
                sb.Append(LeftCondensed(ToString(chv), maxChars));
            }
            sb.Append("]");
            return sb.ToString();
        }

        /// <summary>
        /// Same bracketed, comma-and-space layout as the message arguments, but each value is cut
        /// to 64 characters.
        /// </summary>
        public static string ToString(CefV8Value[] a)
        {
            var sb = new StringBuilder("[");
            for (var i = 0; i < a.Length; i++)
            {
                var o = a[i];
                sb.Append(LeftCondensed(ToString(o), 64));
                if (i != a.Length - 1)
                {
                    sb.Append(", ");
                }
            }
            sb.Append("]");
            return sb.ToString();
        }


        /// <summary>
        /// Uses each element's own ToString, cut to 64 characters.
        /// </summary>
        public static string ToString(object[] a)
        {
            var sb = new StringBuilder("[");
            for (var i = 0; i < a.Length; i++)
            {
                var o = a[i];
                sb.Append(LeftCondensed(o.ToString(), 64));
                if (i != a.Length - 1)
                {
                    sb.Append(", ");
                }
            }
            sb.Append("]");
            return sb.ToString();
        }


        public static bool ShouldWriteToConsole { get; set; } = false;

        public static bool ShouldWriteToLogFile { get; set; } = false;

        /// <summary>
        /// Console and file output are independent, so either, both or neither may happen. The lock
        /// serializes building the log path and appending, so concurrent lines never interleave,
        /// and the file is opened and closed for every line.
        /// </summary>
        public static void WriteLine(string line)
        {
            if (ShouldWriteToConsole)
            {
                Console.WriteLine(line);
            }

            if (ShouldWriteToLogFile)
            {
                lock (trimmer)
                {
                    if (logPath == null)
                    {
                        // GetTempFileName creates an empty temp file and only its path is reused.
                        // For /tmp/tmpA1.tmp (14 characters) the name tmpA1.tmp has 9, so dirName
                        // is 5 and the fixed prefix is inserted after "/tmp/", with .txt appended.
                        string tempFile = System.IO.Path.GetTempFileName();
                        string fileName = System.IO.Path.GetFileName(tempFile);
                        var dirName = tempFile.Length - fileName.Length;

                        logPath = tempFile.Substring(0, dirName) + "zaltavik-" + tempFile.Substring(dirName) + ".txt";

                        Console.WriteLine("CefUtility - creating log file: \"" + logPath + "\"");
                    }

                    using (var sw = System.IO.File.AppendText(logPath))
                    {
                        sw.WriteLine(line);
                    }
                }
            }
        }

        public static void WriteLineIf(bool condition, string line)
        {
            if (condition)
            {
                WriteLine(line);
            }
        }

        public static NSObject ValueForKey(WebScriptObject wso, string key)
        {
            // HACK: workaround for ... unknown standard limitation  :-(
            // 
            // key with a colon character in WebScriptObject.ValueForKey
            // raises an exception:
            // """
            // Unknown key "ContactID:" 
            // """
            // it seems that WebUndefined should be returned ...  
            // keep in mind mono runtime 
            // 
            // so, the only way is to use javascript's standard array operator:
            // var x = instance['key']
            // .. however the value is not a primitive constant, it requires a wrapper:

            var wrapper = 
                wso.EvaluateWebScript("document.getVal__ = function(instance,key) {{ return instance[key]; }}; document;") as WebScriptObject;

            // The script redefines getVal__ on document at every call and returns document, so a
            // non-null wrapper means the helper is ready; the doubled braces are no format
            // placeholders and reach JavaScript as a nested block.
            if (wrapper != null)
            {
                return wrapper.CallWebScriptMethod("getVal__", new NSObject[] { wso, new NSString(key) });
            }

            // Plain key-value lookup is used only when the script did not yield an object.
            return wso.ValueForKey(new NSString(key));
        }

        /// <summary>
        /// Returns the JavaScript typeof string for the property, such as "function" or
        /// "undefined", using the same document helper technique as ValueForKey; without a wrapper
        /// it reports "undefined".
        /// </summary>
        public static string ValueTypeForKey(WebScriptObject wso, string key)
        {
            // the same as above
            // https://developer.mozilla.org/en-US/docs/Web/JavaScript/Reference/Operators/typeof

            var wrapper =
                wso.EvaluateWebScript("document.typeOf__ = function(instance,key) {{ return typeof instance[key]; }}; document;") as WebScriptObject;
                            
            if (wrapper == null) return "undefined";

            return wrapper.CallWebScriptMethod("typeOf__", new NSObject[] { wso, new NSString(key) }).ToString();
        }

        /// <summary>
        /// Keeps the order of self.items and sizes the list to their count up front.
        /// </summary>
        public static NSMenuItem[] ToNSMenuItems(this CefMenuModel self)
        {
            var collection = new System.Collections.Generic.List<NSMenuItem>(self.items.Count);
            foreach (var i in self.items)
            {
                var item = i.ToNSMenuItem();
                collection.Add(item);
            }
            return collection.ToArray();
        }

        /// <summary>
        /// Only the label and represented object are copied onto the new item.
        /// </summary>
        public static NSMenuItem ToNSMenuItem(this MenuItem self)
        {
            return new NSMenuItem(self.label)
            {
                RepresentedObject = self.representedObject
            };
        }

        /// <summary>
        /// Sends the Objective-C request message straight to the native handle and wraps the
        /// returned pointer instead of going through the managed property; the result is null when
        /// the pointer does not map to an NSUrlRequest.
        /// </summary>
        internal static NSUrlRequest GetRequestSafe(this WebDataSource webDataSource)
        {
            #region work-around -> webDataSource is already disposed (webView.provisionalDataSource.Request)

            var requestPtr = Messaging.IntPtr_objc_msgSend((IntPtr)webDataSource.Handle, ObjCRuntime.Selector.GetHandle("request"));
            var result = ObjCRuntime.Runtime.GetNSObject(requestPtr) as NSUrlRequest;
            return result;

            #endregion
        }
    }
}
