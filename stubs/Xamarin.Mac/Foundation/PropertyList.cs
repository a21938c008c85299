// Stand-in for the macOS host (Xamarin.Mac, Foundation): reads and writes XML property lists
// (dict, array, string, integer, real, true/false, date) as Foundation objects.
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Foundation
{
	static class PropertyList
	{
		public static NSObject Read(string path)
		{
			// Only XML property lists load here; Foundation also reads binary ones.
			var root = XDocument.Load(path).Root;
			var first = root?.Name == "plist" ? root.Elements().FirstOrDefault() : root;
			return first == null ? null : FromElement(first);
		}

		public static void Write(NSObject value, string path)
		{
			var document = new XDocument(
				new XDocumentType("plist", "-//Apple//DTD PLIST 1.0//EN", "http://www.apple.com/DTDs/PropertyList-1.0.dtd", null),
				new XElement("plist", new XAttribute("version", "1.0"), ToElement(value)));
			document.Save(path);
		}

		static NSObject FromElement(XElement e)
		{
			switch (e.Name.LocalName)
			{
				case "dict":
					var dictionary = new NSMutableDictionary();
					var children = e.Elements().ToList();
					for (int i = 0; i + 1 < children.Count; i += 2)
						dictionary[new NSString(children[i].Value)] = FromElement(children[i + 1]);
					return dictionary;
				case "array":
					return NSArray.FromNSObjects(e.Elements().Select(FromElement).ToArray());
				case "integer":
					return new NSNumber(long.Parse(e.Value, CultureInfo.InvariantCulture));
				case "real":
					return new NSNumber(double.Parse(e.Value, CultureInfo.InvariantCulture));
				case "true":
					return new NSNumber(true);
				case "false":
					return new NSNumber(false);
				case "date":
					return (NSDate)DateTime.Parse(e.Value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
				// Any other element, data included, becomes a string of its text here; Foundation
				// decodes a data element from base64 into NSData.
				default:
					return new NSString(e.Value);
			}
		}

		static XElement ToElement(NSObject value)
		{
			switch (value)
			{
				case NSDictionary d:
					return new XElement("dict", d.SelectMany(pair => new[] { new XElement("key", pair.Key.ToString()), ToElement(pair.Value) }));
				case NSArray a:
					return new XElement("array", a.Select(ToElement));
				case NSNumber n when n.Value is bool b:
					return new XElement(b ? "true" : "false");
				case NSNumber n when n.Value is double:
					return new XElement("real", n.ToString());
				case NSNumber n:
					return new XElement("integer", n.ToString());
				case NSDate date:
					return new XElement("date", ((DateTime)date).ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture));
				default:
					return new XElement("string", value?.ToString() ?? string.Empty);
			}
		}
	}
}
