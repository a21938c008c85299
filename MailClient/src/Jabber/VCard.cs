using System;
using System.Drawing;
using System.IO;
using System.Xml;

namespace MailClient.Jabber
{
	/// <summary>
	/// A contact's profile as a Jabber server keeps it (vcard-temp, XEP-0054): the names, the
	/// description, the organization and the photo the profile windows and the contact list show.
	/// Missing parts read as null.
	/// </summary>
	public class VCard : jabber.protocol.iq.VCard
	{
		public VCard(XmlDocument doc) : base(doc)
		{
		}

		public string FullName
		{
			get { return GetElem("FN"); }
		}

		public string Nickname
		{
			get { return GetElem("NICKNAME"); }
		}

		public string Description
		{
			get { return GetElem("DESC"); }
		}

		public VOrganization Organization
		{
			get
			{
				XmlElement org = GetChildElement("ORG");
				return org == null ? null : new VOrganization(org);
			}
		}

		public VPhoto Photo
		{
			get
			{
				XmlElement photo = GetChildElement("PHOTO");
				return photo == null ? null : new VPhoto(photo);
			}
		}

		/// <summary>
		/// The ORG part of a profile.
		/// </summary>
		public class VOrganization
		{
			private readonly XmlElement element;

			internal VOrganization(XmlElement element)
			{
				this.element = element;
			}

			public string OrgName
			{
				get { return text(element, "ORGNAME"); }
			}
		}

		/// <summary>
		/// The PHOTO part of a profile: the picture, carried base64-encoded in BINVAL.
		/// </summary>
		public class VPhoto
		{
			private readonly XmlElement element;

			internal VPhoto(XmlElement element)
			{
				this.element = element;
			}

			/// <summary>
			/// The bytes of the picture, or null when the profile has none.
			/// </summary>
			public byte[] RawData
			{
				get
				{
					string binval = text(element, "BINVAL");
					if (string.IsNullOrEmpty(binval))
						return null;
					try
					{
						return Convert.FromBase64String(binval.Trim());
					}
					catch (FormatException)
					{
						return null;
					}
				}
			}

			/// <summary>
			/// The picture, or null when there is none or it cannot be read.
			/// </summary>
			public Bitmap Bitmap
			{
				get
				{
					byte[] data = RawData;
					if (data == null)
						return null;
					try
					{
						using (MemoryStream stream = new MemoryStream(data))
						using (Image image = Image.FromStream(stream))
							return new Bitmap(image);
					}
					catch (ArgumentException)
					{
						return null;
					}
				}
			}
		}

		private static string text(XmlElement parent, string localName)
		{
			foreach (XmlNode node in parent.ChildNodes)
			{
				if (node.NodeType == XmlNodeType.Element && node.LocalName == localName)
					return node.InnerText;
			}
			return null;
		}
	}
}
