/*
 * Wraps an Outlook task from the interop library so importer code can read and change it without
 * handling the COM object directly. Every property and method casts the wrapped object to the
 * _TaskItem interface and forwards the call unchanged; the base class holds that object. Changes
 * made through the setters stay on the item until Save is called, and GetRecurrencePattern returns
 * its result in a further wrapper.
 */
using System;
using Microsoft.Office.Interop.Outlook;

namespace MailClient.Importers.Outlook.ComWrappers
{
    /// <summary>
    /// Hands the interop item to the base class; every member reads it back through ComObject.
    /// </summary>
    internal class TaskItem : AutoReleaseComObject<Microsoft.Office.Interop.Outlook.TaskItem>
    {
        public TaskItem(Microsoft.Office.Interop.Outlook.TaskItem taskItem)
            : base(taskItem)
        {
        }

        /// <summary>
        /// Each property reads or writes the live COM item on every access; nothing is cached in
        /// the wrapper.
        /// </summary>
        public int ActualWork
        {
            get
            {
                return ((_TaskItem)ComObject).ActualWork;
            }
            set
            {
                ((_TaskItem)ComObject).ActualWork = value;
            }
        }

        /// <summary>
        /// Read-only; the value comes straight from Outlook on each access.
        /// </summary>
        public bool AutoResolvedWinner
        {
            get
            {
                return ((_TaskItem)ComObject).AutoResolvedWinner;
            }
        }

        public string BillingInformation
        {
            get
            {
                return ((_TaskItem)ComObject).BillingInformation;
            }
            set
            {
                ((_TaskItem)ComObject).BillingInformation = value;
            }
        }

        public string Body
        {
            get
            {
                return ((_TaskItem)ComObject).Body;
            }
            set
            {
                ((_TaskItem)ComObject).Body = value;
            }
        }

        public string CardData
        {
            get
            {
                return ((_TaskItem)ComObject).CardData;
            }
            set
            {
                ((_TaskItem)ComObject).CardData = value;
            }
        }

        public string Categories
        {
            get
            {
                return ((_TaskItem)ComObject).Categories;
            }
            set
            {
                ((_TaskItem)ComObject).Categories = value;
            }
        }

        /// <summary>
        /// Read-only; reports the Outlook object class of the wrapped item.
        /// </summary>
        public OlObjectClass Class
        {
            get
            {
                return ((_TaskItem)ComObject).Class;
            }
        }

        public string Companies
        {
            get
            {
                return ((_TaskItem)ComObject).Companies;
            }
            set
            {
                ((_TaskItem)ComObject).Companies = value;
            }
        }

        public bool Complete
        {
            get
            {
                return ((_TaskItem)ComObject).Complete;
            }
            set
            {
                ((_TaskItem)ComObject).Complete = value;
            }
        }

        /// <summary>
        /// The conversation properties are exposed read-only.
        /// </summary>
        public string ConversationIndex
        {
            get
            {
                return ((_TaskItem)ComObject).ConversationIndex;
            }
        }

        public string ConversationTopic
        {
            get
            {
                return ((_TaskItem)ComObject).ConversationTopic;
            }
        }

        /// <summary>
        /// CreationTime is read-only here, while DateCompleted, DueDate and Start below can also be
        /// set.
        /// </summary>
        public DateTime CreationTime
        {
            get
            {
                return ((_TaskItem)ComObject).CreationTime;
            }
        }

        public DateTime DateCompleted
        {
            get
            {
                return ((_TaskItem)ComObject).DateCompleted;
            }
            set
            {
                ((_TaskItem)ComObject).DateCompleted = value;
            }
        }

        public DateTime DueDate
        {
            get
            {
                return ((_TaskItem)ComObject).DueDate;
            }
            set
            {
                ((_TaskItem)ComObject).DueDate = value;
            }
        }

        public int PercentComplete
        {
            get
            {
                return ((_TaskItem)ComObject).PercentComplete;
            }
            set
            {
                ((_TaskItem)ComObject).PercentComplete = value;
            }
        }

        /// <summary>
        /// Exposes the interop StartDate under the name Start; both get and set go to StartDate.
        /// </summary>
        public DateTime Start
        {
            get
            {
                return ((_TaskItem)ComObject).StartDate;
            }
            set
            {
                ((_TaskItem)ComObject).StartDate = value;
            }
        }

        /// <summary>
        /// Read-only; recurrence is changed through GetRecurrencePattern or ClearRecurrencePattern.
        /// </summary>
        public bool IsRecurring
        {
            get
            {
                return ((_TaskItem)ComObject).IsRecurring;
            }
        }

        public string Subject
        {
            get
            {
                return ((_TaskItem)ComObject).Subject;
            }
            set
            {
                ((_TaskItem)ComObject).Subject = value;
            }
        }

        public OlTaskStatus Status
        {
            get
            {
                return ((_TaskItem)ComObject).Status;
            }
            set
            {
                ((_TaskItem)ComObject).Status = value;
            }
        }

        public void ClearRecurrencePattern()
        {
            ((_TaskItem)ComObject).ClearRecurrencePattern();
        }

        /// <summary>
        /// Removes the task from Outlook itself, not just this wrapper.
        /// </summary>
        public void Delete()
        {
            ((_TaskItem)ComObject).Delete();
        }

        /// <summary>
        /// modal is typed object, as the interop call takes it, and forwarded unchanged.
        /// </summary>
        public void Display(object modal)
        {
            ((_TaskItem)ComObject).Display(modal);
        }

        /// <summary>
        /// Each call creates a new RecurrencePattern wrapper around the pattern Outlook returns.
        /// </summary>
        public RecurrencePattern GetRecurrencePattern()
        {
            return new RecurrencePattern(((_TaskItem)ComObject).GetRecurrencePattern());
        }

        public void PrintOut()
        {
            ((_TaskItem)ComObject).PrintOut();
        }

        /// <summary>
        /// Writes changes made through the setters back to the Outlook store.
        /// </summary>
        public void Save()
        {
            ((_TaskItem)ComObject).Save();
        }

        /// <summary>
        /// path and type are forwarded unchanged; type is an object so any save-format value the
        /// interop call accepts can be passed.
        /// </summary>
        public void SaveAs(string path, object type)
        {
            ((_TaskItem)ComObject).SaveAs(path, type);
        }

        public void ShowCategoriesDialog()
        {
            ((_TaskItem)ComObject).ShowCategoriesDialog();
        }
    }
}
