/*
 * Displays one day's weather forecast in a balloon popup. SetValue turns a DayForecast into
 * labelled text rows and sizes the form to fit them; OnPaint then draws the logo and the day and
 * night icons beside the last rows. The logo panel is hidden, so it never appears as a child
 * control: its bounds serve only as a drawing rectangle and as the hit area for the hand cursor
 * and for the click that opens the forecast web page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;
using System.Data;
using System.Windows.Forms;
using MailClient.Utils;
using static MailClient.Utils.AccuWeatherProvider;
using MailClient.Resources;

namespace MailClient.UI.Forms
{
    using Forms = MailClient.Resources.UI.Forms;

    public class FormBalloonWeatherDetail : FormBalloonDetail
    {
        private System.ComponentModel.IContainer components;

        private Panel panel_Logo;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FormBalloonWeatherDetail));
            this.panel_Logo = new Panel();
            this.SuspendLayout();
            resources.ApplyResources(this.panel_Logo, "panel_Logo");
            this.panel_Logo.BackColor = System.Drawing.Color.Transparent;
            this.panel_Logo.Cursor = System.Windows.Forms.Cursors.Hand;
            this.panel_Logo.Name = "panel_Logo";
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientPadding = new System.Windows.Forms.Padding(7);
            this.Controls.Add(this.panel_Logo);
            this.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.FormAlignment = MailClient.UI.BalloonDetail.BalloonAlignment.Right;
            this.Name = "FormBalloonWeatherDetail";
            this.MouseMove += new MouseEventHandler(FormBalloonWeatherDetail_MouseMove);
            this.MouseClick += new MouseEventHandler(FormBalloonWeatherDetail_MouseClick);
            this.ResumeLayout(false);

            


        }

        public override bool SetValue(object value)
        {
            // The same object as the current value needs no rebuild and counts as success.
            if (this.Value == value)
                return true;

            base.SetValue(value);

            // Any value that is not a DayForecast clears the text and returns false.
            if (value is DayForecast)
            {
                DayForecast dfValue = (DayForecast)value;
                Dictionary<string, string> dtValue = new Dictionary<string, string>();

                // Date
                dtValue.Add(Forms.WeatherDetailDate, dfValue.Date.ToShortDateString());

                // Sunrise and sunset
                dtValue.Add(Forms.WeatherDetailSunrise, dfValue.SunRise.ToShortTimeString());
                dtValue.Add(Forms.WeatherDetailSunset, dfValue.SunSet.ToShortTimeString());


                // Summary (short day text)
                if (System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName.ToLower() == "en")
                {
                    if (!String.IsNullOrEmpty(dfValue.ShortDayText))
                    {
                        dtValue.Add(Forms.Summary, dfValue.ShortDayText);
                    }
                }

                // Day and night temperature
                String tempFormat = dfValue.Format == TemperatureFormat.Celsius ? "C" : "F";
                // For example, "23 °C". Any format other than Celsius is labelled F.
                dtValue.Add(Forms.WeatherDetailDay, String.Format("{0} °{1}", dfValue.DayHigh, tempFormat));
                dtValue.Add(Forms.WeatherDetailNight, String.Format("{0} °{1}", dfValue.NightLow, tempFormat));

                // Set results
                this.SetText(dtValue, false);

                // Height is a 10 px top margin, the logo height, 20 px of spacing and one row of
                // Font.Height + 10 per entry; for example six rows, a 13 px font and a 30 px logo
                // give 10 + 30 + 20 + 6 * 23 = 198.
                this.ClientSize = new Size(ClientSize.Width, 10 + this.panel_Logo.Height + 20 + dtValue.Count * (this.Font.Height + 10));

                return true;
            }
            else
            {
                this.Text = string.Empty;
                return false;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // The hidden logo panel is drawn here by hand from its background image and bounds.
            e.Graphics.DrawImage(panel_Logo.BackgroundImage, panel_Logo.Bounds);
            DayForecast dist = this.Value as DayForecast;
            if (dist != null)
            {
                // Top of the row at index Count - 2, with rows Font.Height + 10 apart; the day and
                // night temperatures are the two entries added last.
                int top = textRect1.Top + (textDict.Count - 2) * (this.Font.Height + 10);
                if (dist.DayIcon != null)
                {
                    e.Graphics.DrawImage(
                        dist.DayIcon,
                        new Rectangle(
                            116, //left
                            top - 2, //top
                            dist.DayIcon.Width, //width
                            dist.DayIcon.Height),
                        new Rectangle(
                            0, //left
                            0, //top
                            dist.DayIcon.Width, //width
                            dist.DayIcon.Height),
                        GraphicsUnit.Pixel);                    
                }
                if (dist.NightIcon != null)
                {
                    // top + Font.Height + 8 equals the day icon's top - 2 plus one row of
                    // Font.Height + 10, so the night icon sits exactly one row lower.
                    e.Graphics.DrawImage(
                        dist.NightIcon,
                        new Rectangle(
                            116, //left
                            top + this.Font.Height + 8, //top
                            dist.NightIcon.Width, //width
                            dist.NightIcon.Height),
                        new Rectangle(
                            0, //left
                            0, //top
                            dist.NightIcon.Width, //width
                            dist.NightIcon.Height),
                        GraphicsUnit.Pixel);                    
                }
            }
        }

        public FormBalloonWeatherDetail()
        {
            InitializeComponent();
            // Hidden so the panel neither paints nor takes mouse input itself; OnPaint and the
            // mouse handlers use only its Bounds.
            panel_Logo.Visible = false;
        }

        private void FormBalloonWeatherDetail_MouseMove(object sender, MouseEventArgs e)
        {
            // The hand cursor shows only over the logo area, which is also the click target.
            if (this.panel_Logo.Bounds.Contains(e.Location))
            {
                this.Cursor = Cursors.Hand;
            }
            else
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        private void FormBalloonWeatherDetail_MouseClick(object sender, MouseEventArgs e)
        {
            if (this.panel_Logo.Bounds.Contains(e.Location))
            {
                // Opens the forecast page for the location code stored in settings; any failure to
                // start the process is silently ignored.
                try
                {
                    // do not localize this string
                    Process.Start(String.Format("http://www.accuweather.com/world-forecast-hourly.asp?partner={0}&zipcode={1}",
                        "YOUR_ACCUWEATHER_PARTNER_CODE", Settings.Settings.Instance.GetValue("AccuWeatherLocationCode", String.Empty)));
                }
                catch (Exception) { }
            }
        }
    }
}
