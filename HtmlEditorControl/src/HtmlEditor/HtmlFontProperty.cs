using System;

namespace Microsoft.ConsultingServices.HtmlEditor
{
	/// <summary>
	/// The HTML font sizes 1 (xx-small) to 7 (xx-large); Default leaves the size unset.
	/// </summary>
	public enum HtmlFontSize
	{
		Default = 0,
		xxSmall = 1,
		xSmall = 2,
		Small = 3,
		Medium = 4,
		Large = 5,
		xLarge = 6,
		xxLarge = 7
	}

	/// <summary>
	/// A font as HTML gives it: a family name, an HTML font size and its styles.
	/// </summary>
	public struct HtmlFontProperty
	{
		private readonly string name;
		private readonly HtmlFontSize size;
		private readonly bool bold;
		private readonly bool italic;
		private readonly bool underline;

		public HtmlFontProperty(string name, HtmlFontSize size, bool bold, bool italic, bool underline)
		{
			this.name = name;
			this.size = size;
			this.bold = bold;
			this.italic = italic;
			this.underline = underline;
		}

		public string Name
		{
			get { return name; }
		}

		public HtmlFontSize Size
		{
			get { return size; }
		}

		public bool Bold
		{
			get { return bold; }
		}

		public bool Italic
		{
			get { return italic; }
		}

		public bool Underline
		{
			get { return underline; }
		}

		/// <summary>
		/// The size in points that browsers give the HTML size (size 3, or none, is 12 points).
		/// </summary>
		public float Points
		{
			get
			{
				switch (size)
				{
					case HtmlFontSize.xxSmall: return 7.5f;
					case HtmlFontSize.xSmall: return 10f;
					case HtmlFontSize.Medium: return 13.5f;
					case HtmlFontSize.Large: return 18f;
					case HtmlFontSize.xLarge: return 24f;
					case HtmlFontSize.xxLarge: return 36f;
					default: return 12f;
				}
			}
		}

		public override string ToString()
		{
			return String.Format("{0}, {1}", name ?? Resources.htmleditorcontrol_base.Noname2, size);
		}
	}
}
