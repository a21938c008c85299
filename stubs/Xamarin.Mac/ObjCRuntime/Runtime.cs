// Stand-in for the macOS host (Xamarin.Mac, ObjCRuntime): selectors and classes by name; there is
// no Objective-C runtime behind them.
using System;
using System.Collections.Generic;

namespace ObjCRuntime
{
	public class Selector
	{
		static readonly Dictionary<string, IntPtr> handles = new Dictionary<string, IntPtr>();

		public Selector(string name)
		{
			Name = name;
			lock (handles)
			{
				if (!handles.TryGetValue(name, out var handle))
					handles[name] = handle = new IntPtr(handles.Count + 1);
				Handle = handle;
			}
		}

		public string Name { get; }

		public IntPtr Handle { get; }

		public override bool Equals(object obj) => obj is Selector other && other.Name == Name;

		public override int GetHashCode() => Name.GetHashCode();
	}

	public static class Runtime
	{
		public static Foundation.NSObject GetNSObject(IntPtr handle) => Foundation.NSObject.Lookup(handle);
	}
}
