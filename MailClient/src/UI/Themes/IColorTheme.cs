/*
 * Lists the colours one theme supplies as read-only properties, grouped by the area they paint:
 * the sidebar and its pop-up form, the left spine, the calendar views and the business cards. A
 * tool strip colour table closes the list. The interface has getters only, so code reading a theme
 * cannot change it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace MailClient.UI.Themes
{
    /// <summary>
    /// The colours of the interface that controls read from ThemeManager.Instance.ActiveTheme.
    /// Start and End pairs give the two ends of a gradient.
    /// </summary>
    public interface IColorTheme
    {
        /// <summary>
        /// Sidebar colours, including the border, background and foreground of its pop-up form.
        /// </summary>
        Color SidebarHeaderStart { get; }
        Color SidebarHeaderEnd { get; }
        Color SidebarHeaderFontColorDark { get; }
        Color SidebarBorder { get; }
        Color SidebarPopupFormBackgroundStart { get; }
        Color SidebarPopupFormBackgroundEnd { get; }
        Color SidebarPopupFormBorder { get; }
        Color SidebarPopupFormForeground { get; }

        /// <summary>
        /// Left spine header colours are split into active and inactive font colours, so a header's
        /// font can change with its state while its gradient stays the same.
        /// </summary>
        Color LeftSpineHeaderStart { get; }
        Color LeftSpineHeaderEnd { get; }
        Color LeftSpineBorder { get; }
        Color LeftSpineBorderLight { get; }
        Color LeftSpineBackground { get; }
        Color LeftSpineActiveHeaderFontColor { get; }
        Color LeftSpineInactiveHeaderFontColor { get; }
        Color LeftSpineHeaderFontLight { get; }

        /// <summary>
        /// Calendar colours cover the day and month views, with grid lines in three strengths
        /// (strong, light and dark).
        /// </summary>
        Color CalendarHeaderStart { get; }
        Color CalendarHeaderEnd { get; }
        Color CalendarHeaderFontDark { get; }
        Color CalendarBackground { get; }
        Color CalendarNonWorkingHoursBackground { get; }
        Color CalendarHoursBackground { get; }
        Color CalendarHoursFontColor { get; }
        Color CalendarActiveDayBackground { get; }
        Color CalendarGridStrongLine { get; }
        Color CalendarGridLightLine { get; }
        Color CalendarGridDarkLine { get; }
        Color CalendarMonthViewDayHeaderFontColor { get; }
        Color CalendarMonthViewDayHeaderStart { get; }
        Color CalendarMonthViewDayHeaderEnd { get; }
        Color CalendarMonthViewTodayHeaderStart { get; }
        Color CalendarMonthViewTodayHeaderEnd { get; }
        Color CalendarMonthViewTodayBackground { get; }
        Color CalendarSubheaderBackground { get; }
        Color CalendarHeaderBorder { get; }
        Color CalendarCurrentTimeLine { get; }
        Color CalendarEvenMonthBackground { get; }
        Color CalendarNavigationBackground { get; }
        Color CalendarNavigationForeground { get; }

        /// <summary>
        /// Business card colours come as a normal set and a selected set, each with a header
        /// gradient and a border.
        /// </summary>
        Color BusinessCardsHeaderStart { get; }
        Color BusinessCardsHeaderEnd { get; }
        Color BusinessCardsBorder { get; }
        Color BusinessCardsSelectedHeaderStart { get; }
        Color BusinessCardsSelectedHeaderEnd { get; }
        Color BusinessCardsSelectedBorder { get; }
        Color BusinessCardsCardBackground { get; }

        /// <summary>
        /// A ProfessionalColorTable can be handed to a ToolStripProfessionalRenderer, so tool
        /// strips take their theme from this one object.
        /// </summary>
        ProfessionalColorTable ToolStripColors { get; }
    }
}
