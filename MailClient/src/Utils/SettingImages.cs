/*
 * Builds four state images from one source: the source itself as yes, a grayscale copy crossed by
 * a red X as no, and faded copies of both. Two color matrices do the work. One only scales alpha
 * to 40 percent. The other maps red, green and blue to the same luminance weights and keeps 80
 * percent alpha. The faded no is drawn from the crossed copy so it keeps the X, and the array
 * order fixes which image each property returns.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace MailClient.Utils
{
    /// <summary>
    /// Class for generating yes / no images and alpha channel versions from one input image.
    /// </summary>
    public class SettingImages
    {    
        /// <summary>
        /// Generated images: yes, no, yes with alpha and no with alpha.
        /// </summary>
        private Image[] images;

        /// <summary>
        /// Creates collection of images from input image.
        /// Sets original image, no image with transparency and alpha channel versions.
        /// </summary>
        /// <param name="image">The source image.</param>
        public SettingImages(Image image)
        {
            float del = 2.5f;
            // This is the inset of each cross end from its corner, about 3.54 pixels for a del of
            // 2.5.
            float delX = (float)(Math.Sqrt(2) * del);
            Pen pen = new Pen(Color.Red, 1.8f);
            float alpha = 0.4f;
            float alpha1 = 0.8f;

            ColorMatrix cm;
            ImageAttributes attr = new ImageAttributes();
            cm = new ColorMatrix();
            // Matrix33 multiplies source alpha, so an opaque pixel comes out at 0.4.
            cm.Matrix33 *= alpha;
            attr.SetColorMatrix(cm);

            ImageAttributes attrGray = new ImageAttributes();
            float[][] ptsArray =
              {
                  new float[] {0.3F, 0.3F, 0.3F, 0, 0},
                  new float[] {0.59F, 0.59F, 0.59F, 0, 0},
                  new float[] {0.11F, 0.11F, 0.11F, 0, 0},
                  new float[] {0, 0, 0, 1, 0, 0},
                  new float[] {0, 0, 0, 0, 1, 0},
                  new float[] {0, 0, 0, 0, 0, 1}
              };
            cm = new ColorMatrix(ptsArray);
            cm.Matrix33 *= alpha1;
            attrGray.SetColorMatrix(cm);
            
            // Yes is the caller's image object itself, not a copy.
            Image normal = image;

            Rectangle rect = new Rectangle(0, 0, image.Width, image.Height);
            Image noFirst = new Bitmap(image.Width, image.Height);

            Graphics g = Graphics.FromImage(noFirst);
            g.DrawImage(image,  rect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attrGray);
            // These quality settings come after the gray draw, so they apply to the two lines
            // only.
            g.CompositingQuality = CompositingQuality.HighQuality;
            g.InterpolationMode = InterpolationMode.HighQualityBilinear;
            g.SmoothingMode = SmoothingMode.HighQuality;
            // The lines run top-left to bottom-right, then bottom-left to top-right; the minus one
            // keeps their ends on the last pixel index.
            g.DrawLine(pen, delX, delX, image.Width - delX - 1, image.Height - delX - 1);
            g.DrawLine(pen, delX, image.Height - delX - 1, image.Width - delX - 1, delX);
            
            Image alphaFirst = new Bitmap(image.Width, image.Height);
            g = Graphics.FromImage(alphaFirst);
            g.DrawImage(image, rect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attr);

            Image alphaSecond = new Bitmap(image.Width, image.Height);
            g = Graphics.FromImage(alphaSecond);
            // This draws from noFirst rather than the source, so the faded no keeps both the gray
            // and the X.
            g.DrawImage(noFirst, rect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attr);

            images = new Image[] {normal, noFirst, alphaFirst, alphaSecond};
        }

        public Image Yes
        {
            get { return images[0]; }
        }

        public Image No
        {
            get { return images[1]; }
        }
        
        public Image YesAlpha
        {
            get { return images[2]; }
        }

        public Image NoAlpha
        {
            get { return images[3]; }
        }
    }
}
