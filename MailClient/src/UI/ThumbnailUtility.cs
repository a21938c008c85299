using System;
using System.Drawing;
using System.IO;
using MailClient.UI;

namespace CG.Core
{
    /// <summary>
    /// Preview pictures of files.
    /// </summary>
    public static class ThumbnailUtility
    {
        /// <summary>
        /// A picture of the file no larger than width x height: the picture itself for image
        /// files, else the icon of its file type. The file is read at once and not kept open.
        /// Throws IOException when the file cannot be read.
        /// </summary>
        public static Image Create(string path, int width, int height)
        {
            Image source;
            try
            {
                using (MemoryStream data = new MemoryStream(File.ReadAllBytes(path)))
                using (Image image = Image.FromStream(data))
                {
                    source = new Bitmap(image);
                }
            }
            catch (ArgumentException)
            {
                source = Icon.ExtractAssociatedIcon(path).ToBitmap();
            }
            catch (OutOfMemoryException)
            {
                source = Icon.ExtractAssociatedIcon(path).ToBitmap();
            }

            using (source)
            {
                Size size = PaintUtils.GetScaledImageSize(source.Size, new Size(width, height));
                return new Bitmap(source, size);
            }
        }
    }
}
