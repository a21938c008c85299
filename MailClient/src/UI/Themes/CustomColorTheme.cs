/*
 * Supplies a color theme: get-only properties grouped by UI area, plus a tool strip color table
 * and a renderer built on that table. The constructor fills each private Color field declared on
 * CustomColorTable with a pseudo-random opaque color through reflection. It then wraps the table
 * in a ToolStripProfessionalRenderer, so tool strips drawn with ToolStripRenderer use those
 * colors.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace MailClient.UI.Themes
{
    /// <summary>
    /// Each theme value is exposed only through a getter over a private, non-readonly field, so it
    /// can change only from inside this class.
    /// </summary>
    public class CustomColorTheme : IColorTheme
    {
        #region Theme colors properties

        #region GridPanel

        private Color gridHeaderStart;
        public Color GridHeaderStart { get{ return gridHeaderStart; }}

        private Color gridHeaderEnd;
        public Color GridHeaderEnd{get{return gridHeaderEnd;}}

        private Color gridHeaderFontColor;
        public Color GridHeaderFontColor{get{return gridHeaderFontColor;}}
                
        private Color gridBackground;
        public Color GridBackground { get{ return gridBackground; }}

        private Color gridOddItemBackground;
        public Color GridOddItemBackground { get { return gridOddItemBackground; } }      
           

        private Color gridSelectedItemBackgroundStart;
        public Color GridSelectedItemBackgroundStart {get{return gridSelectedItemBackgroundStart; }}

        private Color gridSelectedItemBackgroundEnd;
        public Color GridSelectedItemBackgroundEnd {get{return gridSelectedItemBackgroundEnd; }}

        private Color gridSelectedItemBackgroundInactiveStart;
        public Color GridSelectedItemBackgroundInactiveStart {get { return gridSelectedItemBackgroundInactiveStart; } }

        private Color gridSelectedItemBackgroundInactiveEnd;
        public Color GridSelectedItemBackgroundInactiveEnd {get { return gridSelectedItemBackgroundInactiveEnd; } }

        private Color gridFocusedItemRecangle;
        public Color GridFocusedItemRecangle {get { return gridFocusedItemRecangle; } }

        #endregion

        #region SidebarPanel        

        private Color sidebarHeaderStart;
        public Color SidebarHeaderStart { get{ return sidebarHeaderStart; }}

        private Color sidebarHeaderEnd;
        public Color SidebarHeaderEnd{get{return sidebarHeaderEnd;}}

        private Color sidebarBorder;
        public Color SidebarBorder{get { return sidebarBorder; }}

        private Color sidebarLightBorder;
        public Color SidebarLightBorder { get{ return sidebarLightBorder; }}

        private Color sidebarHeaderFontColorDark;
        public Color SidebarHeaderFontColorDark{get{ return sidebarHeaderFontColorDark;}}

        private Color sidebarHeaderFontColorLight;
        public Color SidebarHeaderFontColorLight{get{ return sidebarHeaderFontColorLight;}}
                
        private Color sidebarBackgroundStart;
        public Color SidebarBackgroundStart{get{return sidebarBackgroundStart;}}

        private Color sidebarBackgroundEnd;
        public Color SidebarBackgroundEnd { get { return sidebarBackgroundEnd; } }
        

        private Color sidebarGridBackground;
        public Color SidebarGridBackground{get{return sidebarGridBackground;}}

        private Color sidebarGridOddItemBackground;
        public Color SidebarGridOddItemBackground { get { return sidebarGridOddItemBackground; } }
        
        private Color sidebarGridSelectedItemBackgroundStart;
        public Color SidebarGridSelectedItemBackgroundStart{get{return sidebarGridSelectedItemBackgroundStart;}}

        private Color sidebarGridSelectedItemBackgroundEnd;
        public Color SidebarGridSelectedItemBackgroundEnd{get{return sidebarGridSelectedItemBackgroundEnd;}}

        private Color sidebarGridSelectedItemBackgroundInactiveStart;
        public Color SidebarGridSelectedItemBackgroundInactiveStart {get { return sidebarGridSelectedItemBackgroundInactiveStart; } }

        private Color sidebarGridSelectedItemBackgroundInactiveEnd;
        public Color SidebarGridSelectedItemBackgroundInactiveEnd {get { return sidebarGridSelectedItemBackgroundInactiveEnd; } }

        private Color sidebarGridFocusedItemRecangle;
        public Color SidebarGridFocusedItemRecangle {get { return sidebarGridFocusedItemRecangle; } }        

        private Color sidebarPopupFormBackgroundStart;
        public Color SidebarPopupFormBackgroundStart{get{ return sidebarPopupFormBackgroundStart;}}

        private Color sidebarPopupFormBackgroundEnd;
        public Color SidebarPopupFormBackgroundEnd{get{ return sidebarPopupFormBackgroundEnd;}}       

        private Color sidebarPopupFormBorder;
        public Color SidebarPopupFormBorder{get { return sidebarPopupFormBorder; }}

        private Color sidebarPopupFormForeground;
        public Color SidebarPopupFormForeground {get{ return sidebarPopupFormForeground; }}

        #endregion

        #region MainGridPanel

        private Color mainGridHeaderStart;
        public Color MainGridHeaderStart { get{ return mainGridHeaderStart; }}

        private Color mainGridHeaderEnd;
        public Color MainGridHeaderEnd{get{return mainGridHeaderEnd;}}

        private Color mainGridHeaderFontColor;
        public Color MainGridHeaderFontColor{get{ return mainGridHeaderFontColor; }}                    

        private Color mainGridBackground;
        public Color MainGridBackground { get{ return mainGridBackground; }}

        private Color mainGridOddItemBackground;
        public Color MainGridOddItemBackground { get { return mainGridOddItemBackground; } }

        private Color mainGridSelectedItemBackgroundStart;
        public Color MainGridSelectedItemBackgroundStart {get{return mainGridSelectedItemBackgroundStart;}}

        private Color mainGridSelectedItemBackgroundEnd;
        public Color MainGridSelectedItemBackgroundEnd {get{return mainGridSelectedItemBackgroundEnd; }}

        private Color mainGridSelectedItemBackgroundInactiveStart;
        public Color MainGridSelectedItemBackgroundInactiveStart {get { return mainGridSelectedItemBackgroundInactiveStart; } }

        private Color mainGridSelectedItemBackgroundInactiveEnd;
        public Color MainGridSelectedItemBackgroundInactiveEnd {get { return mainGridSelectedItemBackgroundInactiveEnd; } }

        private Color mainGridFocusedItemRecangle;
        public Color MainGridFocusedItemRecangle { get { return mainGridFocusedItemRecangle; } }

        #endregion

        #region LeftSpine
        
        private Color leftSpineHeaderStart;
        public Color LeftSpineHeaderStart{get{ return leftSpineHeaderStart; }}

        private Color leftSpineHeaderEnd;
        public Color LeftSpineHeaderEnd{get{ return leftSpineHeaderEnd; }}

        private Color leftSpineBorder;
        public Color LeftSpineBorder {get{ return leftSpineBorder;}}

        private Color leftSpineBorderLight;
        public Color LeftSpineBorderLight { get{ return leftSpineBorderLight; }}
       
        private Color leftSpineBackground;
        public Color LeftSpineBackground { get{ return leftSpineBackground; }}

        private Color leftSpineActiveHeaderFontColor;
        public Color LeftSpineActiveHeaderFontColor {get { return leftSpineActiveHeaderFontColor; }}

        private Color leftSpineInactiveHeaderFontColor;
        public Color LeftSpineInactiveHeaderFontColor {get { return leftSpineInactiveHeaderFontColor; }}

        private Color leftSpineHeaderFontLight;
        public Color LeftSpineHeaderFontLight { get{ return leftSpineHeaderFontLight; }}

        #endregion

        #region Widgets

        private Color widgetHeaderStart;
        public Color WidgetHeaderStart { get{return widgetHeaderStart; }}

        private Color widgetHeaderEnd;
        public Color WidgetHeaderEnd{get{ return widgetHeaderEnd; }}

        private Color widgetHeaderFontLight;
        public Color WidgetHeaderFontLight{get{ return widgetHeaderFontLight; }}

        private Color widgetHeaderFontDark;
        public Color WidgetHeaderFontDark { get{ return widgetHeaderFontDark; }}

        private Color widgetBackgroundStart;
        public Color WidgetBackgroundStart{get{ return widgetBackgroundStart; }}

        private Color widgetBackgroundEnd;
        public Color WidgetBackgroundEnd{get{ return widgetBackgroundEnd; }}

        private Color widgetBorder;
        public Color WidgetBorder { get{ return widgetBorder; }}

        private Color widgetsPanelBackground;
        public Color WidgetsPanelBackground { get{ return widgetsPanelBackground; }}

        #endregion

        #region Calendar

        private Color calendarHeaderStart;
        public Color CalendarHeaderStart{get{return calendarHeaderStart; }}

        private Color calendarHeaderEnd;
        public Color CalendarHeaderEnd{get{return calendarHeaderEnd; }}

        private Color calendarHeaderFontDark;
        public Color CalendarHeaderFontDark{get { return calendarHeaderFontDark; }  }

        private Color calendarHeaderFontLight;
        public Color CalendarHeaderFontLight { get{ return calendarHeaderFontLight; } }

        private Color calendarSubheaderBackground;
        public Color CalendarSubheaderBackground { get { return calendarSubheaderBackground; } }

        private Color calendarBackground;
        public Color CalendarBackground { get{ return calendarBackground; }}

        private Color calendarNonWorkingHoursBackground;
        public Color CalendarNonWorkingHoursBackground { get { return calendarNonWorkingHoursBackground; } }

        private Color calendarHoursBackground;
        public Color CalendarHoursBackground { get{ return calendarHoursBackground; }}

        private Color calendarHoursFontColor;
        public Color CalendarHoursFontColor { get{ return calendarHoursFontColor; }}

        private Color calendarActiveDayBackground;
        public Color CalendarActiveDayBackground { get{ return calendarActiveDayBackground; }}

        private Color calendarGridStrongLine;
        public Color CalendarGridStrongLine { get { return calendarGridStrongLine; } }

        private Color calendarGridLightLine;
        public Color CalendarGridLightLine { get { return calendarGridLightLine; } }

        private Color calendarGridDarkLine;
        public Color CalendarGridDarkLine { get { return calendarGridDarkLine; } }

        private Color calendarMonthViewDayHeaderFontColor;
        public Color CalendarMonthViewDayHeaderFontColor
        {
            get { return this.calendarMonthViewDayHeaderFontColor; }
        }

        private Color calendarMonthViewDayHeaderStart;
        public Color CalendarMonthViewDayHeaderStart
        {
            get { return this.calendarMonthViewDayHeaderStart; }
        }

        private Color calendarMonthViewDayHeaderEnd;
        public Color CalendarMonthViewDayHeaderEnd
        {
            get { return this.calendarMonthViewDayHeaderEnd; }
        }

        private Color calendarMonthViewTodayHeaderStart;
        public Color CalendarMonthViewTodayHeaderStart
        {
            get { return this.calendarMonthViewTodayHeaderStart; }
        }

        private Color calendarMonthViewTodayHeaderEnd;
        public Color CalendarMonthViewTodayHeaderEnd
        {
            get { return this.calendarMonthViewTodayHeaderEnd; }
        }

        private Color calendarMonthViewTodayBackground;
        public Color CalendarMonthViewTodayBackground
        {
            get { return this.calendarMonthViewTodayBackground; }
        }

        private Color calendarEvenMonthBackground;
        public Color CalendarEvenMonthBackground
        {
            get { return this.calendarEvenMonthBackground; }
        }

        private Color calendarHeaderBorder;
        public Color CalendarHeaderBorder { get{ return calendarHeaderBorder; }}

        private Color calendarCurrentTimeLine;
        public Color CalendarCurrentTimeLine { get{ return calendarCurrentTimeLine; }}

        private Color calendarNavigationBackground;
        public Color CalendarNavigationBackground { get { return this.calendarNavigationBackground; } }

        private Color calendarNavigationForeground;
        public Color CalendarNavigationForeground { get { return this.calendarNavigationForeground; } }

        #endregion

        #region BusinessCards

        private Color businessCardsHeaderStart;
        public Color BusinessCardsHeaderStart { get{ return businessCardsHeaderStart; }}

        private Color businessCardsHeaderEnd;
        public Color BusinessCardsHeaderEnd{get{return businessCardsHeaderEnd; }}

        private Color businessCardsBorder;
        public Color BusinessCardsBorder { get{ return businessCardsBorder; }}

        
        private Color businessCardsSelectedHeaderStart;
        public Color BusinessCardsSelectedHeaderStart { get{ return businessCardsSelectedHeaderStart; }}

        private Color businessCardsSelectedHeaderEnd;
        public Color BusinessCardsSelectedHeaderEnd{get{ return businessCardsSelectedHeaderEnd; }}

        private Color businessCardsSelectedBorder;
        public Color BusinessCardsSelectedBorder { get{ return businessCardsSelectedBorder; }}


        private Color businessCardsBackground;
        public Color BusinessCardsBackground { get{ return businessCardsBackground; }}

        private Color businessCardsCardBackground;
        public Color BusinessCardsCardBackground { get{ return businessCardsCardBackground; }}

        #endregion

        #region MailViewerPanel
                
        private Color mailHeaderBackground;
        public Color MailHeaderBackground { get{ return mailHeaderBackground; }}
        #endregion
        
        #region DialogForms/PopUpForms

        private Color formBackground;
        public Color FormBackground { get { return formBackground; } }

        private Color formForeground;
        public Color FormForeground { get { return formForeground; } }

        private Color mainFormBackground;
        public Color MainFormBackground { get { return mainFormBackground; } }

        private Color buttonBackground;
        public Color ButtonBackground { get { return buttonBackground; } }

        private Color border;
        public Color Border { get { return border; } }

        #endregion
        #endregion

        #region ToolStrip Fields
        /// <summary>
        /// The field initializer runs before the constructor body, so the reflection loop has an
        /// object to write into. The declared type is ProfessionalColorTable, but the object is a
        /// CustomColorTable, whose fields the constructor targets.
        /// </summary>
        private readonly ProfessionalColorTable customColorTable = new CustomColorTable();
        public ProfessionalColorTable ToolStripColors
        {
            get { return this.customColorTable; }
        }
        
        /// <summary>
        /// Assigned once in the constructor, after the table's colors are set.
        /// </summary>
        private readonly ToolStripProfessionalRenderer renderer;
        public ToolStripProfessionalRenderer ToolStripRenderer
        {
            get { return this.renderer; }
        }
        #endregion

        #region CustomColorTheme Constructor

        public CustomColorTheme()
        {
            // Reflection uses CustomColorTable itself. NonPublic with Instance also returns
            // protected or internal fields inherited from the base class, and the IsPrivate check
            // below skips those.
            var type = typeof(CustomColorTable);
            // The cast keeps only the low 32 bits of the tick count, and the result may be
            // negative, which Random accepts as a seed.
            var ticks = (int)DateTime.Now.Ticks;

            var fields = type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (var fieldInfo in fields)
            {
                if (fieldInfo.IsPrivate && fieldInfo.FieldType == typeof(Color))
                {
                    // A new generator per field, seeded with consecutive values, gives each field
                    // its own sequence. With a starting seed of 1000, the first Color field uses
                    // 1000 and the next uses 1001. Two themes built within the same tick value get
                    // identical colors.
                    var random = new Random(ticks);
                    // Next(255) returns 0 to 254, so each component stays below 255, and the
                    // three-argument FromArgb sets alpha to 255. Arguments are evaluated left to
                    // right, so red takes the first draw, green the second and blue the third.
                    fieldInfo.SetValue(customColorTable, Color.FromArgb(random.Next(255), random.Next(255), random.Next(255)));
                    ticks++;
                }
            }  

            // Built on the same table object, so the renderer draws with the colors just assigned.
            this.renderer = new ToolStripProfessionalRenderer(this.customColorTable);
        }
        #endregion
    }
}
