/*
 * Shows the tasks of a folder in an editable data grid, with context menus for opening, saving,
 * printing, moving, copying, deleting, categorizing and showing tasks as iCalendar text. Assigning
 * a folder stores a filtered clone whose task boundaries span all time, so the list is not cut to
 * a date range. The nested behaviour object supplies column definitions, cell text, sort fields,
 * key handling and drag start, and reads the control's bitmaps and selection through its parent
 * reference. Most commands share one rule: when the focused row is selected they act on every
 * selected task, otherwise only on the current task. Files dropped on a row become attachments of
 * that task after a confirmation prompt.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using MailClient.Categories;
using MailClient.Resources.UI;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Schedule;
using MailClient.Storage.Application.Task;
using MailClient.Storage.Query;
using MailClient.UI.Controls.ControlDataGrid;
using MailClient.UI.Controls.ToolStripControls;
using MailClient.UI.DragDropData;
using MailClient.UI.Forms;
using MailClient.UI.Schedule;
using MailClient.UI.Schedule.Recurrence;
using MailClient.UI.Schedule.Task;
using MailClient.Attachments;
using MailClient.Schedule;
using MailClient.Schedule.Recurrence;
using MailClient.Schedule.Task;
using MailClient;
using MailClient.UI.Forms.PrintingForms;
using System.IO;
using MailClient.Collections;
using CheckBoxState = System.Windows.Forms.VisualStyles.CheckBoxState;

namespace MailClient.UI.Controls
{
	/// <summary> Represents a task list control. </summary>
	/// <seealso cref="MailClient.UI.Controls.controlItemList" />
	public class controlTasks : controlTasksNonGenericParent, ICategoryGroupEditable
	{
		#region -- Designer Members --

		/// <summary>
		/// Owns the two context menus created in InitializeComponent; Dispose releases them through
		/// it.
		/// </summary>
		private IContainer components = null;
		private System.Windows.Forms.ContextMenuStrip menuStripNoDataLocationContext;
		private System.Windows.Forms.ToolStripMenuItem menuItem_NoData_NewTask;
		private System.Windows.Forms.ContextMenuStrip menuStripContext;
		private System.Windows.Forms.ToolStripMenuItem menuItem_Context_Open;
		private System.Windows.Forms.ToolStripMenuItem menuItem_Context_SaveAs;
		private System.Windows.Forms.ToolStripMenuItem menuItem_Context_Print;
		private System.Windows.Forms.ToolStripSeparator menuItem_Context_Separator1;
		private System.Windows.Forms.ToolStripMenuItem menuItem_Context_MoveToFolder;
		private System.Windows.Forms.ToolStripMenuItem menuItem_Context_CopyToFolder;
		private System.Windows.Forms.ToolStripMenuItem menuItem_Context_Delete;
		private System.Windows.Forms.ToolStripSeparator menuItem_Context_Separator2;
		private System.Windows.Forms.ToolStripMenuItem menuItem_Context_ShowAsICalendar;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private ToolStripCategorize menuItem_Context_Categorize;

		/// <summary>
		/// Releases the components container only on an explicit dispose (disposing true), then
		/// lets the base class release its own resources.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the item context menu and the menu shown over an empty grid, with texts and
		/// layout from the resource file, and wires click, Opening and drag events. The categorize
		/// item starts with no owner; the constructor binds it to this control afterwards.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(controlTasks));
            this.menuStripNoDataLocationContext = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menuItem_NoData_NewTask = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStripContext = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menuItem_Context_Open = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem_Context_SaveAs = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem_Context_Print = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem_Context_Separator1 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItem_Context_MoveToFolder = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem_Context_CopyToFolder = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem_Context_Delete = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem_Context_Separator2 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItem_Context_ShowAsICalendar = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItem_Context_Categorize = new MailClient.UI.Controls.ToolStripControls.ToolStripCategorize();
            this.menuStripNoDataLocationContext.SuspendLayout();
            this.menuStripContext.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStripNoDataLocationContext
            // 
            this.menuStripNoDataLocationContext.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItem_NoData_NewTask});
            this.menuStripNoDataLocationContext.Name = "menuStripNoDataLocationContext";
            resources.ApplyResources(this.menuStripNoDataLocationContext, "menuStripNoDataLocationContext");
            // 
            // menuItem_NoData_NewTask
            // 
            this.menuItem_NoData_NewTask.Name = "menuItem_NoData_NewTask";
            resources.ApplyResources(this.menuItem_NoData_NewTask, "menuItem_NoData_NewTask");
            this.menuItem_NoData_NewTask.Click += new System.EventHandler(this.menuItem_NoData_NewTask_Click);
            // 
            // menuStripContext
            // 
            this.menuStripContext.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItem_Context_Open,
            this.menuItem_Context_SaveAs,
            this.menuItem_Context_Print,
            this.menuItem_Context_Separator1,
            this.menuItem_Context_MoveToFolder,
            this.menuItem_Context_CopyToFolder,
            this.menuItem_Context_Delete,
            this.toolStripSeparator1,
            this.menuItem_Context_Categorize,
            this.menuItem_Context_Separator2,
            this.menuItem_Context_ShowAsICalendar});
            this.menuStripContext.Name = "contextMenuMessages";
            resources.ApplyResources(this.menuStripContext, "menuStripContext");
            this.menuStripContext.Opening += new System.ComponentModel.CancelEventHandler(this.menuStripContext_Opening);
            // 
            // menuItem_Context_Open
            // 
            this.menuItem_Context_Open.Name = "menuItem_Context_Open";
            resources.ApplyResources(this.menuItem_Context_Open, "menuItem_Context_Open");
            this.menuItem_Context_Open.Click += new System.EventHandler(this.menuItem_Context_Open_Click);
            // 
            // menuItem_Context_SaveAs
            // 
            this.menuItem_Context_SaveAs.Name = "menuItem_Context_SaveAs";
            resources.ApplyResources(this.menuItem_Context_SaveAs, "menuItem_Context_SaveAs");
            this.menuItem_Context_SaveAs.Click += new System.EventHandler(this.menuItem_Context_SaveAs_Click);
            // 
            // menuItem_Context_Print
            // 
            this.menuItem_Context_Print.Name = "menuItem_Context_Print";
            resources.ApplyResources(this.menuItem_Context_Print, "menuItem_Context_Print");
            this.menuItem_Context_Print.Click += new System.EventHandler(this.menuItem_Context_Print_Click);
            // 
            // menuItem_Context_Separator1
            // 
            this.menuItem_Context_Separator1.Name = "menuItem_Context_Separator1";
            resources.ApplyResources(this.menuItem_Context_Separator1, "menuItem_Context_Separator1");
            // 
            // menuItem_Context_MoveToFolder
            // 
            this.menuItem_Context_MoveToFolder.Name = "menuItem_Context_MoveToFolder";
            resources.ApplyResources(this.menuItem_Context_MoveToFolder, "menuItem_Context_MoveToFolder");
            this.menuItem_Context_MoveToFolder.Click += new System.EventHandler(this.menuItem_Context_MoveToFolder_Click);
            // 
            // menuItem_Context_CopyToFolder
            // 
            this.menuItem_Context_CopyToFolder.Name = "menuItem_Context_CopyToFolder";
            resources.ApplyResources(this.menuItem_Context_CopyToFolder, "menuItem_Context_CopyToFolder");
            this.menuItem_Context_CopyToFolder.Click += new System.EventHandler(this.menuItem_Context_CopyToFolder_Click);
            // 
            // menuItem_Context_Delete
            // 
            this.menuItem_Context_Delete.Name = "menuItem_Context_Delete";
            resources.ApplyResources(this.menuItem_Context_Delete, "menuItem_Context_Delete");
            this.menuItem_Context_Delete.Click += new System.EventHandler(this.menuItem_Context_Delete_Click);
            // 
            // menuItem_Context_Separator2
            // 
            this.menuItem_Context_Separator2.Name = "menuItem_Context_Separator2";
            resources.ApplyResources(this.menuItem_Context_Separator2, "menuItem_Context_Separator2");
            // 
            // menuItem_Context_ShowAsICalendar
            // 
            this.menuItem_Context_ShowAsICalendar.Name = "menuItem_Context_ShowAsICalendar";
            resources.ApplyResources(this.menuItem_Context_ShowAsICalendar, "menuItem_Context_ShowAsICalendar");
            this.menuItem_Context_ShowAsICalendar.Click += new System.EventHandler(this.menuItem_Context_ShowAsICalendar_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // menuItem_Context_Categorize
            // 
            this.menuItem_Context_Categorize.CategoryGroupEditable = null;
            this.menuItem_Context_Categorize.Name = "menuItem_Context_Categorize";
            resources.ApplyResources(this.menuItem_Context_Categorize, "menuItem_Context_Categorize");
            this.menuItem_Context_Categorize.UseActiveItems = false;
            // 
            // controlTasks
            // 
            this.AllowDrop = true;
            this.CacheVisibleItems = true;
            this.ContextMenuStrip = this.menuStripContext;
            this.Editable = true;
            resources.ApplyResources(this, "$this");
            this.Name = "controlTasks";
            this.NoDataContextMenuStrip = this.menuStripNoDataLocationContext;
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.controlTasks_DragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.controlTasks_DragEnter);
            this.menuStripNoDataLocationContext.ResumeLayout(false);
            this.menuStripContext.ResumeLayout(false);
            this.ResumeLayout(false);

		}

		#endregion

        #region Bitmaps
        
        /// <summary>
        /// Images used by the grid columns; the check glyphs are drawn at runtime in the
        /// constructor, the rest come from resources.
        /// </summary>
        private Bitmap bitmapAttachment;
		private Bitmap bitmapFlag;
		private Bitmap bitmapFlagOff;
		private Bitmap bitmapCheck;
		private Bitmap bitmapCheckOff;
		private Bitmap bitmapRecurrence;
		#endregion

		#region -- Public Properties --

		[Browsable(false)]
		public override Folder Folder
		{
			get
			{
				return base.Folder;
			}
			set
			{
				if (value != null)
				{
					// The clone receives one interval from DateTime.MinValue to DateTime.MaxValue,
					// so every task shows regardless of its dates, and the boundaries are set on
					// the clone rather than on the assigned folder. The getter therefore returns
					// the clone, not the object that was assigned.
					Folder clone = value.CreateFilteredFolder(null);
					clone.TaskItems.Boundaries = new TimeInterval[] { new TimeInterval(DateTime.MinValue, DateTime.MaxValue) };
					base.Folder = clone;
				}
				else
				{
					base.Folder = null;
				}
			}
		}

		/// <summary>
		/// Represents a task item behaviour object for the control.
		/// </summary>
		protected class TaskItemBehaviour : ItemBehaviour
		{
			/// <summary>
			/// Back reference used to reach the selection, the bitmaps and the control's commands.
			/// </summary>
			private controlTasks parentControl;

			/// <summary>
			/// Creates a new instance of the class.
			/// </summary>
			/// <param name="parentControl">Parent control that encapsulates the current object.</param>
			public TaskItemBehaviour(controlTasks parentControl)
			{
				this.parentControl = parentControl;
			}

			/// <summary>
			/// Maps a column name to its binding, edit mode and image setup. A name not in the
			/// switch yields a plain column with only name, text and width, no binding.
			/// </summary>
			public override MailClient.UI.Controls.ControlDataGrid.DataGridColumn CreateDataGridColumn(MailClient.UI.ColumnItem columnItem)
			{
				DataGridColumn result = new DataGridColumn(columnItem.Name, columnItem.Text, columnItem.Width);
				switch (columnItem.Name)
				{
					case "Icon":
						result.Image = Properties.Resources.task;
						result.DisplayMode = DataGridColumn.DisplayModeType.ImageOnly;
						result.HorizontalAlign = HorizontalAlignment.Center;
						result.ContentHorizontalAlign = HorizontalAlignment.Center;
						result.ContentVerticalAlign = VerticalAlignment.Center;
						result.SetBindingImage(Properties.Resources.task);
						result.UseFixedWidth = true;
						result.FixedWidth = 24;
						result.EditMode = EditModeType.ReadOnly;
						result.DrawBackgroundWhenHighlighted = false;
						break;
					case "Summary":
						result.Binding = "Summary";
						result.EditMode = EditModeType.Editable;
						break;
					case "Description":
						result.Binding = "Description";
						result.EditMode = EditModeType.Editable;
						break;
					case "Location":
						result.Binding = "Location";
						result.EditMode = EditModeType.Editable;
						break;
					case "Percent":
						result.EditMode = EditModeType.Editable;
						result.Binding = "PercentComplete";
						break;
					case "Start":
						result.Binding = "StartLocal";
						// The format joins the current culture's short date and short time
						// patterns with a space, e.g. "M/d/yyyy h:mm tt" for en-US; it is read
						// once, when the column is created.
						result.DateTimeFormat = String.Format("{0} {1}", Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern, Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortTimePattern);
						result.EditMode = EditModeType.Editable;
						break;
					case "Due":
						result.Binding = "EndLocal";
						result.DateTimeFormat = String.Format("{0} {1}", Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern, Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortTimePattern);
						result.EditMode = EditModeType.Editable;
						break;
					case "Completed":
						result.Binding = "Completed";
						result.DateTimeFormat = String.Format("{0} {1}", Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern, Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortTimePattern);
						result.EditMode = EditModeType.Editable;
						break;
					case "Created":
						result.Binding = "Created";
						result.DateTimeFormat = String.Format("{0} {1}", Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern, Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortTimePattern);
						result.EditMode = EditModeType.ReadOnlyWithSelection;
						break;
					case "Account":
						result.EditMode = EditModeType.ReadOnly;
						break;
					case "Status":
						result.EditMode = EditModeType.Editable;
						result.Image = Properties.Resources.tick;
						result.DisplayMode = DataGridColumn.DisplayModeType.ImageOnly;
						result.HorizontalAlign = HorizontalAlignment.Center;
						result.ContentHorizontalAlign = HorizontalAlignment.Center;
						result.ContentVerticalAlign = VerticalAlignment.Center;
						// Cells show the checked or unchecked glyph according to the task's
						// IsCompleted value.
						result.SetBindingImage("IsCompleted", parentControl.bitmapCheck, parentControl.bitmapCheckOff);
						result.DrawBackgroundWhenHighlighted = false;
						result.UseFixedWidth = true;
						result.FixedWidth = 24;
						break;
					case "Recurring":
						result.EditMode = EditModeType.ReadOnly;
						result.Image = parentControl.bitmapRecurrence;
						result.DisplayMode = DataGridColumn.DisplayModeType.ImageOnly;
						result.HorizontalAlign = HorizontalAlignment.Center;
						result.ContentHorizontalAlign = HorizontalAlignment.Center;
						result.ContentVerticalAlign = VerticalAlignment.Center;
						// All three recurrence types map to the same icon, so the column marks a
						// recurring task without telling the kinds apart.
						Dictionary<Object, Bitmap> recurrentBitmaps = new Dictionary<Object, Bitmap>();
						recurrentBitmaps.Add(RecurringItemType.Occurrence, parentControl.bitmapRecurrence);
						recurrentBitmaps.Add(RecurringItemType.Overriden, parentControl.bitmapRecurrence);
						recurrentBitmaps.Add(RecurringItemType.Recurring, parentControl.bitmapRecurrence);
						result.SetBindingImage("Type", recurrentBitmaps);
						result.DrawBackgroundWhenHighlighted = false;
						result.UseFixedWidth = true;
						break;
					case "Attachment":
						result.EditMode = EditModeType.ReadOnly;
						result.Image = parentControl.bitmapAttachment;
						result.DisplayMode = DataGridColumn.DisplayModeType.ImageOnly;
						result.HorizontalAlign = HorizontalAlignment.Center;
						result.ContentHorizontalAlign = HorizontalAlignment.Center;
						result.ContentVerticalAlign = VerticalAlignment.Center;
						result.SetBindingImage("HasAttachments", parentControl.bitmapAttachment);
						result.DrawBackgroundWhenHighlighted = false;
						result.UseFixedWidth = true;
						break;
					case "Reminder":
						result.EditMode = EditModeType.ReadOnly;
						result.Image = Properties.Resources.Reminder;
						result.DisplayMode = DataGridColumn.DisplayModeType.ImageOnly;
						result.HorizontalAlign = HorizontalAlignment.Center;
						result.ContentHorizontalAlign = HorizontalAlignment.Center;
						result.ContentVerticalAlign = VerticalAlignment.Center;
						result.SetBindingImage("HasReminder", Properties.Resources.Reminder);
						result.DrawBackgroundWhenHighlighted = false;
						result.UseFixedWidth = true;
						break;
					case "Flag":
						result.Image = parentControl.bitmapFlag;
						result.DisplayMode = DataGridColumn.DisplayModeType.ImageOnly;
						result.HorizontalAlign = HorizontalAlignment.Center;
						result.ContentHorizontalAlign = HorizontalAlignment.Center;
						result.ContentVerticalAlign = VerticalAlignment.Center;
						result.SetBindingImage("Flagged", parentControl.bitmapFlag, parentControl.bitmapFlagOff);
						result.DrawBackgroundWhenHighlighted = false;
						result.EditMode = EditModeType.Editable;
						result.UseFixedWidth = true;
						result.FixedWidth = 22;
						break;
					case "Category":
						// The category cell edits a many-to-many list: a detail grid with a colour
						// preview column and a display name column, bound to Categories, whose
						// rows come from OnNeedMasterDetailDataSource.
						List<DataGridColumn> columns = new List<DataGridColumn>();
						DataGridColumn c = new DataGridColumn("", 50);
						c.FixedWidth = 24;
						c.UseFixedWidth = true;
						c.EditMode = EditModeType.ReadOnly;
						c.SetBindingImage("ColorPresetPreview");
						columns.Add(c);
						c = new DataGridColumn("Category", 200);
						c.Binding = "DisplayName";
						columns.Add(c);
						result.EditMode = EditModeType.Editable;
						result.Binding = "Categories";
						result.SetMToNMasterDetailMode(columns, "");
						result.MasterDetailComboOwnerDraw = true;
						break;
					case "Folder":
						result.Binding = "Folder.DisplayName";
						result.EditMode = EditModeType.ReadOnly;
						break;
				}
				return result;
			}

			/// <summary>
			/// Names the boolean property the grid reads to pick the highlighted font; with the
			/// Strikeout style set in the constructor, this ties the struck-out look to
			/// IsCompleted.
			/// </summary>
			public override string GetFontSelectionBindingProperty()
			{
				return "IsCompleted";
			}
			/// <summary>
			/// Supplies text only for Account, Description and Created; other columns get an empty
			/// string here. For Description, "\r\n" is replaced before "\n" so "a\r\nb" becomes "a
			/// b"; the reverse order would leave a stray "\r".
			/// </summary>
			public override string GetCellText(int rowIndex, DataGridColumn column, TaskItem task)
			{
				switch (column.Name)
				{
					case "Account":
						return task.Account.Configuration.AccountName;
					case "Description":
						return task.Description.Replace("\r\n", " ").Replace("\n", " ");
					case "Created":
						// Fixed day-month-year pattern with 24-hour time and the invariant
						// culture, so this text does not follow the user's culture as the column's
						// DateTimeFormat does.
						return task.Created.ToString("dd-MM-yyyy HH:mm:ss", CultureInfo.InvariantCulture);
				}
				return String.Empty;
			}

			/// <summary>
			/// Column names without a case here, such as Icon and Status, sort by start date.
			/// </summary>
			public override MailClient.Storage.Query.SortField GetSortField(string columnName)
			{
				switch (columnName)
				{
					case "Start":
						return ScheduleSort.Start;
					case "Due":
						return ScheduleSort.End;
					case "Completed":
						return TaskSort.Completed;
					case "Description":
						return ScheduleSort.Description;
					case "Location":
						return ScheduleSort.Location;
					case "Summary":
						return ScheduleSort.Summary;
					case "Percent":
						return TaskSort.PercentComplete;
					case "Created":
						return ScheduleSort.Created;
					case "Account":
						return ScheduleSort.Account;
					case "Category":
						return TaskSort.Category;
					case "Reminder":
						return TaskSort.HasReminder;
					case "Attachment":
						return TaskSort.HasAttachments;
					case "Recurring":
						return ScheduleSort.Type;
					case "Flag":
						return ScheduleSort.Flagged;
					case "Folder":
						return ScheduleSort.Folder;
				}
				return ScheduleSort.Start;
			}

			public override void OnOpen(object sender, EventArgs e)
			{
				TaskItem t = parentControl.CurrentItem;
				if (t != null)
				{
					CommonOperations.ShowEditScheduleObjectDialog(t);
				}
			}

			/// <summary>
			/// Delete without Shift deletes and marks the key handled; Shift+Delete cuts,
			/// Ctrl+Insert copies, Shift+Insert pastes. The Delete test excludes Shift so
			/// Shift+Delete reaches the cut branch.
			/// </summary>
			public override void OnKeyDown(object sender, KeyEventArgs e)
			{
				if (e.KeyCode == Keys.Delete && !e.Shift)
				{
					parentControl.Delete();
					e.Handled = true;
				}
				else if (e.KeyCode == Keys.Space)
				{
					// Space toggles completion only when exactly one task is selected; the loop
					// exists just to take the first element of the enumerable.
					if (parentControl.SelectedItemsCount == 1)
					{
						foreach (TaskItem t in parentControl.SelectedItems)
						{
							t.IsCompleted = !t.IsCompleted;
							break;
						}
					}
				}
				else if (e.KeyCode == Keys.Insert && e.Control)
				{
					parentControl.CopyToClipboard();
				}
				else if (e.KeyCode == Keys.Insert && e.Shift)
				{
					parentControl.PasteFromClipboard();
				}
				else if (e.KeyCode == Keys.Delete && e.Shift)
				{
					parentControl.CutToClipboard();
				}
			}

			public override void OnNeedMasterDetailDataSource(object sender, DataGridNeedMasterDetailDataSourceEventArgs e)
			{
				if (e.Column.Name == "Category")
				{
					// Starts from the categories registered under the Calendar parent type, then
					// appends any category already on the focused task that is missing, so
					// assigned categories still appear as rows. With no focused task only the
					// registered categories are listed.
					List<ICategory> list = new List<ICategory>(CategoriesManager.Instance[CategoryParentTypes.Calendar]);
					ITask scheduleObject = this.parentControl.FocusedTask;
					if (scheduleObject != null)
					{
						foreach (ICategory category in scheduleObject.Categories)
						{
							if (!list.Contains(category))
							{
								list.Add(category);
							}
						}
					}
					BindableList<ICategory> abl = new BindableList<ICategory>(list);
					e.MasterDetailDataGrid.SetDataSource(abl);
				}
			}

			public override void OnSetPropertyError(object sender, MailClient.UI.Controls.ControlDataGrid.DataGridSetPropertyErrorHandlerEventArgs e)
			{
				// Shows the message of the inner exception, the error raised by the property
				// setter behind the grid cell.
				MessageBox.Show(e.Exception.InnerException.Message, Resources.UI.Forms.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			public override void BeginDrag(object sender, DataGridItemDragEventArgs e)
			{
				// The data object is built from the selection, and a read-only list of the same
				// tasks is also stored on it so drop targets can read the typed list.
				ScheduleDataObject scheduleDataObject = ScheduleDataObject.Create(parentControl.SelectedItems);
				scheduleDataObject.SetData(new List<TaskItem>(parentControl.SelectedItems).AsReadOnly());
				parentControl.DoDragDrop(scheduleDataObject, DragDropEffects.All);
			}
		}

		#endregion
		
		/// <summary>
		/// Creates a new instance of the control.
		/// </summary>
		public controlTasks() : base()
		{
			// Runs first so the menu fields exist before SetCategoryGroup at the end of the
			// constructor.
			InitializeComponent();

			Editable = true;
			ShowGrid = true;
			
			// Initialize highlighted items font style
			HighLightedFontStyle = FontStyle.Strikeout;
			bitmapFlag = Properties.Resources.flag;
			bitmapFlagOff = Properties.Resources.flag_gray;
			bitmapAttachment = Properties.Resources.attachment;
			bitmapRecurrence = Properties.Resources.Recurrence;
			// A screen graphics context is used only to measure each glyph; each check box is then
			// drawn at the origin of a bitmap of exactly that size.
			using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
			{
				Size check = CheckBoxRenderer.GetGlyphSize(g, CheckBoxState.CheckedNormal);
				bitmapCheck = new Bitmap(check.Width, check.Height);
				using (Graphics bg = Graphics.FromImage(bitmapCheck))
				{
					CheckBoxRenderer.DrawCheckBox(bg, new Point(0, 0), CheckBoxState.CheckedNormal);
				}
				Size checkOff = CheckBoxRenderer.GetGlyphSize(g, CheckBoxState.UncheckedNormal);
				bitmapCheckOff = new Bitmap(checkOff.Width, checkOff.Height);
				using (Graphics bg = Graphics.FromImage(bitmapCheckOff))
				{
					CheckBoxRenderer.DrawCheckBox(bg, new Point(0, 0), CheckBoxState.UncheckedNormal);
				}
			}
			
			// Initialize management interface
			this.columnDefaultConfig = ColumnDefaultConfig.TasksDefault;
			
			// Initialize specific behaviour object for this control
			behaviourHandler = new TaskItemBehaviour(this);
			
			// Skipped in the designer, where settings are not read. Row text colour follows the
			// primary category colour, switched by a setting that defaults to true.
			if (!UIUtils.DesignMode)
			{
				DataGrid.BindingFontColorSelectionProperty = "Categories.PrimaryCategoryColor";
				DataGrid.UseBindingFontColorSelection = Settings.Settings.Instance.GetBoolValue("UseCategoryColorsForLists",true);
			}
			// Makes this control the category owner of the categorize submenu, for the Task parent
			// type.
			menuItem_Context_Categorize.SetCategoryGroup(this, CategoryParentTypes.Task,true);
		}

		#region -- Public Methods --

		/// <summary>
		/// Uses the shared selection rule. The name is passed to the confirmation only when one
		/// task is deleted. Each task then gets a recurrence prompt: Occurrence queues the task
		/// itself, Recurrence queues its parent item, and Cancel ends the method before anything is
		/// removed.
		/// </summary>
		public void Delete()
		{
			List<TaskItem> toDelete;
			if (IsFocusedItemSelected == true)
				toDelete = new List<TaskItem>(SelectedItems);
			else
			{
				toDelete = new List<TaskItem>();
				if (CurrentItem != null)
					toDelete.Add(CurrentItem);
			}
			if (toDelete.Count > 0)
			{
				String name = null;
				if (toDelete.Count == 1)
				{
					name = toDelete[0].Summary;
				}
				if (UIUtils.AllowDelete(UIUtils.ItemTypes.Task, name) == false)
					return;
				
				Cursor.Current = Cursors.WaitCursor;
				
				List<TaskItem> delBothList = new List<TaskItem>();
				foreach (TaskItem item in toDelete)
				{
					DialogRecurrenceChoice promptResult = CommonOperations.PromptDeleteAction(item);
					switch (promptResult)
					{
						case DialogRecurrenceChoice.Ocurrence:
							delBothList.Add(item);
							break;
						case DialogRecurrenceChoice.Recurrence:
							delBothList.Add(item.ParentItem as TaskItem);
							break;
						case DialogRecurrenceChoice.Cancel:
							return;
					}
				}
				// One removal call after all prompts, so a Cancel on a later task also keeps the
				// earlier ones.
				Folder.TaskItems.RemoveRange(delBothList);
			}
			Cursor.Current = Cursors.Arrow;
		}

		/// <summary>
		/// Same selection rule as Delete; no preview opens when nothing is chosen.
		/// </summary>
		public void Print()
		{
			List<TaskItem> toPrint;
			if (IsFocusedItemSelected == true)
				toPrint = new List<TaskItem>(SelectedItems);
			else
			{
				toPrint = new List<TaskItem>();
				if (CurrentItem != null)
					toPrint.Add(CurrentItem);
			}
			if (toPrint.Count > 0)
			{
				FormTaskPrintPreview preview = new FormTaskPrintPreview();
				preview.Tasks = toPrint;
				preview.ShowDialog();
			}
		}

		/// <summary>
		/// With the focused row selected, flags every selected task unless all are already flagged,
		/// in which case all are cleared. E.g. three selected, two flagged: all three end up
		/// flagged; all three flagged: all cleared. Otherwise only the current task is toggled.
		/// </summary>
		public void FollowUp()
		{
			Cursor.Current = Cursors.WaitCursor;
			if (IsFocusedItemSelected == true)
			{
				bool allFlagged = true;
				foreach (TaskItem item in SelectedItems)
				{
					if (item.Flagged == false)
					{
						allFlagged = false;
						break;
					}
				}
				foreach (TaskItem item in SelectedItems)
				{
					item.Flagged = (allFlagged == false);
				}
			}
			else if (CurrentItem != null)
				CurrentItem.Flagged = !CurrentItem.Flagged;
			Cursor.Current = Cursors.Arrow;
		}

		#endregion
		
		/// <summary>
		/// An iterator, so the selection rule is applied when the caller enumerates, not when the
		/// property is read.
		/// </summary>
		public IEnumerable<ICategoriesItem> ActiveCategoriesItems
		{
			get
			{
				if (IsFocusedItemSelected)
				{
					foreach (var ev in SelectedItems) yield return ev;
				}
				else
				{
					if (CurrentItem != null) yield return CurrentItem;
				}
			}
		}

		/// <summary>
		/// All selected tasks, whether or not the focused row is among them.
		/// </summary>
		public IEnumerable<ICategoriesItem> SelectedCategoriesItems
		{
			get
			{
				foreach (var s in SelectedItems) yield return s;
			}
		}
		
		/// <summary>
		/// The grid's focused item as ITask, or null when nothing is focused or it is not a task.
		/// </summary>
		public ITask FocusedTask
		{
			get
			{
				ITask currentItem = DataGrid.FocusedItem as ITask;
				return currentItem;
			}
		}

		private void menuItem_Context_Open_Click(object sender, EventArgs e)
		{
			TaskItem task = CurrentItem;
			if (task != null)
			{
				CommonOperations.ShowEditScheduleObjectDialog(task);
			}
		}

		private void menuItem_Context_SaveAs_Click(object sender, EventArgs e)
		{
			// Saves one object when the focused row is outside the selection or exactly one task
			// is selected; only with more than one selected and the focused row among them are all
			// selected tasks saved together.
			if (IsFocusedItemSelected == false || SelectedItemsCount == 1)
			{
				IScheduleObject scheduleObject = CurrentItem;
				if (scheduleObject != null)
					CommonOperations.SaveAs(scheduleObject);
			}
			else if (SelectedItemsCount > 1)
				CommonOperations.SaveAs(SelectedItems);
		}

		#region -- Copy To / Move To --

		public void MoveToFolder()
		{
			MoveOrCopyToFolder(null, true);
		}

		public void CopyToFolder()
		{
			MoveOrCopyToFolder(null, false);
		}

		public void MoveToFolder(Folder targetFolder)
		{
			MoveOrCopyToFolder(targetFolder, true);
		}

		public void CopyToFolder(Folder targetFolder)
		{
			MoveOrCopyToFolder(targetFolder, false);
		}

		/// <summary>
		/// The current folder is read before the folder dialog opens. A null target opens a
		/// task-folder picker; cancelling it or choosing nothing leaves the tasks in place.
		/// </summary>
		private void MoveOrCopyToFolder(Folder targetFolder, bool move)
		{
			Folder currentFolder = Folder;

			List<TaskItem> toStore;
			if (IsFocusedItemSelected == true)
				toStore = new List<TaskItem>(SelectedItems);
			else
			{
				toStore = new List<TaskItem>();
				if (CurrentItem != null)
					toStore.Add(CurrentItem);
			}
			if (toStore.Count == 0)
				return;

			if (targetFolder == null)
			{
				using (formSelectFolder f = new formSelectFolder(null, FolderType.Task, false, false))
				{
					if (f.ShowDialog(this.TopLevelControl) == DialogResult.OK && f.SelectedFolder != null)
						targetFolder = f.SelectedFolder;
				}
			}
			if (targetFolder != null)
			{
				Cursor.Current = Cursors.WaitCursor;
				try
				{
					if (move == true)
					{
						currentFolder.TaskItems.MoveRange(toStore, targetFolder);
					}
					else
						currentFolder.TaskItems.CopyRange(toStore, targetFolder);
				}
				catch (MailExceptions.OperationException x)
				{
					MessageBox.Show(x.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Stop);
				}
				Cursor.Current = Cursors.Arrow;
			}
		}

		private void menuItem_Context_MoveToFolder_Click(object sender, EventArgs e)
		{
			MoveToFolder(null);
		}

		private void menuItem_Context_CopyToFolder_Click(object sender, EventArgs e)
		{
			CopyToFolder(null);
		}
		#endregion

		#region -- Copy To Clipboard / Paste From Clipboard --

		/// <summary>
		/// Copies only when something is selected; the flag false marks a copy, while
		/// CutToClipboard passes true for the same call.
		/// </summary>
		public void CopyToClipboard()
		{
			if (SelectedItemsCount > 0)
			{
				CommonOperations.CopyToClipboard(SelectedItems, false);
			}
		}

		public void PasteFromClipboard()
		{
			// Pastes into the displayed folder, which is the filtered clone set through Folder.
			CommonOperations.PasteFromClipboard<TaskItem>(Folder);
		}

		public void CutToClipboard()
		{
			if (SelectedItemsCount > 0)
			{
				CommonOperations.CopyToClipboard<TaskItem>(SelectedItems, true);
			}
		}

		#endregion

		private void menuItem_Context_Delete_Click(object sender, EventArgs e)
		{
			Delete();
		}

		private void menuItem_Context_ShowAsICalendar_Click(object sender, EventArgs e)
		{
			if (CurrentItem != null)
			{
				// Shows the iCalendar text of the current task only, even when several are
				// selected.
				formSource sf = formSource.CreateICalendarView(CurrentItem);
				sf.Show();
			}
		}

		private void menuItem_NoData_NewTask_Click(object sender, EventArgs e)
		{
            // The new-task command runs only when the control sits directly on the main form.
            if ((this.ParentForm is UI.Forms.formMain))
            {
                ((UI.Forms.formMain)this.ParentForm).ShowNewTask();
            }
		}

		private void menuItem_Context_Print_Click(object sender, EventArgs e)
		{
			Print();
		}

		private void controlTasks_DragEnter(object sender, DragEventArgs e)
		{
			// Only file drops are accepted, and always as a copy.
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				e.Effect = DragDropEffects.Copy;
			}
			else
			{
				e.Effect = DragDropEffects.None;
			}
		}

		private void controlTasks_DragDrop(object sender, DragEventArgs e)
		{
			string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
			if (files.Length > 0)
			{
				// Drop coordinates are screen based and are converted to client coordinates for
				// the hit test; a drop outside a task row does nothing.
				TaskItem c = DataGrid.GetItem(PointToClient(new System.Drawing.Point(e.X, e.Y))) as TaskItem;
				if (c != null)
				{
					String msg;
					// One file names the file in the prompt; several give just the count.
					if (files.Length == 1)
						msg = string.Format(Resources.UI.Controls_base.DoYouWantToAddFileAsAttachment, System.IO.Path.GetFileName(files[0]), c.Summary);
					else
						msg = string.Format(Resources.UI.Controls_base.DoYouWantToAddFilesAsAttachments, files.Length, c.Summary);

					if (MessageBox.Show(msg, Resources.UI.Controls_base.AddAttachment, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
					{
						foreach (string file in files)
						{
							// Each file becomes a local attachment named by its file name and
							// pointing at its full path, owned by the target task.
							c.Attachments.Add(new AttachmentComposer(AttachmentType.Local, Path.GetFileName(file), string.Empty, file,c));
						}
					}
				}
			}
		}

		private void menuStripContext_Opening(object sender, CancelEventArgs e)
		{
			// Recomputes the categorize submenu each time the menu opens, so it matches the
			// selection of that moment.
			menuItem_Context_Categorize.RefreshState();
		}
		
	}
}
