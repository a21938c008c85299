// Stand-in for the macOS host (Xamarin.Mac, Foundation): Cocoa's object model over plain .NET
// objects. Key-value coding keeps values per object; no Objective-C runtime is behind it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using ObjCRuntime;

namespace Foundation
{
	public class NSObject : IDisposable
	{
		static long lastHandle;
		static readonly Dictionary<IntPtr, WeakReference<NSObject>> live = new Dictionary<IntPtr, WeakReference<NSObject>>();
		Dictionary<string, NSObject> keyedValues;

		public NSObject()
		{
			Handle = new IntPtr(Interlocked.Increment(ref lastHandle));
			Register(this);
		}

		protected NSObject(IntPtr handle)
		{
			Handle = handle != IntPtr.Zero ? handle : new IntPtr(Interlocked.Increment(ref lastHandle));
			Register(this);
		}

		static void Register(NSObject obj)
		{
			lock (live)
			{
				live[obj.Handle] = new WeakReference<NSObject>(obj);
				// Now and then the entries of collected objects are dropped.
				if (live.Count % 4096 == 0)
					foreach (var dead in live.Where(e => !e.Value.TryGetTarget(out _)).Select(e => e.Key).ToList())
						live.Remove(dead);
			}
		}

		/// <summary>The live object with the handle, or null.</summary>
		internal static NSObject Lookup(IntPtr handle)
		{
			lock (live)
				return live.TryGetValue(handle, out var reference) && reference.TryGetTarget(out var obj) ? obj : null;
		}

		public IntPtr Handle { get; }

		/// <summary>Key-value coding: the value stored under the key, or null.</summary>
		public virtual NSObject ValueForKey(NSString key)
		{
			lock (this)
				return keyedValues != null && keyedValues.TryGetValue(key.ToString(), out var value) ? value : null;
		}

		public virtual void SetValueForKey(NSObject value, NSString key)
		{
			lock (this)
			{
				keyedValues ??= new Dictionary<string, NSObject>();
				if (value == null)
					keyedValues.Remove(key.ToString());
				else
					keyedValues[key.ToString()] = value;
			}
		}

		/// <summary>True when a method or property of the class is exported under the selector.</summary>
		public virtual bool RespondsToSelector(Selector sel)
		{
			if (sel == null)
				return false;
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			var type = GetType();
			return type.GetMethods(flags).Cast<MemberInfo>().Concat(type.GetProperties(flags))
				.Any(m => m.GetCustomAttributes<ExportAttribute>(true).Any(a => a.Selector == sel.Name));
		}

		public virtual bool IsEqual(NSObject anObject) => Equals(anObject);

		public static implicit operator NSObject(string str) => str == null ? null : new NSString(str);

		/// <summary>Wraps a .NET value in the matching Foundation object.</summary>
		public static NSObject FromObject(object obj)
		{
			switch (obj)
			{
				case null: return null;
				case NSObject o: return o;
				case string s: return new NSString(s);
				case bool b: return new NSNumber(b);
				case double d: return new NSNumber(d);
				case float f: return new NSNumber(f);
				case DateTime t: return (NSDate)t;
				case IConvertible c when obj.GetType().IsPrimitive || obj is Enum: return new NSNumber(c.ToInt64(null));
				case IEnumerable<object> e: return NSArray.FromObjects(e.ToArray());
				default: throw new ArgumentException("No Foundation object for " + obj.GetType(), nameof(obj));
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor, AllowMultiple = true)]
	public class ExportAttribute : Attribute
	{
		public ExportAttribute()
		{
		}

		public ExportAttribute(string selector)
		{
			Selector = selector;
		}

		public string Selector { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class RegisterAttribute : Attribute
	{
		public RegisterAttribute()
		{
		}

		public RegisterAttribute(string name)
		{
			Name = name;
		}

		public RegisterAttribute(string name, bool isWrapper)
		{
			Name = name;
			IsWrapper = isWrapper;
		}

		public string Name { get; set; }
		public bool IsWrapper { get; set; }
	}
}
