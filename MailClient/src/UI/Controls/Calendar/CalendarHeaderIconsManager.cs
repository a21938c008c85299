/*
 * Draws a row of small status icons at the right end of a calendar event header: a recurrence or
 * overridden-recurrence mark, a reminder mark, then one gradient swatch per category. Draw first
 * builds the ordered icon list from the event, then paints as many as fit beside the label.
 * Category swatches read their colours from cachedCategories, which Draw refills on each call for
 * an event with categories.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using MailClient.Schedule.Recurrence;
using System.Drawing.Drawing2D;
using MailClient.Categories;
using MailClient.Storage.Application.Event;
using MailClient.Properties;

namespace MailClient.UI.Controls.Calendar {
    public sealed class CalendarHeaderIconsManager {
        private Dictionary<string, Bitmap> cachedIcons;

        private enum IconType {
            Recurrence,
            RecurrenceOverriden,
            Reminder,
            Category,
            Important,
            Attachment
        }

        private static CalendarHeaderIconsManager instance;
        public static CalendarHeaderIconsManager Instance {
            get { return instance; }
        }
        static CalendarHeaderIconsManager() {
            instance = new CalendarHeaderIconsManager();
        }
        /// <summary>
        /// Assigning instance here means the most recently constructed manager replaces the one
        /// returned by Instance.
        /// </summary>
        public CalendarHeaderIconsManager()
            : base() {
            instance = this;
            this.cachedIcons = new Dictionary<string, Bitmap>();
        }


        /// <summary>
        /// Holds a copy of the event's categories in the order their swatches are drawn; Draw
        /// indexes it with num.
        /// </summary>
        private List<ICategory> cachedCategories;
        public void Draw(EventItem eventitem, Graphics graphics, Rectangle rectangleheader, int labelWidth){
            // List order is drawing order from left to right, so when space runs short the
            // trailing category swatches are dropped first.
            List<IconType> icons = new List<IconType>();
			if (eventitem.Type == RecurringItemType.Occurrence) {
                icons.Add(IconType.Recurrence);
            }else if (eventitem.Type == RecurringItemType.Overriden) {
                icons.Add(IconType.RecurrenceOverriden);
            }
			if (eventitem.HasReminder) {
                icons.Add(IconType.Reminder);
            }
			if (eventitem.HasCategory) {
                cachedCategories = new List<ICategory>(eventitem.Categories);
				for (int i = 0; i < cachedCategories.Count; i++) {
                    icons.Add(IconType.Category);
                }
            } 
			int num = 0;
            // Each icon takes a 12px slot; e.g. header width 100 and labelWidth 40 give
            // (100-40-1)/12 = 4 slots, capped by the icon count.
            for (int j = System.Math.Min((rectangleheader.Width - labelWidth - 1) / 12, icons.Count), k = 0; k < j; k++) {
                // Slots are right-aligned: with j = 3, k = 0 starts at Left+61 and k = 2 at
                // Left+85, leaving 5px before the edge.
                Rectangle rect = new Rectangle(rectangleheader.Left + rectangleheader.Width - 3 - ((j - k)*12),
                                               rectangleheader.Top + 2, 10, 10);
                switch (icons[k]) {
					case IconType.Recurrence:
						graphics.DrawImage(Resources.Recurrence, rect);
                        break;
					case IconType.RecurrenceOverriden:
						graphics.DrawImage(Resources.Recurrence_overriden, rect);
                        break;
					case IconType.Reminder:
						graphics.DrawImage(Resources.Reminder, rect);
                        break;
					case IconType.Category:
                        // num advances only on category slots, matching the k-th category entry to
                        // the next category in cachedCategories.
                        ICategory category = cachedCategories[num++];
                        using (LinearGradientBrush gradientBrush = new LinearGradientBrush(rect, category.ColorPreset.ActiveBackgroundLeft, category.ColorPreset.ActiveBackgroundRight, LinearGradientMode.Horizontal)) {
                            graphics.DrawRectangle(Pens.Black, rect);
                            graphics.FillRectangle(gradientBrush, rect);
                        }
						break;
					default:
                        break;
                }
            }
        }
    }
}
