/*
 * Holds top and bottom pixel limits along with the pixels already resized at each end, and can
 * build the limits from a data grid's scroll position.
 */
using System.Drawing;

using MailClient.UI.Controls.ControlDataGrid;

namespace MailClient.UI.Controls.ControlSidebar
{
    public class ResizeInfo
    {
        private int maxTopPixelCount;
        public int MaxTopPixelCount
        {
            get { return maxTopPixelCount; }
            set { maxTopPixelCount = value; }
        }

        private int maxBottomPixelCount;
        public int MaxBottomPixelCount
        {
            get { return maxBottomPixelCount; }
            set { maxBottomPixelCount = value; }
        }

        private int topPixelsResized;
        public int TopPixelsResized
        {
            get { return topPixelsResized; }
            set { topPixelsResized = value; }
        }

        private int bottomPixelsResized;
        public int BottomPixelsResized
        {
            get { return bottomPixelsResized; }
            set { bottomPixelsResized = value; }
        }

        public ResizeInfo(int maxTopPixels, int maxBottomPixels)
            : this(maxTopPixels, maxBottomPixels, 0, 0)
        {
        }

        public ResizeInfo(int maxTopPixels, int maxBottomPixels, int topPixelsResized, int bottomPixelsResized)
        {
            this.maxTopPixelCount = maxTopPixels;
            this.maxBottomPixelCount = maxBottomPixels;

            this.topPixelsResized = topPixelsResized;
            this.bottomPixelsResized = bottomPixelsResized;
        }

        public ResizeInfo(ResizeInfo copyInfo)
            : this(copyInfo.MaxTopPixelCount, copyInfo.MaxBottomPixelCount, copyInfo.TopPixelsResized, copyInfo.BottomPixelsResized)
        {
        }

        public static ResizeInfo FromDatagrid(ControlDataGrid.ControlDataGrid dataGrid)
        {
            // Index of the row under the grid's top-left corner.
            int rowsVisible = dataGrid.GetRow(new Point(0, 0));

            // Pixel height from that row to the last row, minus the part already scrolled past;
            // 100 rows, top row 40, row height 20 and offset 5 give 60 × 20 − 5 = 1195.
            int bottomHight = (dataGrid.RowCount - rowsVisible) * dataGrid.CurrentRowHeight - dataGrid.VerticalOffset;
            // The bottom limit is the amount beyond the client height (1195 against 300 gives
            // 895), otherwise 0; both resized counts start at 0.
            return new ResizeInfo(dataGrid.TopScrollableSpace, (dataGrid.ClientSize.Height < bottomHight) ? bottomHight - dataGrid.ClientSize.Height : 0);
        }
    }
}
