/*
 * Holds the state of one icon in a sidebar box header: normal and selected images, tooltip text,
 * click action, bounds, and selected and hover flags. Every property is plain get/set storage with
 * no checks or behaviour.
 */
using System.Drawing;

namespace MailClient.UI.Controls.ControlSidebar {
	public class SidebarBoxHeaderIconInfo {

		#region Private fields

		Image image;
		string toolTip;
		Image selectedImage;
		bool isSelected;
		bool mouseOver;
		HeaderIconClickAction clickAction;
		Rectangle bounds;

		#endregion

		#region Public properties

		public Rectangle Bounds {
			get { return bounds; }
			set { bounds = value; }
		}

		public Image Image {
			get { return image; }
			set { image = value; }
		}

		public Image SelectedImage {
			get { return selectedImage; }
			set { selectedImage = value; }
		}

		public bool IsSelected {
			get { return isSelected;}
			set { isSelected = value; }
		}

		public string ToolTipText {
			get { return toolTip; }
			set { toolTip = value; }
		}

		public HeaderIconClickAction ClickAction {
			get { return clickAction; }
			set { clickAction = value; }
		}

		public bool MouseOver {
			get { return mouseOver; }
			set { mouseOver = value; }
		}

		#endregion

		#region Constructors

		/// <summary>
		/// The shorter constructors chain to the full one with a null selected image and not
		/// selected. Bounds and MouseOver keep their defaults until set.
		/// </summary>
		public SidebarBoxHeaderIconInfo( string toolTipText, Image image, HeaderIconClickAction action )
			: this( toolTipText, image, null, false, action )
		{}

		public SidebarBoxHeaderIconInfo( string toolTipText, Image image, Image selectedImage, HeaderIconClickAction action )
			: this( toolTipText, image, selectedImage, false, action )
		{}

		public SidebarBoxHeaderIconInfo( string toolTipText, Image image, Image selectedImage, bool selected, HeaderIconClickAction action ) {
			this.image = image;
			this.toolTip = toolTipText;
			this.selectedImage = selectedImage;
			this.isSelected = selected;
			this.clickAction = action;
		}

		#endregion
	}
}
