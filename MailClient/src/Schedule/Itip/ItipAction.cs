/*
 * Holds one iTIP action: its type and, optionally, the calendar user it concerns. Both values are
 * set only through the constructors and are exposed read-only.
 */
using System;

using MailClient.Mail;

namespace MailClient.Schedule.Itip
{
    public class ItipAction
    {

        #region Fields
        
        #endregion

        #region Properties
        /// <summary>
        /// action type
        /// </summary>
        public ItipActionType Type
        {
            get { return type; }
        }

        /// <summary>
        /// present possible when it type is delegate
        /// </summary>
        public MailAddress CalendarUser
        {
            get { return calendarUser; }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// CalendarUser stays null with this constructor.
        /// </summary>
        public ItipAction(ItipActionType type)
        {
            this.type = type;
        }

        /// <summary>
        /// Used when the action names a calendar user, such as a delegate.
        /// </summary>
        public ItipAction(ItipActionType type, MailAddress calendarUser)
        {
            this.type = type;
            this.calendarUser = calendarUser;
        }

        #endregion

        #region Methods

	    #endregion


        #region private fields
        /// <summary>
        /// Both fields are assigned only in the constructors, so an instance does not change after
        /// it is built.
        /// </summary>
        private ItipActionType type;
        private MailAddress calendarUser;
        #endregion
    }
}
