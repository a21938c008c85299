/*
 * Draws small status icons at the right end of an event or contact header: recurrence, reminder
 * and one colour swatch per category. Each public Draw overload turns an item into a list of icon
 * kinds plus its categories. The private Draw lays these out packed against the right edge, keeps
 * the first ones in list order and drops the rest when space beside the label runs out. A single
 * shared instance holds image attributes and pens built once, which fade icons when the header is
 * inactive.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using MailClient.Categories;
using MailClient.Schedule.Recurrence;
using MailClient.Storage.Application.Contact;
using MailClient.Storage.Application.Event;

namespace MailClient.UI.Controls
{
    public sealed class HeaderIconsManager
    {
        private static HeaderIconsManager instance;

        public static HeaderIconsManager Instance
        {
            get { return instance; }
        }

        static HeaderIconsManager()
        {
            instance = new HeaderIconsManager();
        }

        readonly byte nonActiveAlpha = 160;

        Dictionary<string, Bitmap> cachedIcons;

        ImageAttributes activeImage;
        ImageAttributes nonActiveImage;

        Pen activePen;
        Pen nonActivePen;

        private HeaderIconsManager()
        {
            instance = this;
            cachedIcons = new Dictionary<string, Bitmap>();

            this.activeImage = new ImageAttributes();
            this.nonActiveImage = new ImageAttributes();

            var cm = new ColorMatrix();
            // Scales the alpha entry of an identity colour matrix by 160/255, so bitmaps drawn
            // with nonActiveImage keep about 63% of their opacity.
            cm.Matrix33 *= nonActiveAlpha / 255.0f;

            nonActiveImage.SetColorMatrix(cm);

            activePen = Pens.Black;
            // Pens.Black is a shared system pen whose colour cannot be changed, so it is cloned
            // before its alpha is set to 160.
            nonActivePen = (Pen)activePen.Clone();
            nonActivePen.Color = Color.FromArgb(nonActiveAlpha, nonActivePen.Color);
        }

        public void Draw(EventItem item, Graphics graphics, Rectangle rectangleheader, int labelWidth, bool active)
        {
            List<IconType> listIcons = new List<IconType>();
            List<ICategory> listCategories = new List<ICategory>();

            // Recurrence kinds are mutually exclusive and are added first, so they are the first
            // kept when the header is narrow.
            if (item.Type == RecurringItemType.Occurrence)
                listIcons.Add(IconType.Recurrence);
            else if (item.Type == RecurringItemType.Overriden)
                listIcons.Add(IconType.RecurrenceOverriden);

            if(item.HasReminder)
                listIcons.Add(IconType.Reminder);

            if (item.HasCategory)
            {
                listCategories = new List<ICategory>(item.Categories);
                // One Category entry is added per category, and the private Draw pairs these
                // entries with listCategories in order through its own index.
                for (int i = 0; i < listCategories.Count; i++)
                    listIcons.Add(IconType.Category);
            }
            Draw(listIcons, listCategories, graphics, rectangleheader, labelWidth, active);
        }

        public void Draw(ContactItem item, Graphics graphics, Rectangle rectangleheader, int labelWidth)
        {
            List<IconType> listIcons = new List<IconType>();
            List<ICategory> listCategories = new List<ICategory>();

            // Contacts only get category swatches, and they are always drawn in the active style.
            listCategories = new List<ICategory>(item.Categories);
            for (int i = 0; i < listCategories.Count; i++)
                listIcons.Add(IconType.Category);

            Draw(listIcons, listCategories, graphics, rectangleheader, labelWidth, true);
        }

        void Draw(List<IconType> listIcons, List<ICategory> listCategories,  Graphics graphics, Rectangle rectangleheader, int labelWidth, bool active)
        {
            const Double percent = 0.67;
            const Double percentBetweenImages = 1.2;

            // An empty list draws nothing.
            if(listIcons.Count <= 0)
                return;

            // For example, with height 30, width 200 and labelWidth 100: sizeImage is 20, multY is
            // Top+5, plusX is ceil(24)=24, and maxImages is min(99/24=4, count).
            int sizeImage = (int)(rectangleheader.Height * percent);

            int multY = rectangleheader.Top + (rectangleheader.Height - sizeImage) / 2;
            int plusX = (int)Math.Ceiling(sizeImage * percentBetweenImages);

            // If the width is not greater than labelWidth, the quotient is zero or negative and
            // the loop draws nothing.
            int maxImages = Math.Min((rectangleheader.Width - labelWidth - 1) / plusX, listIcons.Count);
            int categoryIndex = 0;
            for(int i = 0; i < maxImages; i++)
            {
                // The last kept icon ends at the right edge, and each earlier one steps left by
                // plusX. With three icons and the numbers above, they start at Right-68, Right-44
                // and Right-20, leaving 4-pixel gaps.
                Rectangle rect = new Rectangle(rectangleheader.Right - sizeImage - (maxImages - i - 1)* plusX ,multY, sizeImage, sizeImage);
                switch (listIcons[i])
                {
                    case IconType.Recurrence:
                        DrawIcon(graphics, MailClient.Properties.Resources.Recurrence, rect, active);
                        break;
                    case IconType.RecurrenceOverriden:
                        DrawIcon(graphics, MailClient.Properties.Resources.Recurrence_overriden, rect, active);
                        break;
                    case IconType.Reminder:
                        DrawIcon(graphics, MailClient.Properties.Resources.Reminder, rect, active);
                        break;
                    case IconType.Category:
                        // Swatches consume categories in list order, so categories past maxImages
                        // are never drawn.
                        ICategory category = listCategories[categoryIndex++];
                        
                        Color colorOuterLeft = active ? category.ColorPreset.ActiveBackgroundLeft : category.ColorPreset.NonActiveFolderBackgroundLeft;
                        Color colorOuterRight = active ? category.ColorPreset.ActiveBackgroundRight : category.ColorPreset.NonActiveFolderBackgroundRight;
                        
                        
                        // The gradient brush is disposed after filling, while the outline pen is a
                        // shared field and stays alive.
                        using (LinearGradientBrush	singleBrush1 = new LinearGradientBrush(rect, colorOuterLeft, colorOuterRight, LinearGradientMode.Horizontal))
                            graphics.FillRectangle((Brush)singleBrush1, rect);
                        graphics.DrawRectangle(active ? activePen : nonActivePen, rect);
                        break;
                }
            }

        }

        void DrawIcon(Graphics graphics, Image image, Rectangle rect, bool active)
        {
            // Scales the whole image into rect, applying the faded attributes when inactive.
            graphics.DrawImage(image, rect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, active ? activeImage : nonActiveImage);
        }

        enum IconType
        {
            Recurrence,
            RecurrenceOverriden,
            Reminder,
            Category,
            Important,
            Attachment
        }
    }
}
