using System;
using System.Text;

namespace MailClient.iCalendar
{
	/// <summary>
	/// A BEGIN/END block of a calendar or card: its properties and the components nested in it.
	/// Derived classes give typed access and choose the class of each nested component.
	/// </summary>
	public class Component : ICloneable
	{
		/// <summary>
		/// Longest line in octets that Compose writes before folding (RFC 5545, 3.1).
		/// </summary>
		private const int maxLineOctets = 75;

		private string name;
		private PropertyCollection properties = new PropertyCollection();
		private ComponentCollection components = new ComponentCollection();

		#region Constructors
		/// <summary>
		/// Creates an empty component.
		/// </summary>
		public Component(string name)
		{
			this.name = name;
		}

		/// <summary>
		/// Loads the component from a reader whose BEGIN line has already been read.
		/// </summary>
		public Component(string name, CalendarStreamReader reader) : this(name, reader, false)
		{
		}

		/// <summary>
		/// With skipFirstLine the reader still stands on the BEGIN line, which is read and dropped
		/// first.
		/// </summary>
		public Component(string name, CalendarStreamReader reader, bool skipFirstLine)
		{
			this.name = name;

			if (skipFirstLine)
				reader.ReadLine();

			LoadComponent(reader);
		}
		#endregion

		#region Properties
		public string Name
		{
			get { return name; }
		}

		public PropertyCollection Properties
		{
			get { return properties; }
		}

		public ComponentCollection Components
		{
			get { return components; }
		}
		#endregion

		#region Loading
		/// <summary>
		/// Reads property lines up to END:name. A nested BEGIN goes to CreateNestedComponent; when
		/// that returns null, the nested block is read over and dropped. The end of the stream
		/// also ends the component.
		/// </summary>
		protected void LoadComponent(CalendarStreamReader reader)
		{
			string line;

			while ((line = reader.ReadLine()) != null)
			{
				if (line.StartsWith("END:", StringComparison.InvariantCultureIgnoreCase))
				{
					if (line.Substring(4).Trim().Equals(name, StringComparison.InvariantCultureIgnoreCase))
						return;
				}
				else if (line.StartsWith("BEGIN:", StringComparison.InvariantCultureIgnoreCase))
				{
					string nestedName = line.Substring(6).Trim().ToUpperInvariant();
					Component nested = CreateNestedComponent(nestedName, reader);

					if (nested != null)
						components.Add(nested);
					else
						SkipComponent(nestedName, reader);
				}
				else
				{
					properties.Add(new Property(line, reader));
				}
			}
		}

		/// <summary>
		/// Reads up to the END line of a nested block, counting blocks of the same name nested in
		/// it.
		/// </summary>
		private static void SkipComponent(string nestedName, CalendarStreamReader reader)
		{
			int depth = 1;
			string line;

			while (depth > 0 && (line = reader.ReadLine()) != null)
			{
				if (line.Equals("BEGIN:" + nestedName, StringComparison.InvariantCultureIgnoreCase))
					depth++;
				else if (line.Equals("END:" + nestedName, StringComparison.InvariantCultureIgnoreCase))
					depth--;
			}
		}

		/// <summary>
		/// Creates the component for a nested BEGIN line. The reader stands after that line.
		/// </summary>
		protected virtual Component CreateNestedComponent(string name, CalendarStreamReader reader)
		{
			return new Component(name, reader);
		}
		#endregion

		#region Compose
		/// <summary>
		/// Writes BEGIN, the properties, the nested components and END, each line ending in CRLF
		/// and folded at 75 octets.
		/// </summary>
		public virtual string Compose()
		{
			StringBuilder sb = new StringBuilder();

			sb.Append("BEGIN:").Append(name).Append("\r\n");
			foreach (IProperty property in properties)
				AppendFolded(sb, property.Compose());
			sb.Append(components.Compose());
			sb.Append("END:").Append(name).Append("\r\n");

			return sb.ToString();
		}

		/// <summary>
		/// Splits a content line into lines of at most 75 octets in UTF-8; each continuation starts
		/// with a space. A character is never split.
		/// </summary>
		private static void AppendFolded(StringBuilder sb, string line)
		{
			int octets = 0;

			for (int i = 0; i < line.Length; i++)
			{
				int size = char.IsHighSurrogate(line[i]) && i + 1 < line.Length
					? Encoding.UTF8.GetByteCount(line.Substring(i, 2))
					: Encoding.UTF8.GetByteCount(line.Substring(i, 1));

				if (octets + size > maxLineOctets)
				{
					sb.Append("\r\n ");
					octets = 1;
				}

				sb.Append(line[i]);
				if (size == 4)
					sb.Append(line[++i]);
				octets += size;
			}

			sb.Append("\r\n");
		}
		#endregion

		#region ICloneable Members
		/// <summary>
		/// Deep copy: every property and nested component is cloned.
		/// </summary>
		public virtual object Clone()
		{
			Component component = new Component(name);

			foreach (IProperty property in properties)
				component.Properties.Add((IProperty)property.Clone());

			foreach (Component nested in components)
				component.Components.Add((Component)nested.Clone());

			return component;
		}
		#endregion
	}
}
