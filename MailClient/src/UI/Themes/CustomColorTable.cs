/*
 * Supplies toolstrip colors to Windows Forms painting by overriding color properties of
 * ProfessionalColorTable. Each override is a getter that returns one matching private field. A
 * renderer given this table, such as ToolStripProfessionalRenderer, reads these properties while
 * painting menus, toolbars and status strips. The fields are the class's only state, and no code
 * in the class assigns them. Any color property not overridden here keeps the value the base table
 * returns.
 */
using System.CodeDom.Compiler;
using System.Drawing;
using System.Drawing.Design;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Windows.Forms;
namespace MailClient.UI.Themes
{
	/// <summary>
	/// Because this derives from ProfessionalColorTable, it can be passed anywhere that table type
	/// is expected. Only the properties overridden below change what a renderer draws.
	/// </summary>
	public class CustomColorTable : ProfessionalColorTable
	{
		/// <summary>
		/// Button colors come in three states: checked, pressed and selected. Each state has a
		/// three-stop gradient (begin, middle, end) plus a highlight and a highlight border. Only
		/// the pressed and selected states also carry a plain border field.
		/// </summary>
		private Color buttonCheckedGradientBegin;

		private Color buttonCheckedGradientEnd;

		private Color buttonCheckedGradientMiddle;

		private Color buttonCheckedHighlight;

		private Color buttonCheckedHighlightBorder;

		private Color buttonPressedBorder;

		private Color buttonPressedGradientBegin;

		private Color buttonPressedGradientEnd;

		private Color buttonPressedGradientMiddle;

		private Color buttonPressedHighlight;

		private Color buttonPressedHighlightBorder;

		private Color buttonSelectedBorder;

		private Color buttonSelectedGradientBegin;

		private Color buttonSelectedGradientEnd;

		private Color buttonSelectedGradientMiddle;

		private Color buttonSelectedHighlight;

		private Color buttonSelectedHighlightBorder;

		/// <summary>
		/// The dark and light grip tones are kept as two separate fields. Changing one does not
		/// adjust the other.
		/// </summary>
		private Color gripDark;

		private Color gripLight;

		/// <summary>
		/// These are the background colors behind an item's check mark, one for each of the normal,
		/// pressed and selected states.
		/// </summary>
		private Color checkBackground;

		private Color checkPressedBackground;

		private Color checkSelectedBackground;

		/// <summary>
		/// The image margin has a three-stop gradient, and the "revealed" variant has its own
		/// separate three stops. Setting one set of three leaves the other untouched.
		/// </summary>
		private Color imageMarginGradientBegin;

		private Color imageMarginGradientEnd;

		private Color imageMarginGradientMiddle;

		private Color imageMarginRevealedGradientBegin;

		private Color imageMarginRevealedGradientEnd;

		private Color imageMarginRevealedGradientMiddle;

		/// <summary>
		/// The pressed menu item uses a three-stop gradient. The selected menu item has only begin
		/// and end stops, plus a separate flat menuItemSelected color.
		/// </summary>
		private Color menuBorder;

		private Color menuItemBorder;

		private Color menuItemPressedGradientBegin;

		private Color menuItemPressedGradientEnd;

		private Color menuItemPressedGradientMiddle;

		private Color menuItemSelected;

		private Color menuItemSelectedGradientBegin;

		private Color menuItemSelectedGradientEnd;

		/// <summary>
		/// Most strip-wide gradients have only begin and end stops. Among the fields below, only
		/// the overflow button and the main tool strip gradient add a middle stop.
		/// </summary>
		private Color menuStripGradientBegin;

		private Color menuStripGradientEnd;

		private Color overflowButtonGradientBegin;

		private Color overflowButtonGradientEnd;

		private Color overflowButtonGradientMiddle;

		private Color raftingContainerGradientBegin;

		private Color raftingContainerGradientEnd;

		/// <summary>
		/// The separator is described by a dark and a light tone, held as two independent fields.
		/// </summary>
		private Color separatorDark;

		private Color separatorLight;

		private Color statusStripGradientBegin;

		private Color statusStripGradientEnd;

		private Color toolStripBorder;

		private Color toolStripContentPanelGradientBegin;

		private Color toolStripContentPanelGradientEnd;

		/// <summary>
		/// The drop-down background is a single flat color with no gradient stops. The
		/// content-panel and panel gradients around it each have two stops.
		/// </summary>
		private Color toolStripDropDownBackground;

		private Color toolStripGradientBegin;

		private Color toolStripGradientEnd;

		private Color toolStripGradientMiddle;

		private Color toolStripPanelGradientBegin;

		private Color toolStripPanelGradientEnd;

		/// <summary>
		/// From here on, every override returns its field directly, with no computation or
		/// fallback. A caller always gets the field's current value at the moment of the read. Each
		/// field pairs with the property of the same name in PascalCase.
		/// </summary>
		public override Color ButtonCheckedGradientBegin
		{
			get
			{
				return this.buttonCheckedGradientBegin;
			}
		}

		public override Color ButtonCheckedGradientEnd
		{
			get
			{
				return this.buttonCheckedGradientEnd;
			}
		}

		public override Color ButtonCheckedGradientMiddle
		{
			get
			{
				return this.buttonCheckedGradientMiddle;
			}
		}

		public override Color ButtonCheckedHighlight
		{
			get
			{
				return this.buttonCheckedHighlight;
			}
		}

		public override Color ButtonCheckedHighlightBorder
		{
			get
			{
				return this.buttonCheckedHighlightBorder;
			}
		}

		public override Color ButtonPressedBorder
		{
			get
			{
				return this.buttonPressedBorder;
			}
		}

		public override Color ButtonPressedGradientBegin
		{
			get
			{
				return this.buttonPressedGradientBegin;
			}
		}

		public override Color ButtonPressedGradientEnd
		{
			get
			{
				return this.buttonPressedGradientEnd;
			}
		}

		public override Color ButtonPressedGradientMiddle
		{
			get
			{
				return this.buttonPressedGradientMiddle;
			}
		}

		public override Color ButtonPressedHighlight
		{
			get
			{
				return this.buttonPressedHighlight;
			}
		}

		public override Color ButtonPressedHighlightBorder
		{
			get
			{
				return this.buttonPressedHighlightBorder;
			}
		}

		public override Color ButtonSelectedBorder
		{
			get
			{
				return this.buttonSelectedBorder;
			}
		}

		public override Color ButtonSelectedGradientBegin
		{
			get
			{
				return this.buttonSelectedGradientBegin;
			}
		}

		public override Color ButtonSelectedGradientEnd
		{
			get
			{
				return this.buttonSelectedGradientEnd;
			}
		}

		public override Color ButtonSelectedGradientMiddle
		{
			get
			{
				return this.buttonSelectedGradientMiddle;
			}
		}

		public override Color ButtonSelectedHighlight
		{
			get
			{
				return this.buttonSelectedHighlight;
			}
		}

		public override Color ButtonSelectedHighlightBorder
		{
			get
			{
				return this.buttonSelectedHighlightBorder;
			}
		}

		/// <summary>
		/// The grip getters return two plain tones, not a gradient.
		/// </summary>
		public override Color GripDark
		{
			get
			{
				return this.gripDark;
			}
		}

		public override Color GripLight
		{
			get
			{
				return this.gripLight;
			}
		}

		public override Color CheckBackground
		{
			get
			{
				return this.checkBackground;
			}
		}

		public override Color CheckPressedBackground
		{
			get
			{
				return this.checkPressedBackground;
			}
		}

		public override Color CheckSelectedBackground
		{
			get
			{
				return this.checkSelectedBackground;
			}
		}

		/// <summary>
		/// The three ImageMargin getters and the three ImageMarginRevealed getters read six
		/// distinct fields. Editing one set does not affect the other.
		/// </summary>
		public override Color ImageMarginGradientBegin
		{
			get
			{
				return this.imageMarginGradientBegin;
			}
		}

		public override Color ImageMarginGradientEnd
		{
			get
			{
				return this.imageMarginGradientEnd;
			}
		}

		public override Color ImageMarginGradientMiddle
		{
			get
			{
				return this.imageMarginGradientMiddle;
			}
		}

		public override Color ImageMarginRevealedGradientBegin
		{
			get
			{
				return this.imageMarginRevealedGradientBegin;
			}
		}

		public override Color ImageMarginRevealedGradientEnd
		{
			get
			{
				return this.imageMarginRevealedGradientEnd;
			}
		}

		public override Color ImageMarginRevealedGradientMiddle
		{
			get
			{
				return this.imageMarginRevealedGradientMiddle;
			}
		}

		public override Color MenuBorder
		{
			get
			{
				return this.menuBorder;
			}
		}

		public override Color MenuItemBorder
		{
			get
			{
				return this.menuItemBorder;
			}
		}

		public override Color MenuItemPressedGradientBegin
		{
			get
			{
				return this.menuItemPressedGradientBegin;
			}
		}

		public override Color MenuItemPressedGradientEnd
		{
			get
			{
				return this.menuItemPressedGradientEnd;
			}
		}

		public override Color MenuItemPressedGradientMiddle
		{
			get
			{
				return this.menuItemPressedGradientMiddle;
			}
		}

		/// <summary>
		/// MenuItemSelected returns a single color. It sits beside the two-stop
		/// MenuItemSelectedGradient pair, which has no middle value.
		/// </summary>
		public override Color MenuItemSelected
		{
			get
			{
				return this.menuItemSelected;
			}
		}

		public override Color MenuItemSelectedGradientBegin
		{
			get
			{
				return this.menuItemSelectedGradientBegin;
			}
		}

		public override Color MenuItemSelectedGradientEnd
		{
			get
			{
				return this.menuItemSelectedGradientEnd;
			}
		}

		public override Color MenuStripGradientBegin
		{
			get
			{
				return this.menuStripGradientBegin;
			}
		}

		public override Color MenuStripGradientEnd
		{
			get
			{
				return this.menuStripGradientEnd;
			}
		}

		/// <summary>
		/// The overflow button is one of only two strip-level elements here that expose a middle
		/// stop.
		/// </summary>
		public override Color OverflowButtonGradientBegin
		{
			get
			{
				return this.overflowButtonGradientBegin;
			}
		}

		public override Color OverflowButtonGradientEnd
		{
			get
			{
				return this.overflowButtonGradientEnd;
			}
		}

		public override Color OverflowButtonGradientMiddle
		{
			get
			{
				return this.overflowButtonGradientMiddle;
			}
		}

		/// <summary>
		/// The rafting container gradient has only begin and end values, so no middle stop is ever
		/// returned for it.
		/// </summary>
		public override Color RaftingContainerGradientBegin
		{
			get
			{
				return this.raftingContainerGradientBegin;
			}
		}

		public override Color RaftingContainerGradientEnd
		{
			get
			{
				return this.raftingContainerGradientEnd;
			}
		}

		public override Color SeparatorDark
		{
			get
			{
				return this.separatorDark;
			}
		}

		public override Color SeparatorLight
		{
			get
			{
				return this.separatorLight;
			}
		}

		public override Color StatusStripGradientBegin
		{
			get
			{
				return this.statusStripGradientBegin;
			}
		}

		public override Color StatusStripGradientEnd
		{
			get
			{
				return this.statusStripGradientEnd;
			}
		}

		public override Color ToolStripBorder
		{
			get
			{
				return this.toolStripBorder;
			}
		}

		public override Color ToolStripContentPanelGradientBegin
		{
			get
			{
				return this.toolStripContentPanelGradientBegin;
			}
		}

		public override Color ToolStripContentPanelGradientEnd
		{
			get
			{
				return this.toolStripContentPanelGradientEnd;
			}
		}

		/// <summary>
		/// ToolStripDropDownBackground is a flat color rather than a gradient. It is returned
		/// exactly as stored.
		/// </summary>
		public override Color ToolStripDropDownBackground
		{
			get
			{
				return this.toolStripDropDownBackground;
			}
		}

		public override Color ToolStripGradientBegin
		{
			get
			{
				return this.toolStripGradientBegin;
			}
		}

		public override Color ToolStripGradientEnd
		{
			get
			{
				return this.toolStripGradientEnd;
			}
		}

		public override Color ToolStripGradientMiddle
		{
			get
			{
				return this.toolStripGradientMiddle;
			}
		}

		public override Color ToolStripPanelGradientBegin
		{
			get
			{
				return this.toolStripPanelGradientBegin;
			}
		}

		/// <summary>
		/// This last override closes the set; any ProfessionalColorTable property not overridden in
		/// this class still returns the base class's color.
		/// </summary>
		public override Color ToolStripPanelGradientEnd
		{
			get
			{
				return this.toolStripPanelGradientEnd;
			}
		}
	}
}
