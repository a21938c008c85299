/*
 * Shows a calendar widget with three clickable label-and-picture pairs that open the main form's
 * calendar in day, week or month view. Both controls in a pair share one click handler, and each
 * handler acts only when the widget's parent form is a formMain; otherwise a click does nothing.
 */
using MailClient.UI.Forms;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MailClient.UI.Controls.ControlWidgetManager
{
	public class ControlWidgetCalendar : ControlWidget
	{
		private IContainer components;

		private PictureBox pictureBox1;

		private Label labelTodayView;

		private Label labelWeekView;

		private PictureBox pictureBox2;

		private Label labelMonthWeek;

		private PictureBox pictureBox3;

		/// <summary>
		/// Always true, so this widget reports a fixed height.
		/// </summary>
		public override bool FixedHeght
		{
			get
			{
				return true;
			}
		}

		public ControlWidgetCalendar()
		{
			this.InitializeComponent();
			return;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
			return;
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ControlWidgetCalendar));
			this.labelTodayView = new Label();
			this.labelWeekView = new Label();
			this.pictureBox2 = new PictureBox();
			this.pictureBox1 = new PictureBox();
			this.labelMonthWeek = new Label();
			this.pictureBox3 = new PictureBox();
			((ISupportInitialize)this.pictureBox2).BeginInit();
			((ISupportInitialize)this.pictureBox1).BeginInit();
			((ISupportInitialize)this.pictureBox3).BeginInit();
			this.SuspendLayout();
			resources.ApplyResources(this.labelTodayView, "labelTodayView");
			this.labelTodayView.Cursor = Cursors.Hand;
			this.labelTodayView.Name = "labelTodayView";
			this.labelTodayView.Click += new EventHandler(this.label1_Click);
			resources.ApplyResources(this.labelWeekView, "labelWeekView");
			this.labelWeekView.Cursor = Cursors.Hand;
			this.labelWeekView.Name = "labelWeekView";
			this.labelWeekView.Click += new EventHandler(this.label2_Click);
			this.pictureBox2.Cursor = Cursors.Hand;
			resources.ApplyResources(this.pictureBox2, "pictureBox2");
			this.pictureBox2.Name = "pictureBox2";
			this.pictureBox2.TabStop = false;
			this.pictureBox2.Click += new EventHandler(this.label2_Click);
			this.pictureBox1.Cursor = Cursors.Hand;
			resources.ApplyResources(this.pictureBox1, "pictureBox1");
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.TabStop = false;
			this.pictureBox1.Click += new EventHandler(this.label1_Click);
			resources.ApplyResources(this.labelMonthWeek, "labelMonthWeek");
			this.labelMonthWeek.Cursor = Cursors.Hand;
			this.labelMonthWeek.Name = "labelMonthWeek";
			this.labelMonthWeek.Click += new EventHandler(this.label3_Click);
			this.pictureBox3.Cursor = Cursors.Hand;
			resources.ApplyResources(this.pictureBox3, "pictureBox3");
			this.pictureBox3.Name = "pictureBox3";
			this.pictureBox3.TabStop = false;
			this.pictureBox3.Click += new EventHandler(this.label3_Click);
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.Controls.Add(this.labelMonthWeek);
			this.Controls.Add(this.pictureBox3);
			this.Controls.Add(this.labelWeekView);
			this.Controls.Add(this.pictureBox2);
			this.Controls.Add(this.labelTodayView);
			this.Controls.Add(this.pictureBox1);
			this.Image = (Image)resources.GetObject("$this.Image");
			this.MinimumSize = new Size(196, 194);
			this.Name = "ControlWidgetCalendar";
			((ISupportInitialize)this.pictureBox2).EndInit();
			((ISupportInitialize)this.pictureBox1).EndInit();
			((ISupportInitialize)this.pictureBox3).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// Shared by labelTodayView and pictureBox1.
		/// </summary>
		private void label1_Click(object sender, EventArgs e)
		{
			if (base.ParentForm is formMain)
			{
				((formMain)base.ParentForm).ShowCalendar(controlCalendar.ViewType.Day);
				return;
			}
		}

		private void label2_Click(object sender, EventArgs e)
		{
			if (base.ParentForm is formMain)
			{
				((formMain)base.ParentForm).ShowCalendar(controlCalendar.ViewType.Week);
				return;
			}
		}

		private void label3_Click(object sender, EventArgs e)
		{
			if (base.ParentForm is formMain)
			{
				((formMain)base.ParentForm).ShowCalendar(controlCalendar.ViewType.Month);
				return;
			}
		}
	}
}
