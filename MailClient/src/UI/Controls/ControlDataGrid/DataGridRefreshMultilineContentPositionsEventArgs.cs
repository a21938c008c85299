/*
 * Holds the five values fixed at construction, and each property only returns its field, so every
 * handler of one event sees the same numbers and none can change them.
 */
using System;

namespace MailClient.UI.Controls.ControlDataGrid
{
    /// <summary>
    /// Tells the grid's owner the metrics of a multi-line row (already scaled to the screen), so
    /// it can set the MultiLineContentPosition of each column.
    /// </summary>
    public class DataGridRefreshMultilineContentPositionsEventArgs : EventArgs
    {
        private int contentWidth;
        private int horizontalMargin;
        private int verticalMargin;
        private int maxNumberOfLines;
        private int lineHeight;

        /// <summary>
        /// All five parameters are int and are stored as given, with no check for zero or negative
        /// values, so callers must keep their order.
        /// </summary>
        public DataGridRefreshMultilineContentPositionsEventArgs(int contentWidth, int horizontalMargin, int verticalMargin, int maxNumberOfLines, int lineHeight)
        {
            this.contentWidth = contentWidth;
            this.horizontalMargin = horizontalMargin;
            this.verticalMargin = verticalMargin;
            this.maxNumberOfLines = maxNumberOfLines;
            this.lineHeight = lineHeight;
        }

        public int ContentWidth
        {
            get { return contentWidth; }
        }

        public int HorizontalMargin
        {
            get { return horizontalMargin; }
        }

        public int VerticalMargin
        {
            get { return verticalMargin; }
        }

        /// <summary>
        /// Unlike the widths, margins and line height, this is a count of lines.
        /// </summary>
        public int MaxNumberOfLines
        {
            get { return maxNumberOfLines; }
        }

        public int LineHeight
        {
            get { return lineHeight; }
        }
    }
}
