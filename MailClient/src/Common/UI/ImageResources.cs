using System.Drawing;

namespace MailClient.Common.UI
{
	/// <summary>
	/// Pictures the shared parts of the interface draw, each in the size asked for.
	/// </summary>
	public static class ImageResources
	{
		public static MultiResImage Tick
		{
			get { return new MultiResImage(MailClient.Properties.Resources.tick); }
		}

		public static MultiResImage Cross
		{
			get { return new MultiResImage(MailClient.Properties.Resources.cross); }
		}
	}

	/// <summary>
	/// A picture that is handed out in the size asked for.
	/// </summary>
	public class MultiResImage
	{
		private readonly Image image;

		public MultiResImage(Image image)
		{
			this.image = image;
		}

		/// <summary>
		/// The picture as it is when it has the size, else scaled to it when scaling is allowed.
		/// </summary>
		public Image GetSuitableImageForSize(Size size, bool allowScaling)
		{
			if (image.Size == size || !allowScaling)
				return image;

			return new Bitmap(image, size);
		}
	}
}
