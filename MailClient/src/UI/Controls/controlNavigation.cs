using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using MailClient.UI.Themes;
using MailClient.Styles;
using MailClient.UI.Forms;
using MailClient.Utils;

namespace MailClient.UI.Controls
{
	/// <summary>
	/// Zobrazuje v horní části stránky, kde se nacházejí tlačítka pro přechoz dopředu / dozadu
	/// známé jako "navigace", takže tudíš tu máme komponentu "Navigační panel".
	/// </summary>
	public partial class controlNavigation : System.Windows.Forms.UserControl
	{
		private controlCalendar calendar;
		
		// Odkaz na komponentu s kalendářem, se kterou je spojena
		public controlCalendar Calendar
		{
			set
			{
				calendar = value;
				// Shows the range right away, so the label is correct before the first date
				// change.
				calendar.SelectedDateChanged += new System.EventHandler(calendar_SelectedDateChanged);
				refreshDateRange();
			}
		}

		// Pri zmene datumu ve zdroji, jako napr. kalendari, tlacitka pro
		// nastaveni delky zobrazeni apod.
		private void calendar_SelectedDateChanged(object sender, System.EventArgs e)
		{
			refreshDateRange();
		}


		// Aktualizuje zobrazení "od kdy do kdy" se právě prohlížející události.
		private void refreshDateRange() 
		{
			labelRange.Text = new Utils.DateTimeRange(calendar.VisiblePartStart, calendar.VisiblePartEnd).ToString();			
			Refresh();
		}


		/// <summary>
		/// Initializes the component and subscribes the "CultureChanged" event
		/// </summary>
		public controlNavigation()
		{
			this.InitializeComponent();
			
			// Repaint the whole control on resize, so the border follows the new size.
			this.SetStyle( ControlStyles.ResizeRedraw, true );
			
			// Removed again in Dispose, so the shared instance does not keep this control
			// referenced.
			Utils.CultureChanger.Instance.CultureChanged += new EventHandler(this.cultureChanger_CultureChanged);
			
			this.BackColor = ThemeManager.Instance.ActiveTheme.CalendarNavigationBackground;
			this.ForeColor = ThemeManager.Instance.ActiveTheme.CalendarNavigationForeground;
		}

		private void cultureChanger_CultureChanged(object sender, EventArgs e)
		{
			refreshDateRange();
		}
		
		private void controlNavigation_Paint( object sender, System.Windows.Forms.PaintEventArgs e )
		{
			// The rectangle runs 3 px below the control, so its bottom edge is clipped and only
			// the top and sides are drawn.
			PaintUtils.DrawBorder( e.Graphics, new Rectangle(0, 0, this.Width, this.Height + 3) );
		}

		// When the control gets resized, the range label is stretched to the new width
		private void controlNavigation_Resize( object sender, EventArgs e )
		{
			// Keeps a 20 px right margin: width 300 with the label at X 40 gives a 240 px label.
			labelRange.Size = new Size(this.Size.Width - labelRange.Location.X - 20, labelRange.Size.Height);
		}

		// Click na tlačítko "posun dopředu"
		private void buttonNext_Click( object sender, System.EventArgs e )
		{
			// Clicks before a calendar is attached do nothing.
			if (calendar == null) return;
			
			switch (calendar.ActualViewType)
			{
				case controlCalendar.ViewType.Day:
					calendar.SelectedDate += new TimeSpan(1, 0, 0, 0);
					break;
					
				case controlCalendar.ViewType.Week:
					calendar.SelectedDate += new TimeSpan(7, 0, 0, 0);
					break;
					
				case controlCalendar.ViewType.Month:
					// Month view steps one calendar month, which keeps the day of the
					// month where possible.
					calendar.SelectedDate = calendar.SelectedDate.AddMonths(1);
					break;
			}
		}

		// Click na tlačítko "posun dozadu"
		private void buttonPrevious_Click( object sender, System.EventArgs e )
		{
			if (calendar == null) return;
			
			switch (calendar.ActualViewType)
			{
				case controlCalendar.ViewType.Day:
					calendar.SelectedDate -= new TimeSpan(1, 0, 0, 0);
					break;
					
				case controlCalendar.ViewType.Week:
					calendar.SelectedDate -= new TimeSpan(7, 0, 0, 0);
					break;
					
				case controlCalendar.ViewType.Month:
					calendar.SelectedDate = calendar.SelectedDate.AddMonths(-1);
					break;
			}
		}
	}
}
