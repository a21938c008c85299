// Stand-in for the macOS host (Xamarin.Mac, Foundation): dictionaries, arrays and sets over .NET
// collections; property lists are read and written as XML plists.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Foundation
{
	public class NSDictionary : NSObject, IEnumerable<KeyValuePair<NSObject, NSObject>>
	{
		internal readonly Dictionary<NSObject, NSObject> items = new Dictionary<NSObject, NSObject>();

		public NSDictionary()
		{
		}

		/// <summary>Reads the property list file at the path (a dictionary at its root).</summary>
		public NSDictionary(string fileName)
		{
			if (PropertyList.Read(fileName) is NSDictionary read)
				foreach (var pair in read.items)
					items[pair.Key] = pair.Value;
		}

		public NSDictionary(NSObject key, NSObject value)
		{
			items[key] = value;
		}

		/// <summary>The dictionary of the property list file, or null when it cannot be read.</summary>
		public static NSDictionary FromFile(string path) => NSMutableDictionary.FromFile(path);

		public nuint Count => (nuint)items.Count;

		public NSObject[] Keys => items.Keys.ToArray();

		public virtual NSObject this[NSObject key]
		{
			get => ObjectForKey(key);
			set => throw new NotSupportedException("NSDictionary is immutable");
		}

		public virtual NSObject this[NSString key]
		{
			get => ObjectForKey(key);
			set => throw new NotSupportedException("NSDictionary is immutable");
		}

		public virtual NSObject this[string key]
		{
			get => ObjectForKey(new NSString(key));
			set => throw new NotSupportedException("NSDictionary is immutable");
		}

		public bool ContainsKey(NSObject key) => key != null && items.ContainsKey(key);

		public NSObject ObjectForKey(NSObject key) => key != null && items.TryGetValue(key, out var value) ? value : null;

		public bool TryGetValue(NSObject key, out NSObject value)
		{
			value = ObjectForKey(key);
			return value != null;
		}

		public override NSObject ValueForKey(NSString key) => ObjectForKey(key);

		public NSMutableDictionary MutableCopy()
		{
			var copy = new NSMutableDictionary();
			foreach (var pair in items)
				copy.items[pair.Key] = pair.Value;
			return copy;
		}

		/// <summary>Writes the dictionary as an XML property list.</summary>
		public bool WriteToFile(string path, bool useAuxiliaryFile)
		{
			// useAuxiliaryFile is ignored, and the file is written in place rather than first
			// written to a temporary file and then moved into place.
			try
			{
				PropertyList.Write(this, path);
				return true;
			}
			catch (Exception ex) when (ex is System.IO.IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
			{
				return false;
			}
		}

		public IEnumerator<KeyValuePair<NSObject, NSObject>> GetEnumerator() => items.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class NSMutableDictionary : NSDictionary
	{
		public NSMutableDictionary()
		{
		}

		public NSMutableDictionary(string fileName) : base(fileName)
		{
		}

		public static new NSMutableDictionary FromFile(string path)
		{
			try
			{
				return System.IO.File.Exists(path) && PropertyList.Read(path) is NSDictionary read ? read.MutableCopy() : null;
			}
			catch (System.Xml.XmlException)
			{
				return null;
			}
		}

		public override NSObject this[NSObject key]
		{
			get => ObjectForKey(key);
			set => SetObject(value, key);
		}

		public override NSObject this[NSString key]
		{
			get => ObjectForKey(key);
			set => SetObject(value, key);
		}

		public override NSObject this[string key]
		{
			get => ObjectForKey(new NSString(key));
			set => SetObject(value, new NSString(key));
		}

		public void Add(NSObject key, NSObject value) => SetObject(value, key);

		public void SetObject(NSObject obj, NSObject key)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));
			// A null value removes the key here and raises no error, whereas Foundation does not
			// accept a null object in a dictionary.
			if (obj == null)
				items.Remove(key);
			else
				items[key] = obj;
		}

		public void Remove(NSObject key) => items.Remove(key);

		public override void SetValueForKey(NSObject value, NSString key) => SetObject(value, key);
	}

	public class NSArray : NSObject, IEnumerable<NSObject>
	{
		internal readonly List<NSObject> items = new List<NSObject>();

		public NSArray()
		{
		}

		public nuint Count => (nuint)items.Count;

		public static NSArray FromStrings(params string[] items) => FromNSObjects(items.Select(s => (NSObject)new NSString(s)).ToArray());

		public static NSArray FromObjects(params object[] items) => FromNSObjects(items.Select(FromObject).ToArray());

		public static NSArray FromNSObjects(params NSObject[] items)
		{
			var array = new NSArray();
			array.items.AddRange(items);
			return array;
		}

		public T GetItem<T>(nuint index) where T : class => items[(int)index] as T;

		public IntPtr ValueAt(nuint index) => items[(int)index].Handle;

		public IEnumerator<NSObject> GetEnumerator() => items.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class NSMutableArray : NSArray
	{
		public NSMutableArray()
		{
		}

		public void Add(NSObject obj) => items.Add(obj);

	}

	public class NSSet<TKey> : NSObject, IEnumerable<TKey> where TKey : NSObject
	{
		readonly HashSet<TKey> items;

		public NSSet(params TKey[] objs)
		{
			items = new HashSet<TKey>(objs);
		}

		public IEnumerator<TKey> GetEnumerator() => items.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
