/*
 * Closes the generic item-list control over task items and their collection as a non-generic type,
 * adding no behaviour.
 */
using MailClient.Storage.Application.Task;
using MailClient.Storage.Application.Task.Databinding;
using System.Windows.Forms;

namespace MailClient.UI.Controls
{
    public class controlTasksNonGenericParent : controlItemList<TaskItem, TaskItemCollection>
    {
        public controlTasksNonGenericParent()
        {
        }
    }
}
