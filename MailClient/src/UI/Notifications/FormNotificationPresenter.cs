using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace MailClient.UI.Notifications
{
	/// <summary>
	/// Shows notifications as small windows stacked up from the bottom right corner of the
	/// screen, each with its caption, text and buttons. Clicking a window carries out its action;
	/// a window closes by itself after a while unless its handler forces it to stay.
	/// </summary>
	public class FormNotificationPresenter : INotificationPresenter
	{
		/// <summary>
		/// How long a window stays when nothing is done with it.
		/// </summary>
		private const int ShowMilliseconds = 10000;

		private readonly List<FormNotification> windows = new List<FormNotification>();

		public bool ShowNotification(INotificationHandler handler, Notification notification, string soundPath = null)
		{
			bool shown = false;
			foreach (NotificationVisual visual in handler.GetVisual(notification))
			{
				FormNotification window = new FormNotification(handler, notification, visual);
				window.FormClosed += window_FormClosed;
				windows.Add(window);
				placeWindows();
				window.Show();

				if (!handler.IsForcedPopup)
					window.CloseAfter(ShowMilliseconds);

				shown = true;
			}

			if (shown && soundPath != null)
				SoundPlayer.Play(soundPath);

			return shown;
		}

		public void RemoveNotification(INotificationHandler handler, Notification notification)
		{
			foreach (FormNotification window in windows.ToArray())
			{
				if (window.Handler == handler && window.Notification == notification)
					window.Close();
			}
		}

		/// <summary>
		/// Closes every notification window.
		/// </summary>
		public void HideNotificationWindows()
		{
			foreach (FormNotification window in windows.ToArray())
				window.Close();
		}

		public void Uninitialize()
		{
			HideNotificationWindows();
		}

		private void window_FormClosed(object sender, FormClosedEventArgs e)
		{
			windows.Remove((FormNotification)sender);
			placeWindows();
		}

		/// <summary>
		/// Stacks the windows from the bottom right corner upwards, the oldest lowest.
		/// </summary>
		private void placeWindows()
		{
			Rectangle area = Screen.PrimaryScreen.WorkingArea;
			int bottom = area.Bottom;
			foreach (FormNotification window in windows)
			{
				bottom -= window.Height + 8;
				window.Location = new Point(area.Right - window.Width - 8, bottom);
			}
		}

		/// <summary>
		/// One notification on the screen.
		/// </summary>
		private class FormNotification : Form
		{
			/// <summary>
			/// The width of the window and the space around its rows.
			/// </summary>
			private const int WindowWidth = 300;
			private const int Spacing = 8;

			private readonly INotificationHandler handler;
			private readonly Notification notification;
			private Timer closeTimer;

			public FormNotification(INotificationHandler handler, Notification notification, NotificationVisual visual)
			{
				this.handler = handler;
				this.notification = notification;

				FormBorderStyle = FormBorderStyle.None;
				ShowInTaskbar = false;
				TopMost = true;
				StartPosition = FormStartPosition.Manual;
				BackColor = SystemColors.Info;
				ForeColor = SystemColors.InfoText;
				Text = visual.Caption;

				// The rows are laid out one below the other, the buttons in a row at the bottom.
				int top = Spacing;
				top = addLabel(visual.Caption, new Font(Font, FontStyle.Bold), top);
				top = addLabel(visual.Text, Font, top);
				top = addLabel(visual.AdditionalText, Font, top);

				int left = Spacing;
				int buttonsHeight = 0;
				foreach (NotificationButton notificationButton in visual.Buttons)
				{
					Button button = new Button();
					button.Text = notificationButton.Text;
					button.Image = notificationButton.Image;
					button.ImageAlign = ContentAlignment.MiddleLeft;
					button.TextImageRelation = TextImageRelation.ImageBeforeText;
					button.Size = button.GetPreferredSize(Size.Empty);
					button.Location = new Point(left, top + 4);
					button.Tag = notificationButton;
					button.Click += button_Click;
					Controls.Add(button);
					left = button.Right + 4;
					buttonsHeight = Math.Max(buttonsHeight, button.Height + 4);
				}

				ClientSize = new Size(WindowWidth, top + buttonsHeight + Spacing);
				Click += body_Click;
			}

			/// <summary>
			/// Adds a label for the text at the top, wrapped to the window's width; returns the
			/// top of the next row.
			/// </summary>
			private int addLabel(string text, Font font, int top)
			{
				if (String.IsNullOrEmpty(text))
					return top;

				Label label = new Label();
				label.Text = text;
				label.Font = font;
				label.Location = new Point(Spacing, top);
				label.Size = new Size(WindowWidth - 2 * Spacing, TextRenderer.MeasureText(text, font, new Size(WindowWidth - 2 * Spacing, 0), TextFormatFlags.WordBreak).Height);
				label.Click += body_Click;
				Controls.Add(label);
				return label.Bottom + 2;
			}

			public INotificationHandler Handler
			{
				get { return handler; }
			}

			public Notification Notification
			{
				get { return notification; }
			}

			protected override bool ShowWithoutActivation
			{
				get { return true; }
			}

			/// <summary>
			/// Closes the window after the time unless it was closed before.
			/// </summary>
			public void CloseAfter(int milliseconds)
			{
				closeTimer = new Timer();
				closeTimer.Interval = milliseconds;
				closeTimer.Tick += delegate { Close(); };
				closeTimer.Start();
			}

			private void body_Click(object sender, EventArgs e)
			{
				handler.PerformAction(notification, String.Empty, null);
				if (!IsDisposed)
					Close();
			}

			private void button_Click(object sender, EventArgs e)
			{
				NotificationButton button = (NotificationButton)((Control)sender).Tag;
				handler.PerformAction(notification, button.Action ?? String.Empty, button.Data);
				if (!IsDisposed)
					Close();
			}

			protected override void Dispose(bool disposing)
			{
				if (disposing && closeTimer != null)
					closeTimer.Dispose();

				base.Dispose(disposing);
			}
		}
	}
}
