/*
 * Ties an event calendar folder to its storage record. It builds EventItem wrappers from
 * repository records and writes its own Oid onto records it stores. It reports itself as the
 * account calendar when its path matches that account's calendar path. The folder colour lives in
 * the record's property bag under "color" and is saved through the folder repository.
 */
using System;
using System.Drawing;
using MailClient.Resources.Storage.Application;
using MailClient.Storage.Collections;
using MailClient.Storage.Comparers;
using MailClient.Storage.Data;
using MailClient.Storage.Query;
using MailClient.Storage.Application.Schedule;
using MailClient.UI.Event;
using MailClient.UI.Themes;
using MailClient.Storage.Model;

namespace MailClient.Storage.Application.Event
{
	public class EventFolder : ScheduleItemFolder<EventItem, EventFolder, EventItemCollection>, IUIEventFolder
	{
		internal EventFolder(IFolder folder, IFolder creatingFolder)
			: base(folder, creatingFolder)
		{
		}

		internal EventFolder(IFolder folder)
			: this(folder, null)
		{
		}

		public EventFolder(string name, QueryDefinition query)
			: this(name, '/', query)
		{
		}

		/// <summary>
		/// Builds a fresh storage record with Oid 0 over the event repository. The one-argument
		/// base constructor called here attaches the repository completion handlers.
		/// </summary>
		public EventFolder(string name, char delimiter, QueryDefinition query)
			: base(new Data.Folder(0, name, delimiter, null, Data.RepositoryFactory.EventRepository, query))
		{
		}

		EventItemCollection items;
		public override EventItemCollection Items
		{
			get
			{
				// Created on first access and cached, so every later read returns the same
				// collection.
				return items ?? (items = new EventItemCollection(this));
			}
		}

		#region ItemFolder
		public override EventFolder CreateFilteredFolder(QueryDefinition query)
		{
			if (dataObject.Oid != 0)
			{
				var colConfigId = ColumnConfigId;
			}
			// The new record is built from this record plus the query, and this record is also
			// passed as the creating folder.
			return new EventFolder(new Data.Folder(dataObject, query), dataObject);
		}

		protected internal override EventItem CreateItemObject(IScheduleRepositoryItem storageItem)
		{
			// The owning folder is looked up by the record's FolderId rather than taken as this,
			// and is null when that folder is not an EventFolder.
			return new EventItem(Folder.GetFolderObjectByOid(storageItem.FolderId) as EventFolder, storageItem);
		}

		protected internal override EventItem CreateVirtualObject(EventItem parentItem, DateTime recurrenceId)
		{
			return new EventItem(parentItem, recurrenceId, parentItem.StartTimeZone);
		}

		protected internal override IScheduleRepositoryItem CreateStorageObject(EventItem item)
		{
			// The item's own record is stamped with this folder's Oid and returned as the storage
			// object.
			item.dataObject.FolderId = dataObject.Oid;
			return item.dataObject;
		}
		#endregion ItemFolder

		#region ScheduleItemFolder
		public override ScheduleFolderType Type
		{
			get
			{
				RootFolder accountFolder = AccountFolder;
				string path = Path;
				if (accountFolder == null)
					return ScheduleFolderType.Undefined;
				// Only a case-insensitive path match to the account calendar yields
				// AccountCalendar; the base class then refuses to rename, move or delete that
				// folder.
				if (path.Equals(AccountFolder.CalendarFolderPath, StringComparison.OrdinalIgnoreCase))
					return ScheduleFolderType.AccountCalendar;
				else
					return ScheduleFolderType.Undefined;
			}
		}
		#endregion ScheduleItemFolder

		#region UIFolder
		public override string DisplayName
		{
			get
			{
				return base.DisplayName;
			}
		}

		public ColorPreset Color
		{
			get
			{
				object propertyValue;
				dataObject.Properties.TryGetValue("color", out propertyValue);
				// A missing colour falls back to preset id 1; a stored value is unboxed as int.
				return ColorPresetsManager.Instance.GetColorPreset(propertyValue == null ? 1 : (int)propertyValue);
			}
			set
			{
				dataObject.Properties["color"] = value.Id;
				Data.RepositoryFactory.FolderRepository.ModifyItem(dataObject, "properties");
				OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Color"));
			}
		}
		#endregion UIFolder
	}
}
