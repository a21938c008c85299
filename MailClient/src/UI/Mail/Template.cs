using System;
using System.Drawing;

using Microsoft.ConsultingServices.HtmlEditor;
using MailClient.Db;
using MailClient.Utils;

namespace MailClient.UI.Mail
{
	/// <summary>
	/// Message formatting template stored in the database.
	/// </summary>
	public class Template
	{
		private int id;
		private string name;
		private string fontFamily;
		private int fontSize;
		private bool fontIsBold;
		private bool fontIsItalic;
		private bool useBackground;
		private bool useBackgroundPicture;
		private string backgroundPictureFilename;
		private Color backgroundColor;
        /// <summary>
        /// Persistent starts true, so every setter writes to the database until a caller clears
        /// this flag.
        /// </summary>
        private bool persistent = true;
		private string body;

		/// <summary>
		/// Gets or sets the persistency of the template. If a template is not persitent, it doesn't update the database sets.
		/// </summary>
		public bool Persistent
		{
			get { return persistent; }
			set { persistent = value; }
		}

		/// <summary>
		/// Gets or set the ID of the template.
		/// </summary>
		public int ID
		{
			get { return id; }
			set 
			{ 
				if(id == 0) 
					id = value; 
			}
		}

		/// <summary>
		/// Gets or sets the name of the template.
		/// </summary>
		public string Name
		{
			get { return name; }
			set
			{
				// The database row is keyed by the current id, and it is written before the field
				// changes. The other setters below follow the same pattern.
				if(persistent)
					Database.Instance.Update("Templates", new DatabaseParameter("id", id), new DatabaseParameter("name", value));

				name = value;
			}
		}

		/// <summary>
		/// Gets or set the font type of the template.
		/// </summary>
		public string FontFamily
		{
			get { return fontFamily; }
			set 
			{
				if(persistent)
					Database.Instance.Update("Templates", new DatabaseParameter("id", id), new DatabaseParameter("fontFamily", value));

				fontFamily = value;
			}
		}

		/// <summary>
		/// Gets or sets the font size of the template.
		/// </summary>
		public int FontSize
		{
			get { return fontSize; }
			set 
			{ 
				if(persistent)
					Database.Instance.Update("Templates", new DatabaseParameter("id", id), new DatabaseParameter("fontSize", value));

				fontSize = value;
			}
		}

		/// <summary>
		/// Gets or sets if the font of the template is bold.
		/// </summary>
		public bool FontIsBold
		{
			get { return fontIsBold; }
			set 
			{ 
				if(persistent)
					Database.Instance.Update("Templates", new DatabaseParameter("id", id), new DatabaseParameter("fontIsBold", value));

				fontIsBold = value;
			}
		}

		/// <summary>
		/// Gets or sets if the font of the template is italic.
		/// </summary>
		public bool FontIsItalic
		{
			get { return fontIsItalic; }
			set 
			{ 
				if(persistent)
					Database.Instance.Update("Templates", new DatabaseParameter("id", id), new DatabaseParameter("fontIsItalic", value));

				fontIsItalic = value;
			}
		}
		/// <summary>
		/// Gets or set whether the template use a background or not.
		/// </summary>
		public bool UseBackground
		{
			get { return useBackground; }
			set 
			{ 
				if(persistent)
					Database.Instance.Update("Templates", new DatabaseParameter("id", id), new DatabaseParameter("useBackground", value));

				useBackground = value;
			}
		}

		/// <summary>
		/// Gets or set whether the background of the template is a picture.
		/// </summary>
		public bool UseBackgroundPicture
		{
			get { return useBackgroundPicture; }
			set 
			{ 
				if(persistent)
					Database.Instance.Update("Templates", new DatabaseParameter("id", id), new DatabaseParameter("useBackgroundPicture", value));

				useBackgroundPicture = value;
			}
		}

		/// <summary>
		/// Gets or set the filename of the background picture.
		/// </summary>
		public string BackgroundPictureFilename
		{
			get { return backgroundPictureFilename; }
			set 
			{
				if(persistent)
					Database.Instance.Update("Templates", new DatabaseParameter("id", id), new DatabaseParameter("backgroundPictureFilename", value));

				backgroundPictureFilename = value;
			}
		}
		/// <summary>
		/// Gets or sets the background color of the template.
		/// </summary>
		public Color BackgroundColor
		{
			get { return backgroundColor; }
			set 
			{ 
				// The color is stored as its 32-bit ARGB integer, including alpha.
				int intBgColor = value.ToArgb();

				if(persistent)
					Database.Instance.Update("Templates", new DatabaseParameter("id", id), new DatabaseParameter("backgroundColor", intBgColor));

				backgroundColor = value;
			}
		}

		/// <summary>
		/// Gets or set the HTML body of the template.
		/// </summary>
		public string Body
		{
			get { return body; }
			set
			{
				if(persistent)
					Database.Instance.Update("Templates", new DatabaseParameter("id", id), new DatabaseParameter("body", value));
				
				body = value;
			}
		}

		/// <summary>
		/// Gets the plain text translated of HTML body
		/// </summary>
		public string PlainTextBody
		{
			// The body is stored without an enclosing body element, so one is added before
			// conversion.
			get { return Text.MakePlainText("<body>" + this.body + "</body>"); }
		}

		
		public Template(int id, string name, string fontfamily, int fontsize, bool fontisbold,
			bool fontisitalic, bool usebackground, Color backgroundcolor, bool usebackgroundpicture, 
			string backgroundpicturefilename, string body)
		{
			// The constructor assigns fields directly, so building a template never writes to the
			// database.
			this.id = id;
			this.name = name;
			this.fontFamily = fontfamily;
			this.fontSize = fontsize;
			this.fontIsBold = fontisbold;
			this.fontIsItalic = fontisitalic;
			this.useBackground = usebackground;
			this.useBackgroundPicture = usebackgroundpicture;
			this.backgroundPictureFilename = backgroundpicturefilename;
			this.backgroundColor = backgroundcolor;
			this.body = body;
		}

		public override string ToString()
		{
			return this.name;
		}

		public void Apply(Microsoft.ConsultingServices.HtmlEditor.HtmlEditorControl editor)
		{
			if (this.useBackground)
			{
				// A picture background always goes with a white color, and a color background
				// clears any image. This way no setting left over from an earlier template remains
				// in the editor.
				if (this.useBackgroundPicture)
				{
					// The stored filename is turned into a file URL by prefixing the scheme. It is
					// used as stored.
					editor.BodyBackgroundImage = "file://" + this.BackgroundPictureFilename;
                    editor.BodyBackColor = Color.White;
				}
				else
				{
					editor.BodyBackColor = this.backgroundColor;
				    editor.BodyBackgroundImage = "";
				}
			}
			else
			{
				editor.BodyBackgroundImage = "";
                editor.BodyBackColor = Color.White;
			}

            // The stored integer is cast straight to HtmlFontSize, so it must be one of that
            // enum's values.
            editor.BodyFont = new HtmlFontProperty(this.fontFamily, (HtmlFontSize)this.fontSize, FontIsBold, FontIsItalic, false);
			
			// An empty or null body leaves the editor's current content untouched; only the
			// formatting changes.
			if (!String.IsNullOrEmpty(this.Body))
			{
				editor.InnerHtml = this.Body;
			}
		}

	}
}
