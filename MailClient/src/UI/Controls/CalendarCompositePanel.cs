/*
 * Builds a month selector above a list of event folders in a horizontal split container that fills
 * the panel. The constructor creates and docks all three controls once, and the read-only
 * properties always return those same instances.
 */
using System.Windows.Forms;

namespace MailClient.UI.Controls
{
    /// <summary>
    /// The calendar section of the left spine: the month selector above the calendars, split so
    /// the user can give either more room.
    /// </summary>
    public class CalendarCompositePanel : UserControl
    {
        private readonly SplitContainerEx splitContainer;
        private readonly ControlDateSelector dateSelector;
        private readonly controlEventFolders eventFolders;

        public CalendarCompositePanel()
        {
            dateSelector = new ControlDateSelector { Name = "dateSelector", Dock = DockStyle.Fill };
            eventFolders = new controlEventFolders { Name = "eventFolders", Dock = DockStyle.Fill };
            // Horizontal orientation stacks the two panels, so Panel1 with the date selector sits
            // above Panel2 and the splitter moves up and down.
            splitContainer = new SplitContainerEx { Name = "splitContainer", Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            splitContainer.Panel1.Controls.Add(dateSelector);
            splitContainer.Panel2.Controls.Add(eventFolders);
            Controls.Add(splitContainer);
            Name = "CalendarCompositePanel";
        }

        public controlEventFolders EventFolders { get { return eventFolders; } }

        public ControlDateSelector DateSelector { get { return dateSelector; } }

        public SplitContainerEx SplitContainer { get { return splitContainer; } }
    }
}
