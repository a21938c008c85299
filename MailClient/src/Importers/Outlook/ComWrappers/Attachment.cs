using System;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;

namespace MailClient.Importers.Outlook.ComWrappers
{
	/// <summary>
	/// Represents an Outlook Attachment. An Attachment instance belongs to an Attachments
	/// collection;
	/// </summary>
	internal class Attachment : AutoReleaseComObject<Microsoft.Office.Interop.Outlook.Attachment>
	{
		/// <summary>
		/// The wrapped object is handed to the base class, which owns its release; every member
		/// below reads or writes it through ComObject.
		/// </summary>
		public Attachment(Microsoft.Office.Interop.Outlook.Attachment attachment)
			: base(attachment)
		{
		}

		/// <summary>
		/// Gets the object's class.
		/// </summary>
		public OlObjectClass Class
		{
			get
			{
				return ComObject.Class;
			}
		}
		
		/// <summary>
		/// Gets or sets the display name of the specified attachment.
		/// </summary>
		public string DisplayName
		{
			get
			{
				return ComObject.DisplayName;
			}
			set
			{
				ComObject.DisplayName = value;
			}
		}

		/// <summary>
		/// Deletes the object from the containing collection.
		/// </summary>
		public void Delete()
		{
			// After this call the attachment is gone from its collection, so further reads through
			// this wrapper go to a deleted item.
			ComObject.Delete();
		}

		/// <summary>
		/// Gets the document name of the specified attachment.
		/// </summary>
		public string FileName
		{
			get
			{
				return ComObject.FileName;
			}
		}

		/// <summary>
		/// Gets the index of the specified attachment.
		/// </summary>
		public int Index
		{
			get
			{
				// Position within the owning Attachments collection as Outlook reports it.
				return ComObject.Index;
			}
		}

		/// <summary>
		/// Gets the fully qualified path for the specified attachment.
		/// </summary>
		public string PathName
		{
			get
			{
				return ComObject.PathName;
			}
		}

		/// <summary>
		/// Gets or sets the position of the attachment within the storage document.
		/// </summary>
		public int Position
		{
			get
			{
				return ComObject.Position;
			}
			set
			{
				// The value is passed straight to Outlook with no range check here.
				ComObject.Position = value;
			}
		}

		/// <summary>
		///  Saves the specified attachment to the specified path.
		/// </summary>
		/// <param name="path">The path where the attachment should be written.</param>
		public void SaveAsFile(string path)
		{
			// The path goes to Outlook unchanged; any failure to write surfaces as an exception
			// from the COM call.
			ComObject.SaveAsFile(path);
		}

		/// <summary>
		/// Gets the attachment type of the specified attachment.
		/// </summary>
		public OlAttachmentType Type
		{
			get
			{
				return ComObject.Type;
			}
		}
	}
}
