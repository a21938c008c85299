using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace MailClient.UI
{
	/// <summary>
	/// Keeps the icons of file types in image lists, one entry per file extension, so that a list
	/// of files can show them by index.
	/// </summary>
	public class IconListManager
	{
		private readonly Dictionary<string, int> extensionIndexes = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		private readonly ImageList smallImageList;
		private readonly ImageList largeImageList;

		/// <summary>
		/// Fills one image list with icons of the given size.
		/// </summary>
		public IconListManager(ImageList imageList, IconReader.IconSize iconSize)
		{
			if (iconSize == IconReader.IconSize.Small)
				smallImageList = imageList;
			else
				largeImageList = imageList;
		}

		/// <summary>
		/// Fills both image lists, small and large icons at the same indexes.
		/// </summary>
		public IconListManager(ImageList smallImageList, ImageList largeImageList)
		{
			this.smallImageList = smallImageList;
			this.largeImageList = largeImageList;
		}

		/// <summary>
		/// The index of the icon of the file's type, adding the icon when the type has none yet.
		/// </summary>
		public int AddNonexistingFileIcon(string fileName)
		{
			string extension = Path.GetExtension(fileName ?? String.Empty);

			int index;
			if (extensionIndexes.TryGetValue(extension, out index))
				return index;

			if (smallImageList != null)
			{
				index = smallImageList.Images.Count;
				smallImageList.Images.Add(IconReader.GetFileIcon(fileName, IconReader.IconSize.Small));
			}

			if (largeImageList != null)
			{
				index = largeImageList.Images.Count;
				largeImageList.Images.Add(IconReader.GetFileIcon(fileName, IconReader.IconSize.Large));
			}

			extensionIndexes.Add(extension, index);
			return index;
		}

		/// <summary>
		/// Empties the image lists.
		/// </summary>
		public void ClearLists()
		{
			extensionIndexes.Clear();

			if (smallImageList != null)
				smallImageList.Images.Clear();
			if (largeImageList != null)
				largeImageList.Images.Clear();
		}
	}
}
