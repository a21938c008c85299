using System.Drawing;
using System.Windows.Forms;
using MailClient.UI.Actions;

namespace MailClient.UI.Themes
{
	/// <summary>
	/// Implements the IColorTheme interface of the default Windows color theme.
	/// </summary>
	public partial class SystemColorTheme : IColorTheme
	{
		/// <summary>
		/// Used only for mixing (see below).
		/// </summary>
		private ProfessionalColorTable colorTable = new ProfessionalColorTable();

		/// <summary>
		/// Used only for mixing (see below).
		/// </summary>
		private ToolStripProfessionalRenderer renderer = new ToolStripProfessionalRenderer();

		/// <summary>
		/// The light sidebar header text is the midpoint of the two header gradient colors, so it
		/// follows the system palette.
		/// </summary>
		private Color sidebarHeaderFontColorLight = ColorMixer.MixHalf(
			SystemColors.ControlLightLight, SystemColors.ControlLight);
		/// <summary>
		/// The popup form, calendar and widget colors are fixed RGB values. They do not follow the
		/// system palette.
		/// </summary>
		private Color sidebarPopupFormBorder = Color.FromArgb(197, 231, 246);
		private Color sidebarPopupFormBackgroundStart = Color.FromArgb(246, 250, 255);
		private Color sidebarPopupFormBackgroundEnd = Color.FromArgb(208, 232, 255);
		private Color sidebarPopupFormForeground = Color.FromArgb(48, 51, 81);

		private Color sidebarGridOddItemBackground = Color.FromArgb(246, 246, 246);

		private Color calendarGridStrongLine = Color.FromArgb(194, 194, 194);
		private Color calendarBackground = Color.FromArgb(247, 247, 247);
		private Color calendarHoursBackground = Color.FromArgb(220, 220, 220);
		private Color calendarHeaderStart = Color.FromArgb(221, 221, 221);
		private Color calendarHeaderEnd = Color.FromArgb(191, 191, 191);
		private Color calendarActiveDayBackground = Color.FromArgb(235, 242, 247);
		private Color calendarHeaderBorder = Color.FromArgb(155, 155, 155);
		private Color calendarGridLightLine = Color.FromArgb(214, 214, 214);
		private Color calendarGridDarkLine = Color.FromArgb(166, 163, 157);
		private Color calendarHoursFontColor = Color.FromArgb(102, 102, 102);
		private Color calendarNonWorkingHoursBackground = Color.FromArgb(254, 254, 254);
		private Color calendarHeaderFontLight = Color.FromArgb(221, 221, 221);
		private Color calendarNavigationBackground = Color.FromArgb(247, 247, 247);
		private Color calendarMonthViewDayHeaderStart = Color.FromArgb(254, 254, 254);
		private Color calendarMonthViewDayHeaderEnd = Color.FromArgb(238, 238, 238);
		private Color calendarMonthViewTodayHeaderStart = Color.FromArgb(235, 243, 248);
		private Color calendarMonthViewTodayHeaderEnd = Color.FromArgb(228, 236, 241);
		private Color calendarMonthViewTodayBackground = Color.FromArgb(242, 244, 235);

		private Color businessCardsSelectedBorder = Color.FromArgb(120, 120, 120);

		/// <summary>
		/// Uses the same mix as the sidebar header text, so both light header texts match.
		/// </summary>
		private Color leftSpineHeaderFontLight = ColorMixer.MixHalf(
			SystemColors.ControlLightLight, SystemColors.ControlLight);

		private Color widgetBackgroundEnd = Color.FromArgb(233, 234, 235);

		#region IColorTheme Members

		#region Grid

		/// <summary>
		/// Modifies the grid's background.
		/// </summary>
		public Color GridBackground { get { return SystemColors.Window; } }

		#endregion

		#region Sidebar

		/// <summary>
		/// Modifies the sidebar header's background.
		/// </summary>
		public Color SidebarHeaderStart { get { return SystemColors.ControlLightLight; } }

		/// <summary>
		/// Modifies the sidebar header's background.
		/// </summary>
		public Color SidebarHeaderEnd { get { return SystemColors.ControlLight; } }

		/// <summary>
		/// Modifies the sidebar header's border.
		/// </summary>
		public Color SidebarBorder { get { return SystemColors.ControlDark; } }

		/// <summary>
		/// Modifies the border of the buttons in the sidebar header.
		/// </summary>
		public Color SidebarLightBorder { get { return SystemColors.ControlLightLight; } }

		/// <summary>
		/// Modifies the sidebar header's foreground.
		/// </summary>
		public Color SidebarHeaderFontColorDark { get { return SystemColors.ControlText; } }

		/// <summary>
		/// Modifies the sidebar header's foreground.
		/// </summary>
		public Color SidebarHeaderFontColorLight { get { return this.sidebarHeaderFontColorLight; } }

		/// <summary>
		/// Modifies the background of the sidebar content.
		/// </summary>

		public Color SidebarBackgroundStart { get { return Color.White; } }

		/// <summary>
		/// Modifies the background of the sidebar content.
		/// </summary>
		public Color SidebarBackgroundEnd { get { return Color.FromArgb(233, 234, 235); } }

		/// <summary>
		/// Modifies the sidebar grid's background.
		/// </summary>
		public Color SidebarGridBackground { get { return SystemColors.Window; } }

		/// <summary>
		/// Modifies the background of the odd rows in the sidebar grid.
		/// </summary>
		public Color SidebarGridOddItemBackground { get { return this.sidebarGridOddItemBackground; } }

		/// <summary>
		/// Modifies the background of the selected rows in the sidebar grid.
		/// (When they're selected and the grid has the focus.)
		/// </summary>
		public Color SidebarGridSelectedItemBackgroundInactiveStart
		{
			// Both the start and end return Control, so this gradient is drawn as one flat color.
			get { return SystemColors.Control; }
		}

		/// <summary>
		/// Modifies the background of the selected rows in the sidebar grid.
		/// (When they're selected and the grid has the focus.)
		/// </summary>
		public Color SidebarGridSelectedItemBackgroundInactiveEnd
		{
			// Must match the start color; otherwise the inactive selection shows a gradient.
			get { return SystemColors.Control; }
		}

		/// <summary>
		/// Modifies the sidebar folder popup form's background.
		/// </summary>
		public Color SidebarPopupFormBackgroundStart
		{
			// Fixed pale blue colors, unlike the system colors used elsewhere in the sidebar.
			get { return this.sidebarPopupFormBackgroundStart; }
		}

		/// <summary>
		/// Modifies the sidebar folder popup form's background.
		/// </summary>
		public Color SidebarPopupFormBackgroundEnd
		{
			get { return this.sidebarPopupFormBackgroundEnd; }
		}

		/// <summary>
		/// Modifies the sidebar folder popup form's border.
		/// </summary>
		public Color SidebarPopupFormBorder
		{
			get { return this.sidebarPopupFormBorder; }
		}

		/// <summary>
		/// Modifies the sidebar folder popup form's text.
		/// </summary>
		public Color SidebarPopupFormForeground
		{
			get { return this.sidebarPopupFormForeground; }
		}

		#endregion

		#region Main grid

		/// <summary>
		/// Modifies the main grid's background.
		/// </summary>
		public Color MainGridBackground { get { return SystemColors.Window; } }

		/// <summary>
		/// Modifies the background of the odd rows' in the main grid.
		/// </summary>
		public Color MainGridOddItemBackground { get { return SystemColors.Window; } }

		#endregion

		#region Left spine

		/// <summary>
		/// Modifies the left spine header's background.
		/// </summary>
		public Color LeftSpineHeaderStart { get { return SystemColors.ControlLightLight; } }

		/// <summary>
		/// Modifies the left spine header's background.
		/// </summary>
		public Color LeftSpineHeaderEnd { get { return SystemColors.ControlLight; } }

		/// <summary>
		/// Modifies the left spine's border.
		/// </summary>
		public Color LeftSpineBorder { get { return SystemColors.ControlDark; } }

		/// <summary>
		/// Modifies the border of the buttons on the left spine.
		/// </summary>
		public Color LeftSpineBorderLight { get { return SystemColors.ControlLightLight; } }

		/// <summary>
		/// Modifies the left spine's and the accordions' background.
		/// </summary>
		public Color LeftSpineBackground { get { return SystemColors.Window; } }

		/// <summary>
		/// Modifies the left spine headers' and the active accordion's foreground.
		/// </summary>
		public Color LeftSpineActiveHeaderFontColor { get { return SystemColors.ControlText; } }

		/// <summary>
		/// Modifies the inactive left spine headers' foreground.
		/// </summary>
		public Color LeftSpineInactiveHeaderFontColor { get { return SystemColors.ControlDarkDark; } }

		/// <summary>
		/// Modifies the left spine header's background.
		/// </summary>
		public Color LeftSpineHeaderFontLight { get { return this.leftSpineHeaderFontLight; } }

		#endregion

		#region Widgets

		/// <summary>
		/// Modifies the widget heders' background.
		/// </summary>
		public Color WidgetHeaderStart { get { return SystemColors.ControlLightLight; } }

		/// <summary>
		/// Modifies the widget heders' background.
		/// </summary>
		public Color WidgetHeaderEnd { get { return SystemColors.ControlLight; } }

		/// <summary>
		/// Modifies the widget heders' dark foreground.
		/// </summary>
		public Color WidgetHeaderFontDark { get { return SystemColors.ControlText; } }

		/// <summary>
		/// Modifies the widget heders' light foreground.
		/// </summary>
		public Color WidgetHeaderFontLight { get { return SystemColors.ControlLightLight; } }

		/// <summary>
		/// Modifies the widgets' background.
		/// </summary>
		public Color WidgetBackgroundStart
		{
			// Together with the end color (233, 234, 235), this gives the same white-to-grey
			// gradient as the sidebar content background.
			get { return Color.White; }
		}

		/// <summary>
		/// Modifies the widgets' background.
		/// </summary>
		public Color WidgetBackgroundEnd
		{
			// Same RGB value as SidebarBackgroundEnd. Change both together to keep the panels
			// matching.
			get { return this.widgetBackgroundEnd; }
		}

		/// <summary>
		/// Modifies the widgets' border.
		/// </summary>
		public Color WidgetBorder { get { return SystemColors.ControlDark; } }

		/// <summary>
		/// Modifies the background of the container the widgets are placed into.
		/// </summary>
		public Color WidgetsPanelBackground { get { return SystemColors.ControlLight; } }

		#endregion

		#region Calendar

		/// <summary>
		/// Modifies the gradient background of the calendar's header.
		/// </summary>
		public Color CalendarHeaderStart { get { return this.calendarHeaderStart; } }

		/// <summary>
		/// Modifies the gradient background of the calendar's header.
		/// </summary>
		public Color CalendarHeaderEnd { get { return this.calendarHeaderEnd; } }

		/// <summary>
		/// Modifies the dark foreground of the calendar's header.
		/// </summary>
		public Color CalendarHeaderFontDark { get { return Color.Black; } }

		/// <summary>
		/// Modifies the light foreground of the calendar's header.
		/// </summary>
		public Color CalendarHeaderFontLight { get { return this.calendarHeaderFontLight; } }

		/// <summary>
		/// Modifies the calendar area background.
		/// </summary>
		public Color CalendarBackground { get { return this.calendarBackground; } }

		/// <summary>
		/// Modifies the background of the time periods defined as non-working hours.
		/// </summary>
		public Color CalendarNonWorkingHoursBackground { get { return this.calendarNonWorkingHoursBackground; } }

		/// <summary>
		/// Modifies the background of the time slots in the hours column.
		/// </summary>
		public Color CalendarHoursBackground { get { return this.calendarHoursBackground; } }

		/// <summary>
		/// Modifies the foreground of the time slots in the hours column.
		/// </summary>
		public Color CalendarHoursFontColor { get { return this.calendarHoursFontColor; } }

		/// <summary>
		/// Modifies the background of the day slots, in which there is no event.
		/// </summary>
		public Color CalendarActiveDayBackground { get { return this.calendarActiveDayBackground; } }

		/// <summary>
		/// Modifies the strong (e.g. the hour separator at 12:00) vertical separator and the outline of a business card.
		/// </summary>
		public Color CalendarGridStrongLine { get { return this.calendarGridStrongLine; } }

		/// <summary>
		/// Modifies the light separating lines.:
		/// </summary>      
		public Color CalendarGridLightLine { get { return this.calendarGridLightLine; } }

		/// <summary>
		/// Modifies the dark separation line color in the calendar (between the hours and the days)
		/// </summary>
		public Color CalendarGridDarkLine { get { return this.calendarGridDarkLine; } }

		/// <summary>
		/// Modifies the foreground of the rectangles displaying the day numbering in the month view.
		/// </summary>
		public Color CalendarMonthViewDayHeaderFontColor { get { return Color.Black; } }

		/// <summary>
		/// Modifies the gradient header color in the month view, for all days that are not today.
		/// </summary>
		public Color CalendarMonthViewDayHeaderStart { get { return this.calendarMonthViewDayHeaderStart; } }

		/// <summary>
		/// Modifies the gradient header color in the month view, for all days that are not today.
		/// </summary>
		public Color CalendarMonthViewDayHeaderEnd { get { return this.calendarMonthViewDayHeaderEnd; } }

		/// <summary>
		/// Modifies the gradient background of the today day-slot headers in the month view.
		/// </summary>
		public Color CalendarMonthViewTodayHeaderStart { get { return this.calendarMonthViewTodayHeaderStart; } }

		/// <summary>
		/// Modifies the gradient background of the today day-slot headers in the month view.
		/// </summary>
		public Color CalendarMonthViewTodayHeaderEnd { get { return this.calendarMonthViewTodayHeaderEnd; } }

		/// <summary>
		/// Modifies the background of the day slots (body) if the day is today.
		/// </summary>
		public Color CalendarMonthViewTodayBackground { get { return this.calendarMonthViewTodayBackground; } }

		/// <summary>
		/// Modifies the background of the calendar's left sidebar (which contains the view buttons in the day views).
		/// </summary>
		public Color CalendarSubheaderBackground { get { return Color.White; } }

		/// <summary>
		/// Modifies the border color of the sidebar buttons in the calendar.
		/// </summary>
		public Color CalendarHeaderBorder { get { return this.calendarHeaderBorder; } }

		/// <summary>
		/// Modifies the color of "the line" indicating the current time. (Only when it's visible.)
		/// </summary>
		public Color CalendarCurrentTimeLine { get { return Color.OrangeRed; } }

		/// <summary>
		/// Modifies the calendar's navigation buttons' background.
		/// </summary>
		public Color CalendarNavigationBackground { get { return this.calendarNavigationBackground; } }

		/// <summary>
		/// Modifies the calendar's navigation buttons' foreground.
		/// </summary>
		public Color CalendarNavigationForeground { get { return SystemColors.ControlText; } }

		/// <summary>
		/// Modifies the background of the small calendar's even months.
		/// </summary>
		public Color CalendarEvenMonthBackground { get { return Color.White; } }

		#endregion

		#region Business cards (business card view)

		/// <summary>
		/// Modifies the gradient start color of a regular business card's header.
		/// </summary>
		public Color BusinessCardsHeaderStart { get { return SystemColors.ControlLightLight; } }

		/// <summary>
		/// Modifies the gradient end color of a regular business card's header.
		/// </summary>
		public Color BusinessCardsHeaderEnd { get { return SystemColors.ControlLight; } }

		/// <summary>
		/// Modifies the color of a regular business card's outline.
		/// </summary>
		public Color BusinessCardsBorder { get { return Color.DarkGray; } }

		/// <summary>
		/// Modifies the gradient start color of a selected business card's header.
		/// </summary>
		public Color BusinessCardsSelectedHeaderStart { get { return SystemColors.ControlLight; } }

		/// <summary>
		/// Modifies the gradient end color of a selected business card's header.
		/// </summary>            
		public Color BusinessCardsSelectedHeaderEnd { get { return SystemColors.ControlDark; } }

		/// <summary>
		/// Modifies the color of a selected business card's outline.
		/// </summary>
		public Color BusinessCardsSelectedBorder { get { return this.businessCardsSelectedBorder; } }

		/// <summary>
		/// Modifies the color of the background of the business cards' container panel.
		/// </summary>
		public Color BusinessCardsBackground { get { return SystemColors.ControlLightLight; } }

		/// <summary>
		/// Modifies the color of the business cards' background.
		/// </summary>
		public Color BusinessCardsCardBackground { get { return SystemColors.ControlLightLight; } }

		#endregion

		#region Miscellaneous

		/// <summary>
		/// Modifies the background of the mail header panel.
		/// </summary>
		public Color MailHeaderBackground
		{
			// Taken from the professional renderer colors rather than SystemColors, so it follows
			// the tool strip look.
			get { return ProfessionalColors.ToolStripContentPanelGradientEnd; }
		}

		/// <summary>
		/// Modifies the background of a form (e.g. in the options).
		/// </summary>
		public Color FormBackground { get { return SystemColors.Control; } }

		/// <summary>
		/// Paired with FormBackground so that form text contrasts with the Control background.
		/// </summary>
		public Color FormForeground { get { return SystemColors.ControlText; } }

		/// <summary>
		/// Modifies the main form's background.
		/// </summary>
		public Color MainFormBackground { get { return ProfessionalColors.ToolStripContentPanelGradientEnd; } }

		/// <summary>
		/// Modifies the background of an ordinary button.
		/// </summary>
		public Color ButtonBackground { get { return SystemColors.Control; } }

		#endregion

		#region Mixing

		/// <summary>
		/// Gets a ProfessionalColorTable that corresponds to the theme.
		/// </summary>
		public ProfessionalColorTable ToolStripColors { get { return this.colorTable; } }

		/// <summary>
		/// Gets a ToolStripProfessionalRenderer that corresponds to the theme.
		/// </summary>
		public ToolStripProfessionalRenderer ToolStripRenderer { get { return this.renderer; } }

		#endregion

		#endregion Members
	}
}
