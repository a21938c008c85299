/*
 * A user control that stacks a navigation strip docked on top over a calendar filling the rest,
 * and passes category-group editing through to that calendar. The navigation strip is tied to the
 * calendar only when the control loads, so before Load it has no calendar set.
 */
namespace MailClient.UI.Controls
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;


	public class controlCalendarPanel : UserControl, MailClient.Categories.ICategoryGroupEditable
	{
		private IContainer components;
		private controlNavigation controlNavigation1;
		private controlCalendar controlCalendar1;


		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new Container();
			this.controlNavigation1 = new controlNavigation();
			this.controlCalendar1 = new controlCalendar();
			this.SuspendLayout();
			// 
			// controlNavigation1
			// 
			this.controlNavigation1.Dock = DockStyle.Top;
			this.controlNavigation1.Location = new Point(0, 0);
			this.controlNavigation1.Name = "controlNavigation1";
			this.controlNavigation1.Size = new Size(648, 46);
			this.controlNavigation1.TabIndex = 3;
			// 
			// controlCalendar1
			// 
			this.controlCalendar1.ActualViewType = controlCalendar.ViewType.Week;
			this.controlCalendar1.AllowDrop = true;
			this.controlCalendar1.Dock = DockStyle.Fill;
			this.controlCalendar1.GridHeight = 15;
			this.controlCalendar1.Location = new Point(0, 46);
			this.controlCalendar1.Name = "controlCalendar1";
			this.controlCalendar1.SelectedDate = new DateTime(2010, 1, 15, 0, 0, 0, 0);
			this.controlCalendar1.ShownHours = 8;
			this.controlCalendar1.ShowWorkDaysOnly = false;
			this.controlCalendar1.Size = new Size(648, 312);
			this.controlCalendar1.TabIndex = 4;
			this.controlCalendar1.WeekStartHour = TimeSpan.Parse("08:00:00");
			this.controlCalendar1.WorkTimeEnd = new DateTime(1900, 1, 1, 16, 30, 0, 0);
			this.controlCalendar1.WorkTimeStart = new DateTime(1900, 1, 1, 8, 0, 0, 0);
			// 
			// controlCalendarPanel
			// 
			this.AutoScaleDimensions = new SizeF(96F, 96F);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.Controls.Add(this.controlCalendar1);
			this.Controls.Add(this.controlNavigation1);
			this.Name = "controlCalendarPanel";
			this.Size = new Size(648, 358);
			this.Load += new EventHandler(this.controlCalendarPanel_Load);
			this.ResumeLayout(false);
		}


		public controlCalendar ControlCalendar
		{
			get { return this.controlCalendar1; }
		}


		public controlCalendarPanel()
		{
			this.InitializeComponent();
			// The designer's date is the day the panel was designed on; the calendar opens on today.
			this.controlCalendar1.SelectedDate = DateTime.Now;
		}

		private void controlCalendarPanel_Load(object sender, System.EventArgs e)
		{
			this.controlNavigation1.Calendar = this.controlCalendar1;
		}


		#region ICategoryGroupEditable Members

		/// <summary>
		/// Both category lists and the BeginUpdate and EndUpdate pair are answered by the inner
		/// calendar unchanged.
		/// </summary>
		public IEnumerable<MailClient.Categories.ICategoriesItem> ActiveCategoriesItems
		{
			get { return this.ControlCalendar.ActiveCategoriesItems; }
		}

		public IEnumerable<MailClient.Categories.ICategoriesItem> SelectedCategoriesItems
		{
			get { return this.ControlCalendar.SelectedCategoriesItems; }
		}

		public void BeginUpdate()
		{
			this.ControlCalendar.BeginUpdate();
		}

		public void EndUpdate()
		{
			this.ControlCalendar.EndUpdate();
		}

		#endregion
	}
}
