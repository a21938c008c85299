using System.Drawing;
using System.Windows.Forms;

namespace MailClient.UI.Controls.ControlDataGrid
{
    /// <summary>
    /// Where a column's content stands in a multi-line row: its line, its order on the line, its
    /// width (or the width of its text when AutoSize), its margins, colour and text flags
    /// (TextFormatFlags.Right puts it at the right end of the line).
    /// </summary>
    public class DataGridMultiLineContentPosition
    {
        private int rowIndex;
        private int xPosition;
        private int width;
        private Padding margin;
        private bool autoSize;
        private Color color;
        private TextFormatFlags textFlags;

        public DataGridMultiLineContentPosition(int rowIndex, int xPosition, int width, Padding margin, bool autoSize, Color color, TextFormatFlags textFlags)
        {
            this.rowIndex = rowIndex;
            this.xPosition = xPosition;
            this.width = width;
            this.margin = margin;
            this.autoSize = autoSize;
            this.color = color;
            this.textFlags = textFlags;
        }

        public int RowIndex
        {
            get { return rowIndex; }
        }

        public int XPosition
        {
            get { return xPosition; }
        }

        public int Width
        {
            get { return width; }
        }

        public Padding Margin
        {
            get { return margin; }
        }

        public bool AutoSize
        {
            get { return autoSize; }
        }

        public Color Color
        {
            get { return color; }
        }

        public TextFormatFlags TextFlags
        {
            get { return textFlags; }
        }
    }
}
