/*
 * Synchronizes one CalDAV event or task folder with its server copy, in a fixed order inside
 * Execute. First it deletes on the server the items flagged as locally deleted. It then fetches
 * the folder listing with a calendar query and removes local items whose version is not in that
 * listing. Last, it downloads each resource not yet cached through DownloadItem. Server calls go
 * through the account connector, local changes go through the folder's item repository, and
 * progress and final counts are reported in the worker status caption.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

using MailExceptions;

using MailClient;
using MailClient.CalDav;
using MailClient.CalDav.QueryObjects;
using MailClient.CalDav.ProtocolCommands;
using MailClient.Commands;
using MailClient.Data;
using MailClient.Storage.Query;
using MailClient.Schedule.Event;
using MailClient.Schedule.Task;
using MailClient.iCalendar;
using MailClient.Storage.Application.Event;
using MailClient.Storage.Application.Task;
using MailClient.Storage.Data;
using MailClient.UI.TaskDialog;
using MailClient.Utils;
using CalDavException = MailClient.CalDav.CalDavException;

namespace MailClient.CalDav
{
	/// <summary>
	/// Worker command bound to one synchronizer and one folder, and the folder holds a reference to
	/// its pending instance in synchronizeItemsCommand.
	/// </summary>
	internal class SynchronizeItemsCommand : Command
	{
		private Synchronizer synchronizer;
		private FolderInfo folderInfo;

		public SynchronizeItemsCommand(Synchronizer synchronizer, FolderInfo folderInfo)
		{
			this.synchronizer = synchronizer;
			this.folderInfo = folderInfo;
		}

		public override void Execute(WorkerStatus status)
		{
			// Atomically clears the folder's pending-command reference before any work.
			// AbortExecution takes the same step, so the slot ends up empty whether the command
			// runs or is aborted.
			Interlocked.Exchange(ref folderInfo.synchronizeItemsCommand, null);

			CalDavResourceType resourceType;
			// Folder type is a flag set and Event is tested first, so a folder with both flags is
			// synced as events. A folder with neither flag throws here, before the try block, so
			// the caller gets the InvalidOperationException unwrapped.
			if ((this.folderInfo.Folder.Type & Storage.Application.FolderType.Event) != 0)
				resourceType = CalDavResourceType.Event;
			else if ((this.folderInfo.Folder.Type & Storage.Application.FolderType.Task) != 0)
				resourceType = CalDavResourceType.Task;
			else
				throw new InvalidOperationException("Invalid folder type");

			status.Caption = Globalization.Localize("Synchronizing items for {0}/{1}...",
				synchronizer.Account.Configuration.AccountName,
				Synchronizer.GetSelectPath(synchronizer.Account, folderInfo.Folder));

			// These counters feed the final caption and keep zero for any phase not reached; for
			// example, when the calendar query fails, only deleted can be non-zero.
			int uploaded = 0;
			int deleted = 0;
			int totalServerItems = 0;
			int obsoleteItems = 0;
			int downloaded = 0;

			try
			{
				// Delete locally deleted items on the server

				IScheduleRepository itemRepository = folderInfo.ItemRepository;

				// Selects items of this folder whose syncFlags has the bit with value 1 set; the
				// loop below treats these as deleted locally and removes them from the server.
				IEnumerable<IScheduleRepositoryItem> deletedItems = itemRepository.Find(new QueryDefinition(
					new BooleanQuery(true, new QueryCondition[]
					{
						new FieldQuery("folder", folderInfo.Folder.dataObject.Oid.ToString(CultureInfo.InvariantCulture)),
						new FieldQuery("syncFlags", 1.ToString(), FieldQuery.QueryMatchType.BitAnd)
					})));

				List<string> localIdList = new List<string>();

				// Once the user ticks the dialog's verification box, preserveAskUserResult becomes
				// true and this answer is reused for every later failed delete in this run; until
				// then each failure asks again.
				AskUserResult askUserResult = AskUserResult.Cancel;
				bool preserveAskUserResult = false;
				foreach (IScheduleRepositoryItem itemData in deletedItems)
				{
					DeleteCommand deleteCommand = new DeleteCommand(itemData);
					DeleteResponse response = synchronizer.Account.Connector.RunCommand(synchronizer, deleteCommand) as DeleteResponse;

					if (!response.Success)
					{
						if (!preserveAskUserResult)
							askUserResult = AskUserOnDelete(itemData, (DeleteResponse)response, out preserveAskUserResult);

						// A successful server delete and the "delete locally" answer both queue
						// the local id. SkipItem leaves the item and its flag untouched, so the
						// next run finds it again. Any other answer, such as GoOffline, throws,
						// and the outer catch wraps it.
						if (askUserResult == AskUserResult.DeleteItemLocally)
							localIdList.Add(itemData.Oid.ToString());
						else if (askUserResult != AskUserResult.SkipItem)
							throw new NotImplementedException();
					}
					else
						localIdList.Add(itemData.Oid.ToString());
				}

				// Counts queued ids, so items removed only locally after the user chose that
				// option are included.
				deleted = localIdList.Count;
				// The OR of the two list queries also matches items whose parent field holds one
				// of the ids, so children go out together with the deleted item.
				folderInfo.ItemRepository.Remove(new List<IScheduleRepositoryItem>(folderInfo.ItemRepository.Find(new QueryDefinition(new BooleanQuery(false, new QueryCondition[]
				{
					new ListQuery("id", localIdList),
					new ListQuery("parent", localIdList),
				})))));

				{
					// Builds a CalDAV comp-filter for the component type of this folder.
					QueryCondition queryCondition = null;
					switch (resourceType)
					{
						case CalDavResourceType.Task:
							queryCondition = new CompQuery(null, "VTODO");
							break;
						case CalDavResourceType.Event:
							queryCondition = new CompQuery(null, "VEVENT");
							break;
						default:
							new NotImplementedException();
							break;
					}
					// Nests the component filter inside VCALENDAR, giving VCALENDAR > VEVENT or
					// VCALENDAR > VTODO.
					queryCondition = new CompQuery(queryCondition, "VCALENDAR");

					// Download folder content

					CalendarQueryCommand calendarQueryCommand = new CalendarQueryCommand(Synchronizer.GetFullPath(synchronizer.Account, folderInfo.Folder), queryCondition);
					// Items maps each resource ETag (key) to its URI (value), the order in which
					// DownloadItem receives them below.
					MultiStatusResponse multiStatusResponse = synchronizer.Account.Connector.RunCommand(synchronizer, calendarQueryCommand) as MultiStatusResponse;
					if (multiStatusResponse.Success)
					{
						// Taken before the map is trimmed, so it is the full server count.
						totalServerItems = multiStatusResponse.Items.Keys.Count;

						// Remove obsolete items, e.g. items that exists in local cache but not on server

						List<string> idList = new List<string>();
						// Matches top-level items (parent 0) of this folder that have a uniqueId
						// and whose versionId is missing or not among the server ETags. With
						// server ETags {A, B}, a local item at C is obsolete and one at A is kept.
						foreach (IScheduleRepositoryItem itemData in itemRepository.Find(new QueryDefinition(new BooleanQuery(true, new QueryCondition[]
						{
							new FieldQuery("folder", this.folderInfo.Folder.dataObject.Oid.ToString()),
							new BooleanQuery(false, new QueryCondition[]
							{
								new NotQuery(new ListQuery("versionId", multiStatusResponse.Items.Keys)),
								new FieldQuery("versionId", null)
							}),
							new NotQuery(new FieldQuery("uniqueId", null)),	// items created on server but still not downloaded, must keep these
							new FieldQuery("parent", "0"),
						}))))
						{
							idList.Add(itemData.Oid.ToString());
						}

						obsoleteItems = idList.Count;
						// Removes the obsolete items together with their children, using the same
						// id-or-parent match as the delete phase.
						folderInfo.ItemRepository.Remove(new List<IScheduleRepositoryItem>(folderInfo.ItemRepository.Find(new QueryDefinition(new BooleanQuery(false, new QueryCondition[]
						{
							new ListQuery("id", idList),
							new ListQuery("parent", idList),
						})))));

						// Download items that doesn't exist in local cache

						foreach (IScheduleRepositoryItem itemData in itemRepository.Find(new QueryDefinition(new BooleanQuery(true, new QueryCondition[]
						{
							new FieldQuery("folder", folderInfo.Folder.dataObject.Oid.ToString()),
							new ListQuery("versionId", multiStatusResponse.Items.Keys),
						}))))
						{
							multiStatusResponse.Items.Remove(itemData.VersionId as string);
						}

						// Counts attempts, including downloads that fail below.
						downloaded = multiStatusResponse.Items.Count;
						foreach (KeyValuePair<string, string> kvp in multiStatusResponse.Items)
						{
							// Only FormatException is caught per item, so a malformed resource
							// just updates the caption and the loop continues. Any other exception
							// ends the whole run through the outer catch.
							try
							{
								DownloadItem(kvp.Key, kvp.Value);
							}
							catch (FormatException e)
							{
								// Sync of item {0} failed due to error: {1}
				
								status.Caption = string.Format(CultureInfo.InvariantCulture,
									Globalization.Localize("Sync of item {0} failed due to error: {1}"),
									kvp.Value, e.Message);
							}
						}
					}
					else
					{
						// Sync of {0}/{1} failed due to error: {2} {3}

						status.Caption = string.Format(CultureInfo.InvariantCulture,
							Globalization.Localize("Sync of {0}/{1} failed due to error: {2} {3}"),
							synchronizer.Account.Configuration.AccountName,
							Synchronizer.GetSelectPath(synchronizer.Account, folderInfo.Folder),
							multiStatusResponse.StatusCode, multiStatusResponse.StatusMessage);
					}
				}
			}
			catch (System.Exception e)
			{
				// Every failure inside the try is rethrown as a MailExceptions.Exception carrying
				// the localized prefix and the full text of the original exception, and the
				// finished caption is then not written.
				throw new MailExceptions.Exception(Globalization.Localize("Error when synchronizing CalDAV folder: ") + e.ToString());
			}

			// Sync of {0} finished: {1} uploaded, {2} deleted, {4} obsolete, {3} items,  {5} downloaded

			status.Caption = string.Format(CultureInfo.InvariantCulture,
				Globalization.Localize("Sync of {0} finished: {1} uploaded, {2} deleted, {4} obsolete, {3} items,  {5} downloaded"),
				synchronizer.Account.Configuration.AccountName,
				uploaded, deleted, totalServerItems, obsoleteItems, downloaded);
		}

		/// <summary>
		/// Values double as TaskDialog button ids, which is why the result of Show is cast straight
		/// back to this enum.
		/// </summary>
		enum AskUserResult
		{
			Cancel = 2,
			CreateFolder = 100,
			SkipItem = 102,
			GoOffline = 103,
			DeleteItemLocally = 104
		};

		enum UploadItemState
		{
			UploadItem = 0,
			Done = 1,
			AskUser = 2,
			CreateFolder = 3,
		};

		/// <summary>
		/// Fetches one resource and stores its components in two passes. The first pass stores the
		/// first event with an RRULE at once, so the second pass can hand it as master to every
		/// other event of the same resource. Tasks get no master, and the non-master items are
		/// added in one batch at the end.
		/// </summary>
		private void DownloadItem(string eTag, string uri)
		{
			List<IScheduleRepositoryItem> eventItemList = new List<IScheduleRepositoryItem>();

			GetCommand getCommand = new GetCommand(eTag, uri);
			GetResponse response = synchronizer.Account.Connector.RunCommand(synchronizer, getCommand) as GetResponse;

			// If no event carries an RRULE, these stay null and every event is stored on its own.
			iCalendar.Component singleMasterComponent = null;
			EventItem masterEventItem = null;
			foreach (iCalendar.Component component in response.Calendar.Components)
			{
				if ((component is iCalendar.Event) && component.Properties.Contains("RRULE"))
				{
					singleMasterComponent = component;
					masterEventItem = new EventItem(new CalDavEvent(response.Calendar, (iCalendar.Event)component, null), response.Uri, response.ETag);
					masterEventItem.DataObject.FolderId = this.folderInfo.Folder.dataObject.Oid;
					// Replaces DataObject with what Add returns, so the master passed to the later
					// events is the stored copy.
					foreach (IScheduleRepositoryItem newItem in folderInfo.ItemRepository.Add(new IScheduleRepositoryItem[] { masterEventItem.DataObject }))
						masterEventItem.DataObject = newItem;
					break;
				}
			}

			foreach (iCalendar.Component component in response.Calendar.Components)
			{
				// Only iCalendar.Event and iCalendar.Task components are stored. Other components in
				// the resource are ignored.
				if ((component is iCalendar.Event) && component != singleMasterComponent)
				{
					EventItem item = new EventItem(new CalDavEvent(response.Calendar, (iCalendar.Event)component, masterEventItem), response.Uri, response.ETag);
					item.DataObject.FolderId = this.folderInfo.Folder.dataObject.Oid;
					eventItemList.Add(item.DataObject);
				}
				else if (component is iCalendar.Task)
				{
					TaskItem item = new TaskItem(new TaskComposer(response.Calendar, (iCalendar.Task)component, null), response.Uri, response.ETag);
					item.DataObject.FolderId = this.folderInfo.Folder.dataObject.Oid;
					eventItemList.Add(item.DataObject);
				}
			}
			folderInfo.ItemRepository.Add(eventItemList);
			eventItemList.Clear();
		}

		/// <summary>
		/// Only clears the folder's reference to this command; server and repository state are not
		/// touched.
		/// </summary>
		public override void AbortExecution()
		{
			Interlocked.Exchange(ref folderInfo.synchronizeItemsCommand, null);
		}

		/// <summary>
		/// Offers skip, delete locally or go offline, with skip as the default, and returns the
		/// chosen button id. preserveResult reports the verification check box that Execute uses to
		/// stop asking for the rest of the run.
		/// </summary>
		private AskUserResult AskUserOnDelete(IScheduleRepositoryItem item, DeleteResponse response, out bool preserveResult)
		{
			TaskDialog td = new TaskDialog();
			td.WindowTitle = Globalization.Localize("Synchronization of account {0}", synchronizer.Account.ToString());
			td.MainInstruction = Globalization.Localize("Failed to delete item \"{0}\"", item.Summary);
			td.Content = Globalization.Localize("Item wasn't deleted from CalDAV server because the server returned error:\n {0}\nWhich action do you want to take?", response.StatusMessage);
			td.Buttons = new TaskDialogButton[]{	new TaskDialogButton((int)AskUserResult.SkipItem, Globalization.Localize("&Skip delete")),
													new TaskDialogButton((int)AskUserResult.DeleteItemLocally, Globalization.Localize("&Delete item locally")),
													new TaskDialogButton((int)AskUserResult.GoOffline, Globalization.Localize("Abort and go &offline"))};
			td.VerificationText = "Use this choice for all item conflicts during current synchronization.";
			td.DefaultButton = (int)AskUserResult.SkipItem;
			AskUserResult result = (AskUserResult)td.Show();

			preserveResult = td.VerificationFlagChecked;
			return result;
		}

		/// <summary>
		/// Offers only skip or go offline, with skip as the default, and has no check box to
		/// remember the choice.
		/// </summary>
		private AskUserResult AskUserDownload(IScheduleRepositoryItem item, GetResponse response)
		{
			TaskDialog td = new TaskDialog();
			td.WindowTitle = Globalization.Localize("Synchronization of account {0}", synchronizer.Account.ToString());
			td.MainInstruction = Globalization.Localize("Failed to download messsage \"{0}\"", item.Summary);
			td.Content = Globalization.Localize("Item wasn't downloaded from CalDAV server because the server returned error:\n {0}\nWhich action do you want to take?", response.StatusMessage);
			td.Buttons = new TaskDialogButton[]{new TaskDialogButton((int)AskUserResult.SkipItem, Globalization.Localize("&Skip download")),
													new TaskDialogButton((int)AskUserResult.GoOffline, Globalization.Localize("Abort and go &offline"))};
			td.DefaultButton = (int)AskUserResult.SkipItem;
			return (AskUserResult)td.Show();
		}
	}
}
