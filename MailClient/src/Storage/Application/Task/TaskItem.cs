/*
 * Represents a task held in the schedule repository, adding a completion date, a percent complete
 * value and a status to the behaviour of its schedule-item base. An item built with a parent item
 * and a recurrence id falls back to the parent's stored value whenever its own value is missing or
 * still at its default, so it shows the parent's state until it gets its own. Each setter writes
 * only when the value differs. It prepares the repository, changes the data object between
 * BeginUpdate and EndUpdate and passes the changed column name to UpdateField. GetKeyFromObject
 * supplies sort keys for task columns and leaves all other columns to the base class.
 */
namespace MailClient.Storage.Application.Task
{
    using System;
    using System.Security;
    using System.Security.Permissions;
    using MailClient.Storage.Data;
    using MailClient.Schedule.Task;
    using MailClient.Schedule.Recurrence;
    using MailClient.Subscriptions;
    using MailClient.Storage.Query;
    using MailClient.Attachments;
    using MailClient.Storage.Data.Providers.SQLite;
    using MailClient.TimeZone;
    using MailClient.Storage.Application.Schedule;
    using TimeZoneInfo = MailClient.TimeZone.TimeZoneInfo;
    using Folder = MailClient.Storage.Application.Folder;
    
    public class TaskItem : ScheduleItem<TaskItem>, ITask
    {
        #region constructors
        /// <summary>
        /// Creates the item for one recurrence of parentItem, which then supplies any task value
        /// this item has not set.
        /// </summary>
        internal TaskItem(TaskItem parentItem, DateTime recurrenceId, TimeZoneInfo recurrenceIdTimeZone)
            : base(parentItem, recurrenceId, recurrenceIdTimeZone) { }

        internal TaskItem(Folder folder, IScheduleRepositoryItem storageItem)
            : base(folder, storageItem) { }

        public TaskItem() { }


        /// <summary>
        /// Percent complete is clamped to 0..100 before it is stored, so 150 becomes 100 and -5
        /// becomes 0; the completion date and status are copied unchanged.
        /// </summary>
        public TaskItem(ITask task, string uniqueId, string versionId)
            : base(task, uniqueId, versionId)
        {
            dataObject.Completed = task.Completed;
            dataObject.PercentComplete = (byte)Math.Max(0, Math.Min(task.PercentComplete, 100));
            dataObject.Status = (int)task.Status;
        }

        public TaskItem(ITask task)
            : this(task, null, null) { }

        #endregion
        #region properties

        public DateTime Completed
        {
            get
            {
                // Zero and default values count as unset for a child item, so if the parent holds
                // a date, an item whose own date is still default(DateTime) reads the parent's
                // date.
                if (parentItem != null)
                {
                    if (dataObject == null || dataObject.Completed == default(DateTime))
                    {
                        return parentItem.dataObject.Completed;
                    }
                }

                return dataObject.Completed;
            }
            set
            {
                // The comparison uses the getter, so for a child item, setting the value it
                // already inherits from its parent writes nothing.
                if (Completed != value)
                {
                    // The repository is prepared before BeginUpdate so the update runs against it.
                    SetupRepository();

                    BeginUpdate();
                    dataObject.Completed = value;
                    // The string names the stored column to update, so it has to match that
                    // column's name.
                    UpdateField(this, new string[] { "completed" });
                    EndUpdate();
                }
            }
        }
        
        public int PercentComplete
        {
            get
            {
                if (parentItem != null)
                {
                    // A parent at 80 with a child at 0 reads 80, so a child cannot show 0 while
                    // its parent holds another value.
                    if (dataObject == null || dataObject.PercentComplete == 0)
                    {
                        return parentItem.dataObject.PercentComplete;
                    }
                }

                return dataObject.PercentComplete;
            }
            set
            {
                // The check uses the unclamped value, so setting 120 on a task already at 100
                // still runs an update that stores 100 again.
                if (PercentComplete != value)
                {
                    SetupRepository();

                    BeginUpdate();
                    dataObject.PercentComplete = (byte)Math.Max(0, Math.Min(100, value));
                    UpdateField(this, new string[] { "percentComplete" });
                    EndUpdate();
                }
            }
        }

        public TaskStatus Status
        {
            get
            {
                if (parentItem != null)
                {
                    if (dataObject == null || dataObject.Status == 0)
                    {
                        // The stored integer is cast back to TaskStatus unchecked, so any integer
                        // stored there comes back as a TaskStatus value.
                        return (TaskStatus)parentItem.dataObject.Status;
                    }
                }

                return (TaskStatus)dataObject.Status;
            }
            set
            {
                if (Status != value)
                {
                    SetupRepository();

                    BeginUpdate();
                    dataObject.Status = (int)value;
                    UpdateField(this, new string[] { "status" });
                    EndUpdate();
                }
            }
        }

        public bool IsCompleted
        {
            get { return Status == TaskStatus.Completed; }
            // Setting the state the task already has writes nothing.
            set
            {
                // Each assignment below goes through its own setter, so changing the completed
                // state can produce two separate updates, one for the status and one for the
                // percent.
                if (value && Status != TaskStatus.Completed)
                {
                    Status = TaskStatus.Completed;
                    PercentComplete = 100;
                }
                else if (!value && Status == TaskStatus.Completed)
                {
                    // Reopening a completed task sets the status to InProcess and the percent to
                    // 50.
                    Status = TaskStatus.InProcess;
                    PercentComplete = 50;
                }
            }
        }
        
        public override AttachmentsItemType AttachmentsItemType
        {
            get { return AttachmentsItemType.Task; }
        }

        public override MailClient.Categories.CategoryParentTypes CategoryParentType
        {
            get { return MailClient.Categories.CategoryParentTypes.Task; }
        }
        #endregion

        #region methods


        /// <summary>
        /// Returns the task's own value for the completion, percent, attachment, reminder and
        /// category sort fields, comparing each field by its Expression.
        /// </summary>
        public override IComparable GetKeyFromObject(SortField field)
        {
            if (field != null)
            {
                if (field.Expression.Equals(TaskSort.Completed.Expression))
                {
                    return Completed;
                }
                if (field.Expression.Equals(TaskSort.PercentComplete.Expression))
                {
                    return PercentComplete;
                }
                if (field.Expression.Equals(TaskSort.HasAttachments.Expression))
                {
                    return HasAttachments;
                }
                if (field.Expression.Equals(TaskSort.HasReminder.Expression))
                {
                    return HasReminder;
                }
                if (field.Expression.Equals(TaskSort.Category.Expression))
                {
                    // Categories are turned into one comparable key by the category sort helper
                    // instead of being compared directly.
                    return Storage.Application.Categories.CategorySort.GetCategorySortKey(Categories);
                }
            }

            // A null field, or one matching none of the task columns, is handled by the base
            // class.
            return base.GetKeyFromObject(field);
        }

        #endregion
    }
}
