using System;
using System.Drawing;

namespace MailClient.UI.Controls.ControlSidebar
{
    /// <summary>
    /// Maps sidebar box types to a display name and icon, and stores each type's layout in
    /// application settings under keys made from the type name plus a suffix. Reads and writes use
    /// the same key for each value, so saved values round-trip.
    /// </summary>
    public static class SidebarManager
    {
        /// <summary>
        /// Returns an instance of the SidebarBoxInfo class filled with proper name, icon and visibility settings.
        /// </summary>
        /// <param name="boxType">Type of the sidebar box.</param>
        /// <returns>Populated SidebarBox class instance.</returns>
        public static SidebarBoxInfo GetInfoForSidebarBox(Type boxType)
        {
            // Types not matched below keep an empty name and a null image.
            string name = "";
            Image boxImage = null;

            if (boxType == typeof(ControlSidebarBoxContacts))
            {
                name = Resources.UI.Controls.ControlSidebar_base.Contacts;
                boxImage = MailClient.Properties.Resources.group;
            }
            else if (boxType == typeof(ControlSidebarBoxContactDetails))
            {
                name = Resources.UI.Controls.ControlSidebar_base.ContactDetails;
                boxImage = MailClient.Properties.Resources.user;
            }
            else if (boxType == typeof(ControlSidebarBoxCommunicationHistory))
            {
                name = Resources.UI.Controls.ControlSidebar_base.CommunicationHistory;
                boxImage = MailClient.Properties.Resources.clock_edit;
            }
            else if (boxType == typeof(ControlSidebarBoxAttachmentHistory))
            {
                name = Resources.UI.Controls.ControlSidebar_base.AttachmentHistory;
                boxImage = MailClient.Properties.Resources.clock_link;
            }

            // Reads the same "_visible" key that SaveMinimizedInfo writes and passes it on as the
            // minimized flag; the value is false if it was never saved.
            bool isMinimized = Settings.Settings.Instance.GetBoolValue(boxType.Name + "_visible", false);

            return new SidebarBoxInfo(boxType, name, boxImage, isMinimized);
        }

        public static void SaveMinimizedInfo(Type boxType, bool isMinimized)
        {
            Settings.Settings.Instance.SetBoolValue(boxType.Name + "_visible", isMinimized);
        }

        public static void SaveInfoForBox(ControlSidebarBox box)
        {
            // Keys use the runtime type name, so each box subclass gets its own settings.
            string typeName = box.GetType().Name;

            Settings.Settings.Instance.SetBoolValue(typeName + "_fixedHeight", box.FixedHeight);
            Settings.Settings.Instance.SetIntValue(typeName + "_preferredHeight", box.PreferredHeight);
        }

        public static void ApplySettingsToBox(ControlSidebarBox box)
        {
            string typeName = box.GetType().Name;
            // The box's current values serve as defaults, so a box with nothing saved keeps them
            // unchanged.
            box.FixedHeight = Settings.Settings.Instance.GetBoolValue(typeName + "_fixedHeight", box.FixedHeight);
            box.PreferredHeight = Settings.Settings.Instance.GetIntValue(typeName + "_preferredHeight", box.PreferredHeight);
        }
    }
}
