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

		public static Selector GetHandle(string name) => new Selector(name);

		public override bool Equals(object obj) => obj is Selector other && other.Name == Name;

		public override int GetHashCode() => Name.GetHashCode();
	}

	public static class Runtime
	{
		public static Foundation.NSObject GetNSObject(IntPtr handle) => Foundation.NSObject.Lookup(handle);
	}

	public class Class
	{
		static readonly Dictionary<Type, IntPtr> handles = new Dictionary<Type, IntPtr>();

		/// <summary>A handle that stands for the class of the .NET type, the same for each call.</summary>
		public static IntPtr GetHandle(Type type)
		{
			lock (handles)
			{
				if (!handles.TryGetValue(type, out var handle))
					handles[type] = handle = new IntPtr(-(handles.Count + 1));
				return handle;
			}
		}
	}
}
