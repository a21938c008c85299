/*
 * Event argument types for the control sidebar. One reports whether a box's details were shown or
 * hidden. The other carries the ControlSidebarBox that was shown, and its box can be replaced
 * after construction.
 */
using System;

namespace MailClient.UI.Controls.ControlSidebar
{
    public class SidebarDetailsVisibleChangeEventArgs: EventArgs
    {
        /// <summary>
        /// The two possible directions of a details visibility change.
        /// </summary>
        public enum DetailsVisibleChange
        {
            DetailsShow,
            DetailsHide
        }

        private DetailsVisibleChange change;

        public DetailsVisibleChange Change
        {
            get { return change; }
        }

        public SidebarDetailsVisibleChangeEventArgs(DetailsVisibleChange change)
        {
            this.change = change;
        }
    }

    public class SidebarBoxShownEventArgs: EventArgs
    {
        private ControlSidebarBox sidebarBox;
        public ControlSidebarBox SidebarBox
        {
            get { return sidebarBox; }
            set { sidebarBox = value; }
        }

        public SidebarBoxShownEventArgs(ControlSidebarBox box)
        {
            sidebarBox = box;
        }
    }
}
