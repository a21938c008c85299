using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using MailClient.Schedule;
using MailClient.Schedule.Itip;
using MailClient.Schedule.Recurrence;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Event;
using MailClient.Storage.Application.Task;
using MailClient.UI.Forms;
using MailClient.UI.Schedule.Recurrence;

namespace MailClient.UI.Schedule
{
    /// <summary>
    /// What the calendar and the task list do alike with events and tasks: save them as
    /// iCalendar files, the clipboard, the delete prompt for recurring items, the edit windows
    /// and the question before an invitation or its update is sent.
    /// </summary>
    public static class CommonOperations
    {
        public static void SaveAs(IScheduleObject item)
        {
            ItemFileOperations.SaveAs(item, fileName, content);
        }

        /// <summary>
        /// Saves the items as .ics files into a folder the user picks.
        /// </summary>
        public static void SaveAs<TItem>(IEnumerable<TItem> items) where TItem : IScheduleObject
        {
            ItemFileOperations.SaveAs(items, fileName, content);
        }

        public static void CopyToClipboard<TItem>(IEnumerable<TItem> items, bool cut) where TItem : IScheduleObject
        {
            ItemFileOperations.CopyToClipboard(items, cut, content);
        }

        /// <summary>
        /// Pastes items copied in this program into the folder as copies; cut items are moved
        /// there, once.
        /// </summary>
        public static void PasteFromClipboard<TItem>(Folder targetFolder) where TItem : IScheduleObject
        {
            ItemFileOperations.ClipboardItems<TItem> clipboardItems = ItemFileOperations.GetClipboardItems<TItem>();
            if (clipboardItems == null || clipboardItems.Items.Count == 0)
            {
                return;
            }

            // Items are copied or moved by the folder that holds them.
            Dictionary<Folder, List<TItem>> bySource = new Dictionary<Folder, List<TItem>>();
            foreach (TItem item in clipboardItems.Items)
            {
                Folder source = ((dynamic)item).Folder;
                List<TItem> group;
                if (!bySource.TryGetValue(source, out group))
                {
                    group = new List<TItem>();
                    bySource.Add(source, group);
                }
                group.Add(item);
            }
            foreach (KeyValuePair<Folder, List<TItem>> pair in bySource)
            {
                if (clipboardItems.Cut)
                {
                    pair.Key.GetItems<TItem>().MoveRange(pair.Value, targetFolder);
                }
                else
                {
                    pair.Key.GetItems<TItem>().CopyRange(pair.Value, targetFolder);
                }
            }
            if (clipboardItems.Cut)
            {
                Clipboard.Clear();
            }
        }

        /// <summary>
        /// Pastes as above onto a day: each pasted item (the copy, or the cut item itself) keeps
        /// its time of day and length and starts on that day. A series keeps the days of its rule.
        /// </summary>
        public static void PasteFromClipboard<TItem>(Folder targetFolder, DateTime date) where TItem : IScheduleObject
        {
            ItemFileOperations.ClipboardItems<TItem> clipboardItems = ItemFileOperations.GetClipboardItems<TItem>();
            if (clipboardItems == null || clipboardItems.Items.Count == 0)
            {
                return;
            }

            HashSet<TItem> before = new HashSet<TItem>(targetFolder.GetItems<TItem>());
            PasteFromClipboard<TItem>(targetFolder);
            foreach (TItem item in clipboardItems.Cut ? clipboardItems.Items : new List<TItem>(targetFolder.GetItems<TItem>()).FindAll(i => !before.Contains(i)))
            {
                if (item.Type != RecurringItemType.Recurring)
                {
                    DateTime start = date.Date + item.StartLocal.TimeOfDay;
                    ((dynamic)item).SetStartAndEndLocal(start, start + (item.EndLocal - item.StartLocal));
                }
            }
        }

        private static string fileName<TItem>(TItem item) where TItem : IScheduleObject
        {
            return item.Summary + ".ics";
        }

        private static byte[] content<TItem>(TItem item) where TItem : IScheduleObject
        {
            return Encoding.UTF8.GetBytes(item.Calendar.Compose());
        }

        /// <summary>
        /// For an occurrence of a recurring item, asks whether to delete only it or the whole
        /// series; other items are deleted as they are.
        /// </summary>
        public static DialogRecurrenceChoice PromptDeleteAction(IScheduleObject item)
        {
            IRecurringItem recurring = item as IRecurringItem;
            if (recurring == null || (recurring.Type != RecurringItemType.Occurrence && recurring.Type != RecurringItemType.Overriden))
            {
                return DialogRecurrenceChoice.Ocurrence;
            }

            TaskDialog.TaskDialog dialog = new TaskDialog.TaskDialog();
            dialog.WindowTitle = Resources.UI_base.DeleteConfirmation;
            dialog.MainInstruction = String.Format(Resources.UI_base.DeleteRecurring0, item.Summary);
            dialog.MainIcon = MessageBoxIcon.Question;
            dialog.Buttons = new TaskDialog.TaskDialogButton[]
            {
                new TaskDialog.TaskDialogButton(100, Resources.UI_base.DeleteThisOccurence),
                new TaskDialog.TaskDialogButton(101, Resources.UI_base.DeleteTheSeries)
            };
            dialog.CommonButtons = TaskDialog.TaskDialogCommonButtons.Cancel;

            switch (dialog.Show(Form.ActiveForm))
            {
                case 100:
                    return DialogRecurrenceChoice.Ocurrence;
                case 101:
                    return DialogRecurrenceChoice.Recurrence;
                default:
                    return DialogRecurrenceChoice.Cancel;
            }
        }

        /// <summary>
        /// Opens the item in its edit window: an event in the event window, a task in the task
        /// window.
        /// </summary>
        public static void ShowEditScheduleObjectDialog(IScheduleObject item)
        {
            if (item is EventItem)
            {
                formEvent.ShowEventForm((EventItem)item);
            }
            else if (item is TaskItem)
            {
                formTask.ShowTaskForm((TaskItem)item);
            }
        }

        /// <summary>
        /// Asks whether the scheduling message the change of the item calls for (an invitation,
        /// an update, a reply, a cancellation) is to be sent.
        /// </summary>
        public static bool ShowImipActionChoiceDialog(IScheduleObject item, ItipAction action)
        {
            string recipient = action.CalendarUser == null ? String.Empty : " (" + action.CalendarUser + ")";
            string question = String.Format("{0}{1}: {2}?", action.Type, recipient, item.Summary);
            return MessageBox.Show(Form.ActiveForm, question, Application.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }
    }
}
