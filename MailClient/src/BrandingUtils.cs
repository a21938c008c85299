using System.Drawing;
using System.Reflection;

namespace MailClient
{
	/// <summary>
	/// The product's name, version and icon as this build brands them, and the optional features
	/// it switches on.
	/// </summary>
	public static class BrandingUtils
	{
		private static Icon applicationIcon;

		public static string BrandName
		{
			get { return Branding.SafeProductName; }
		}

		public static string ShortBrandName
		{
			get { return Branding.SafeProductName; }
		}

		/// <summary>
		/// The brand name followed by the full version of the program.
		/// </summary>
		public static string LongVersion
		{
			get { return BrandName + " " + Assembly.GetExecutingAssembly().GetName().Version; }
		}

		/// <summary>
		/// The program's icon, made once from the branding image.
		/// </summary>
		public static Icon ApplicationIcon
		{
			get
			{
				if (applicationIcon == null)
				{
					applicationIcon = Icon.FromHandle(Branding.application2.GetHicon());
				}
				return applicationIcon;
			}
		}

		/// <summary>
		/// The optional features of this build: none beyond what the code does by default.
		/// </summary>
		public static ApplicationFeatures Features
		{
			get { return 0; }
		}
	}
}
