using System;

using MailClient.Storage.Data;

namespace MailClient.Storage.Application.PrivacyList
{
	using IM = MailClient.IM;

	/// <summary>
	/// Represents an item of a stored privacy list.
	/// </summary>
	public class PrivacyItem : IM.IPrivacyItem
	{
		internal PrivacyItemRepositoryItem dataObject;
		private PrivacyList parentPrivacyList;

		internal PrivacyItem(PrivacyItemRepositoryItem dataObject, PrivacyList parentPrivacyList)
		{
			this.dataObject = dataObject;
			this.parentPrivacyList = parentPrivacyList;
		}

		public IM.IPrivacyList ParentPrivacyList
		{
			get { return parentPrivacyList; }
		}

		public IM.PrivacyItemType Type
		{
			get { return dataObject.Type; }
		}

		public string ResourceIdentifier
		{
			get { return dataObject.ResourceIdentifier; }
		}

		/// <summary>
		/// Setting the flags stores them and tells the parent list.
		/// </summary>
		public IM.PrivacyItemFlags Flags
		{
			get { return dataObject.Flags; }
			set
			{
				if (dataObject.Flags == value)
					return;
				dataObject.Flags = value;
				RepositoryFactory.PrivacyListRepository.UpdateField(this, "flags");
				parentPrivacyList.privacyItemModified(this);
			}
		}

		/// <summary>
		/// The text the item type is stored as.
		/// </summary>
		public static string PrivacyItemTypeToString(IM.PrivacyItemType type)
		{
			return type.ToString();
		}

		/// <summary>
		/// Reads an item type stored by <see cref="PrivacyItemTypeToString"/>.
		/// </summary>
		public static IM.PrivacyItemType ParsePrivacyItemType(string type)
		{
			return (IM.PrivacyItemType)Enum.Parse(typeof(IM.PrivacyItemType), type);
		}
	}
}
