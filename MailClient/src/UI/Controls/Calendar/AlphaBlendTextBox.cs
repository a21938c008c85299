using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MailClient.UI.Controls.Calendar
{
    /// <summary>
    /// The text box the calendar views place over a slot or an event to type a subject in. Its
    /// background is BackColor laid over the parent's background with the opacity BackAlpha
    /// (0 shows the parent's background, 255 BackColor alone).
    /// </summary>
    public class AlphaBlendTextBox : TextBox
    {
        int backAlpha = 255;
        Color requestedBackColor = SystemColors.Window;

        [DefaultValue(255)]
        public int BackAlpha
        {
            get { return backAlpha; }
            set
            {
                backAlpha = Math.Max(0, Math.Min(255, value));
                ApplyBackColor();
            }
        }

        public override Color BackColor
        {
            get { return requestedBackColor; }
            set
            {
                requestedBackColor = value;
                ApplyBackColor();
            }
        }

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            ApplyBackColor();
        }

        protected override void OnParentBackColorChanged(EventArgs e)
        {
            base.OnParentBackColorChanged(e);
            ApplyBackColor();
        }

        void ApplyBackColor()
        {
            Color under = Parent != null ? Parent.BackColor : SystemColors.Window;
            if (under.A != 255)
                under = SystemColors.Window;
            Color over = requestedBackColor;
            // The colour's own alpha counts as well, so a half transparent BackColor with
            // BackAlpha 255 still shows half of the parent.
            int alpha = backAlpha * over.A / 255;

            base.BackColor = Color.FromArgb(
                (over.R * alpha + under.R * (255 - alpha)) / 255,
                (over.G * alpha + under.G * (255 - alpha)) / 255,
                (over.B * alpha + under.B * (255 - alpha)) / 255);
        }
    }
}
