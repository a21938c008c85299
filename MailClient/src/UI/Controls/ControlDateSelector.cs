using System.Windows.Forms;

namespace MailClient.UI.Controls
{
    /// <summary>
    /// The month calendar of the left spine's calendar pane, for picking the day the calendar
    /// shows.
    /// </summary>
    public class ControlDateSelector : MonthCalendar
    {
    }
}
