/*
 * Fills an event detail balloon from a calendar item. SetValue accepts only EventItem values and
 * colours the balloon from the item's category preset, or from its folder colour when it has no
 * category. It then gathers non-empty labelled fields and hands them to SetText. A false result
 * tells the caller there is nothing to show.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using MailClient.Storage;
using MailClient.Protocols;
using MailClient.Net.Html;
using MailClient.Schedule.Attendee;
using MailClient.Storage.Application.Event;

namespace MailClient.UI.Forms
{
    public class FormBalloonEventDetail : FormBalloonDetail
    {
        private System.ComponentModel.IContainer components = null;

        public override bool SetValue(object value)
        {
            // The base class sees every value first, including values this override then rejects.
            base.SetValue(value);

            EventItem item = value as EventItem;
            if (item != null)
            {
                Dictionary<string, string> fields = new Dictionary<string, string>();

                Themes.ColorPreset p;
                // Category colours take precedence over the folder colour. Alpha is forced to 255
                // on the border and both background colours.
                if (!item.HasCategory)
                    p = new Themes.ColorPreset(item.Folder.Color);
                else
                    p = item.Categories.ColorPreset;
                this.BorderColor = Color.FromArgb(255, p.PopupBorder);
                this.BackColor1 = Color.FromArgb(255, p.PopupBackgroundLeft);
                this.BackColor2 = Color.FromArgb(255, p.PopupBackgroundRight);
                this.ForeColor = p.PopupText;
                

                if (!String.IsNullOrEmpty(item.Summary))
                    fields.Add(Resources.UI.Forms.Summary, item.Summary);

                if (!String.IsNullOrEmpty(item.Location))
                    fields.Add(Resources.UI.Forms.Location, item.Location);

                // All-day events show no times, so an all-day event with no other fields yields an
                // empty dictionary. Otherwise both ends use local short date and short time.
                if (!item.IsAllDay)
                {
                    fields.Add(Resources.UI.Forms.TimeFrom, string.Format("{0} {1}", item.StartLocal.ToShortDateString(), item.StartLocal.ToShortTimeString()));
                    fields.Add(Resources.UI.Forms.TimeTo, string.Format("{0} {1}", item.EndLocal.ToShortDateString(), item.EndLocal.ToShortTimeString()));
                }

                if (!String.IsNullOrEmpty(item.Description))
                    fields.Add(Resources.UI.Forms.Description, item.Description);

                // Each attendee is listed by display name, or by address when no name is set,
                // separated by commas. A named attendee followed by an unnamed one gives "Name,
                // address".
                if (item.Attendees != null && item.Attendees.Count > 0)
                {
                    StringBuilder names = new StringBuilder();
                    bool first = true;

                    foreach (IAttendee attendee in item.Attendees)
                    {
                        if (!first)
                            names.Append(", ");

                        names.Append(!String.IsNullOrEmpty(attendee.DisplayName) ? attendee.DisplayName : attendee.AttendeeAddress);
                        first = false;
                    }

                    fields.Add(Resources.UI.Forms.Attendees, names.ToString());
                }

                if (item.Attachments != null && item.Attachments.Count > 0)
                {
                    StringBuilder names = new StringBuilder();
                    bool first = true;

                    // Attachments are listed by file name in the same comma-separated way.
                    foreach (Attachments.IAttachment attachment in item.Attachments)
                    {
                        if (!first)
                            names.Append(", ");

                        names.Append(attachment.Filename);
                        first = false;
                    }

                    fields.Add(Resources.UI.Forms.Attachments, names.ToString());
                }

                // Returning false here leaves the colours already applied and does not clear Text,
                // unlike the non-event path below.
                if (fields.Count == 0)
                    return false;

                this.SetText(fields, true);
                return true;
            }

            // Any value that is not an EventItem clears the text and reports nothing to display.
            this.Text = String.Empty;
            return false;
        }

        public FormBalloonEventDetail()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
		{
			// Designer-created components are released only on explicit disposal.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormBalloonEventDetail));
			this.SuspendLayout();
			// 
			// FormBalloonEventDetail
			// 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientPadding = new System.Windows.Forms.Padding(7);
            this.FormAlignment = MailClient.UI.BalloonDetail.BalloonAlignment.Right;
            this.Name = "FormBalloonEventDetail";
			this.ResumeLayout(false);

		}
		#endregion
    }
}
