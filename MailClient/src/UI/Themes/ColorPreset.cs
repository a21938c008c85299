/*
 * Derives a full colour scheme for headers, backgrounds, text, event borders and popups from one
 * base colour. The first constructor computes every entry; the second takes stored colours and
 * recomputes only the popup backgrounds and popup text. Lighter shades come from ChangeLuminosity,
 * which raises HSL lightness and converts back to RGB, and popup colours come from ChangeGamma.
 * Text is black or white depending on the brightness of what it sits on, and the NonActiveFolder
 * properties return stored colours at a third of their alpha. CreatePreview paints a small swatch
 * with rounded corners, and equality and hashing use only the base colour.
 */
using System;
using System.Drawing;

namespace MailClient.UI.Themes
{
    public class ColorPreset
    {
        /// <summary>
        /// Ready-made base colours; Default uses the first entry, and DefaultColors returns this
        /// same array instance.
        /// </summary>
        private static Color[] defaultColors =
            {
                Color.FromArgb(unchecked((int)0xFF3EB7EE)),
				Color.FromArgb(unchecked((int)0xFFBE4532)),
				Color.FromArgb(unchecked((int)0xFF40875B)),
				Color.FromArgb(unchecked((int)0xFFF09E31)),
				Color.FromArgb(unchecked((int)0xFFE42089)),
				Color.FromArgb(unchecked((int)0xFF303135)),
				Color.FromArgb(unchecked((int)0xFF80CFF4)),
				Color.FromArgb(unchecked((int)0xFFE63900)),
				Color.FromArgb(unchecked((int)0xFF7FB210)),
				Color.FromArgb(unchecked((int)0xFFE6AC00)),
				Color.FromArgb(unchecked((int)0xFFA986F4))
			};

        private Color baseColor;
        private Color header;
        private Color backgroundLeft;
        private Color backgroundRight;
        private Color activeBackgroundLeft;
        private Color activeBackgroundRight;
        private Color headerText;
        private Color contentText;
        private Color activeEventBorder;
        private Color nonactiveEventBorder;

        private Color popupBorder;
        private Color popupBackgroundLeft;
        private Color popupBackgroundRight;
        private Color popupText;

        public ColorPreset(Color color)
        {
            baseColor = color;
            header = color;
            activeEventBorder = color;
            nonactiveEventBorder = color;

            // Alpha 200 makes the plain backgrounds partly transparent, while the active
            // backgrounds from ChangeLuminosity are fully opaque.
            backgroundLeft = Color.FromArgb(200, color);
            backgroundRight = Color.FromArgb(200, ChangeLuminosity(color, 1.5f));

            // Factor 1.5 lightens more than 1.1. A colour whose brightness is 0.8 reaches the cap
            // of 1.0 at 1.5 and comes out white whatever its saturation.
            activeBackgroundLeft = ChangeLuminosity(color, 1.1f);
            activeBackgroundRight = ChangeLuminosity(color, 1.5f);

            // GetBrightness is HSL lightness in the 0..1 range; above 0.4 the text is black,
            // otherwise white.
            headerText = color.GetBrightness() > 0.4 ? Color.Black : Color.White;
            contentText = activeBackgroundLeft.GetBrightness() > 0.4 ? Color.Black : Color.White;

            // Gamma 3.5 brightens strongly: a channel of 64 becomes 255 * (64/255)^(1/3.5) + 0.5,
            // about 172, while 0 and 255 stay fixed.
            popupBorder = ChangeGamma(color, 3.5f);
            // Popup left derives from the active right colour and popup right from the active
            // left.
            popupBackgroundLeft = ChangeGamma(activeBackgroundRight, 3.5f);
            popupBackgroundRight = ChangeGamma(activeBackgroundLeft, 3.5f);
            popupText = popupBackgroundLeft.GetBrightness() > 0.4 ? Color.Black : Color.White;
        }

        /// <summary>
        /// A preset stored in the ColorPresets table: the stored colours are used as they are and
        /// the popup colours are derived as above. The header colour is the base colour.
        /// </summary>
        public ColorPreset(int id, string name, Brush header, Color backgroundLeft, Color backgroundRight, Color activeBackgroundLeft, Color activeBackgroundRight, Color headerText, Color contentText, Pen activeBorder, Pen border)
            : this(((SolidBrush)header).Color)
        {
            // The chained constructor has already derived everything from the header brush's
            // colour, and these assignments replace those values with the stored ones. baseColor,
            // header and popupBorder keep their derived values, and the chain throws
            // InvalidCastException unless the brush is a SolidBrush.
            this.backgroundLeft = backgroundLeft;
            this.backgroundRight = backgroundRight;
            this.activeBackgroundLeft = activeBackgroundLeft;
            this.activeBackgroundRight = activeBackgroundRight;
            this.headerText = headerText;
            this.contentText = contentText;
            this.activeEventBorder = activeBorder.Color;
            this.nonactiveEventBorder = border.Color;
            // Popup colours are recomputed because the chained constructor based them on derived
            // active backgrounds rather than the stored ones.
            popupBackgroundLeft = ChangeGamma(activeBackgroundRight, 3.5f);
            popupBackgroundRight = ChangeGamma(activeBackgroundLeft, 3.5f);
            popupText = popupBackgroundLeft.GetBrightness() > 0.4 ? Color.Black : Color.White;
        }

        public static ColorPreset Default
        {
            // Builds a new instance on every access.
            get { return new ColorPreset(DefaultColors[0]); }
        }

        private static Color ChangeGamma(Color c, float gamma)
        {
            // Each channel is raised to the power 1/gamma in the 0..1 range, rounded by adding 0.5
            // before truncation and capped at 255. Alpha is dropped, so the result is opaque.
            return Color.FromArgb(
                (byte)Math.Min(255, (int)(255.0 * Math.Pow(c.R / 255.0, 1.0 / gamma) + 0.5)),
                (byte)Math.Min(255, (int)(255.0 * Math.Pow(c.G / 255.0, 1.0 / gamma) + 0.5)),
                (byte)Math.Min(255, (int)(255.0 * Math.Pow(c.B / 255.0, 1.0 / gamma) + 0.5)));
        }

        private static Color ChangeLuminosity(Color c, float percent)
        {
            double[] k = new double[3];
            double r = c.GetHue() / 360f;
            double s = c.GetSaturation();
            // Keeps hue and saturation, scales lightness by percent capped at 1, and converts back
            // to RGB; the result is always opaque.
            double l = Math.Min(c.GetBrightness() * percent, 1f);

            if (s.Equals(0.0))
            {
                // Zero saturation is a grey, so every channel equals the lightness.
                k[0] = k[1] = k[2] = l;
            }
            else
            {
                double A, A2;

                // A and A2 are the upper and lower channel bounds of the HSL-to-RGB conversion for
                // this lightness and saturation.
                A = (l < 0.5) ? (l * (1.0 + s)) : l + s - (l * s);
                A2 = (2 * l) - A;

                // Red samples the hue a third of the circle ahead, green at the hue, and blue a
                // third behind.
                k[0] = r + (1.0 / 3.0);
                k[1] = r;
                k[2] = r - (1.0 / 3.0);

                for (byte i = 0; i < 3; i++)
                {
                    // Each value wraps into 0..1 and then takes a piecewise segment: a rising ramp
                    // below 1/6, flat at A below 1/2, a falling ramp below 2/3, and A2 otherwise.
                    k[i] = k[i] < 0.0 ? k[i] + 1.0 : k[i] > 1.0 ? k[i] - 1.0 : k[i];

                    if (k[i] * 6.0 < 1.0)
                        k[i] = A2 + (A - A2) * 6.0 * k[i];
                    else if (k[i] * 2.0 < 1.0)
                        k[i] = A;
                    else if (k[i] * 3.0 < 2.0)
                        k[i] = A2 + (A - A2) * 6.0 * ((2.0 / 3.0) - k[i]);
                    else
                        k[i] = A2;
                }
            }

            // Truncation rather than rounding maps 0..1 to 0..255, so 0.999 gives 254.
            return Color.FromArgb((int)(k[0] * 255.0), (int)(k[1] * 255.0), (int)(k[2] * 255.0));
        }

        public static Color[] DefaultColors
        {
            get { return defaultColors; }
        }

        public Color BaseColor
        {
            get { return baseColor; }
        }

        public Color Header
        {
            get { return header; }
        }

        public Color NonActiveFolderHeader
        {
            get
            {
                Color c = Header;
                // Integer division by 3 reduces alpha, e.g. 255 becomes 85 and 200 becomes 66,
                // while RGB is kept; the other NonActiveFolder properties work the same way.
                return Color.FromArgb(c.A / 3, Header.R, Header.G, Header.B);
            }
        }

        public Color BackgroundLeft
        {
            get { return backgroundLeft; }
        }

        public Color BackgroundRight
        {
            get { return backgroundRight; }
        }

        public Color NonActiveFolderBackgroundLeft
        {
            get
            {
                Color c = BackgroundLeft;
                return Color.FromArgb(c.A / 3, BackgroundLeft.R, BackgroundLeft.G, BackgroundLeft.B);
            }
        }

        public Color NonActiveFolderBackgroundRight
        {
            get
            {
                Color c = BackgroundLeft;
                return Color.FromArgb(c.A / 3, BackgroundRight.R, BackgroundRight.G, BackgroundRight.B);
            }
        }

        public Color ActiveBackgroundLeft
        {
            get { return activeBackgroundLeft; }
        }

        public Color ActiveBackgroundRight
        {
            get { return activeBackgroundRight; }
        }

        public Color HeaderText
        {
            get { return headerText; }
        }

        public Color NonActiveFolderHeaderText
        {
            get
            {
                Color c = HeaderText;
                return Color.FromArgb(c.A / 3, HeaderText.R, HeaderText.G, HeaderText.B);
            }
        }

        public Color ContentText
        {
            get { return contentText; }
        }

        public Color NonActiveFolderContentText
        {
            get
            {
                Color c = ContentText;
                return Color.FromArgb(c.A / 3, ContentText.R, ContentText.G, ContentText.B);
            }
        }

        public Color ActiveEventBorder
        {
            get { return activeEventBorder; }
        }

        public Color NonactiveEventBorder
        {
            get { return nonactiveEventBorder; }
        }

        public Color NonActiveFolderEventBorder
        {
            get
            {
                Color c = NonactiveEventBorder;
                return Color.FromArgb(c.A / 3, NonactiveEventBorder.R, NonactiveEventBorder.G, NonactiveEventBorder.B);
            }
        }

        public Color PopupBorder
        {
            get { return popupBorder; }
        }

        public Color PopupBackgroundLeft
        {
            get { return popupBackgroundLeft; }
        }

        public Color PopupBackgroundRight
        {
            get { return popupBackgroundRight; }
        }

        public Color PopupText
        {
            get { return popupText; }
        }

        public Image CreatePreview(int size)
        {
            if (size < 4)
                throw new ArgumentOutOfRangeException("Size cannot be smaller than 4");

            // The caller owns the returned bitmap and is responsible for disposing it.
            Bitmap img = new Bitmap(size, size);
            Graphics g = Graphics.FromImage(img);

            // The fill covers pixels 1..size-3. DrawRectangle also paints the Right and Bottom edges,
            // so the outline spans 1..size-2 and leaves a one-pixel margin on every side.
            Rectangle rc = new Rectangle(1, 1, img.Width - 3, img.Height - 3);

            using (System.Drawing.Drawing2D.LinearGradientBrush brush = new System.Drawing.Drawing2D.LinearGradientBrush(rc, ActiveBackgroundLeft, ActiveBackgroundRight, 45.0f))
            {
                g.FillRectangle(brush, rc);
            }
            using (Pen pen = new Pen(ActiveEventBorder))
            {
                g.DrawRectangle(pen, rc);
            }
            // For size 16, rc starts at (1,1) with width and height 13, so Right and Bottom are
            // 14. Pixels (2,2), (2,13), (13,2) and (13,13) get the border colour, and the outline
            // corners at (1,1), (1,14), (14,1) and (14,14) are cleared, rounding the corners.
            img.SetPixel(rc.Left + 1, rc.Top + 1, ActiveEventBorder);
            img.SetPixel(rc.Left + 1, rc.Bottom - 1, ActiveEventBorder);
            img.SetPixel(rc.Right - 1, rc.Top + 1, ActiveEventBorder);
            img.SetPixel(rc.Right - 1, rc.Bottom - 1, ActiveEventBorder);
            // Color.Empty has zero alpha, so these corner pixels become transparent.
            img.SetPixel(rc.Left, rc.Top, Color.Empty);
            img.SetPixel(rc.Left, rc.Bottom, Color.Empty);
            img.SetPixel(rc.Right, rc.Top, Color.Empty);
            img.SetPixel(rc.Right, rc.Bottom, Color.Empty);

            return img;
        }

        public override int GetHashCode()
        {
            // Hashing and Equals both use only BaseColor, so two presets with the same base colour
            // but different stored colours count as equal.
            return baseColor.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            ColorPreset oth = obj as ColorPreset;
            if (oth != null)
                return BaseColor.Equals(oth.BaseColor);
            return false;

        }
    }
}
