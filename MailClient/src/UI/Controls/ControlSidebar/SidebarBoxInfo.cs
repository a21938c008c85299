using System;
using System.Drawing;

namespace MailClient.UI.Controls.ControlSidebar
{
    /// <summary>
    /// What the sidebar shows of a kind of box: its caption and picture, and whether the user
    /// left it minimized.
    /// </summary>
    public class SidebarBoxInfo
    {
        private readonly Type boxType;
        private readonly string name;
        private readonly Image image;
        private readonly bool isMinimized;

        public SidebarBoxInfo(Type boxType, string name, Image image, bool isMinimized)
        {
            this.boxType = boxType;
            this.name = name;
            this.image = image;
            this.isMinimized = isMinimized;
        }

        public Type BoxType
        {
            get { return boxType; }
        }

        public string Name
        {
            get { return name; }
        }

        public Image Image
        {
            get { return image; }
        }

        public bool IsMinimized
        {
            get { return isMinimized; }
        }
    }
}
