using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using MailClient.Mail;
using MailClient.Storage;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Mail;
using MailClient.Storage.Query;
using MailClient.UI.Controls.ControlDataGrid;
using MailClient.UI.DragDropData;

namespace MailClient.UI.Controls
{
	/// <summary> Represents the message list of a mail folder. </summary>
	/// <remarks>
	/// The columns are those MailSort sorts by. Unread messages are drawn bold. Selecting a
	/// message raises <see cref="SelectedMailChanged"/>; opening it (double click, Enter) shows it
	/// in its own window, or a draft in the compose window (controlMails.Open.cs); Delete moves the
	/// selected messages to the trash.
	/// </remarks>
	public partial class controlMails : controlMailsNonGenericParent
	{
		/// <summary>
		/// The focused message changed.
		/// </summary>
		public event EventHandler SelectedMailChanged;

		public controlMails()
		{
			this.Name = "controlMails";
			this.CacheVisibleItems = true;
			this.AllowDrop = false;
			// The grid toggles a Boolean cell (the flag) only while the list is editable.
			this.Editable = true;
			behaviourHandler = new MailItemBehaviour(this);
			columnDefaultConfig = ColumnDefaultConfig.MailsDefault;
		}

		/// <summary>
		/// Moves the selected messages (or the focused one) to the trash of their accounts, once
		/// the user agrees.
		/// </summary>
		public void DeleteSelected()
		{
			if (Folder == null)
				return;

			List<MailItem> mails = new List<MailItem>();
			if (IsFocusedItemSelected)
				mails.AddRange(SelectedItems);
			else if (CurrentItem != null)
				mails.Add(CurrentItem);

			if (mails.Count > 0 && UIUtils.AllowDeleteMails(mails))
				Folder.MailItems.MoveToTrashRange(mails);
		}

		/// <summary>
		/// Opens the focused message.
		/// </summary>
		public void OpenCurrentMail()
		{
			MailItem mail = CurrentItem;
			if (mail != null)
				openMail(mail);
		}

		/// <summary>
		/// Shows a message in its own window; a draft opens in the compose window.
		/// </summary>
		partial void openMail(MailItem mail);

		/// <summary>
		/// Represents a mail item behaviour object for the control.
		/// </summary>
		protected class MailItemBehaviour : ItemBehaviour
		{
			private readonly controlMails parentControl;

			public MailItemBehaviour(controlMails parentControl)
			{
				this.parentControl = parentControl;
			}

			public override DataGridColumn CreateDataGridColumn(ColumnItem columnItem)
			{
				DataGridColumn result = new DataGridColumn(columnItem.Name, columnItem.Text, columnItem.Width);
				result.EditMode = EditModeType.ReadOnly;
				switch (columnItem.Name)
				{
					case "Icon":
						setImageColumn(result, Properties.Resources.email);
						result.SetBindingImage("IsUnread", Properties.Resources.email, Properties.Resources.read_mail_small);
						break;
					case "Attachment":
						setImageColumn(result, Properties.Resources.attachment);
						result.SetBindingImage("HasAttachments", Properties.Resources.attachment);
						break;
					case "Flag":
						setImageColumn(result, Properties.Resources.flag);
						result.SetBindingImage("Flagged", Properties.Resources.flag, Properties.Resources.flag_gray);
						result.EditMode = EditModeType.Editable;
						break;
					case "Size":
						result.ContentHorizontalAlign = HorizontalAlignment.Right;
						break;
					case "Folder":
						result.Binding = "Folder.DisplayName";
						break;
				}
				return result;
			}

			private static void setImageColumn(DataGridColumn column, System.Drawing.Bitmap image)
			{
				column.Image = image;
				column.DisplayMode = DataGridColumn.DisplayModeType.ImageOnly;
				column.HorizontalAlign = HorizontalAlignment.Center;
				column.ContentHorizontalAlign = HorizontalAlignment.Center;
				column.ContentVerticalAlign = VerticalAlignment.Center;
				column.DrawBackgroundWhenHighlighted = false;
				column.UseFixedWidth = true;
				column.FixedWidth = 22;
			}

			public override string GetFontSelectionBindingProperty()
			{
				return "IsUnread";
			}

			/// <summary>
			/// Addresses show as "Name &lt;address&gt;" (the first recipient for To), dates in the
			/// local time with the culture's short date and time, sizes in their unit ("12 KB").
			/// </summary>
			public override string GetCellText(int rowIndex, DataGridColumn column, MailItem mail)
			{
				IMailEnvelope envelope = mail.Envelope;
				switch (column.Name)
				{
					case "From":
						return envelope.From == null ? String.Empty : envelope.From.ToDisplayString();
					case "To":
						return envelope.To == null || envelope.To.Count == 0 ? String.Empty : envelope.To[0].ToDisplayString();
					case "Subject":
						return envelope.Subject ?? String.Empty;
					case "Received":
						return formatDate(mail.ReceivedDate.ToLocalTime());
					case "Sent":
						return formatDate(envelope.OriginationDate.ToLocalTime());
					case "Size":
						return Utils.Text.SizeToString(mail.Size);
					case "Importance":
						return envelope.Importance == MailImportance.Normal ? String.Empty : envelope.Importance.ToString();
					case "Account":
						return mail.Account == null ? String.Empty : mail.Account.Configuration.AccountName;
				}
				return String.Empty;
			}

			private static string formatDate(DateTime date)
			{
				DateTimeFormatInfo format = Thread.CurrentThread.CurrentCulture.DateTimeFormat;
				return date.ToString(format.ShortDatePattern + " " + format.ShortTimePattern);
			}

			/// <summary>
			/// Columns without a sort field of their own sort by the received date.
			/// </summary>
			public override SortField GetSortField(string columnName)
			{
				switch (columnName)
				{
					case "Icon":
						return MailSort.Icon;
					case "Attachment":
						return MailSort.HasAttachments;
					case "Flag":
						return MailSort.Flagged;
					case "Importance":
						return MailSort.Importance;
					case "From":
						return MailSort.From;
					case "To":
						return MailSort.To;
					case "Subject":
						return MailSort.Subject;
					case "Sent":
						return MailSort.OriginationDate;
					case "Size":
						return MailSort.Size;
					case "Account":
						return MailSort.Account;
					case "Folder":
						return MailSort.Folder;
					case "Category":
						return MailSort.Category;
				}
				return MailSort.ReceivedDate;
			}

			public override void OnOpen(object sender, EventArgs e)
			{
				parentControl.OpenCurrentMail();
			}

			public override void OnSelect(object sender, EventArgs e)
			{
				if (parentControl.SelectedMailChanged != null)
					parentControl.SelectedMailChanged(parentControl, EventArgs.Empty);
			}

			public override void OnKeyDown(object sender, KeyEventArgs e)
			{
				if (e.KeyCode == Keys.Delete)
				{
					parentControl.DeleteSelected();
					e.Handled = true;
				}
			}

			/// <summary>
			/// Drags the selected messages, as files and as the list of the items the folder tree
			/// takes on a drop.
			/// </summary>
			public override void BeginDrag(object sender, DataGridItemDragEventArgs e)
			{
				List<MailItem> mails = new List<MailItem>(parentControl.SelectedItems);
				MailDataObject data = new MailDataObject(mails);
				data.SetData(mails.AsReadOnly());
				parentControl.DoDragDrop(data, DragDropEffects.All);
			}
		}
	}

	/// <summary>
	/// Closes the generic list over mail types, giving a concrete non-generic class the designer
	/// can use.
	/// </summary>
	public class controlMailsNonGenericParent : controlItemList<MailItem, MailItemCollection>
	{
		public controlMailsNonGenericParent()
		{
		}
	}
}
