using System;

namespace MailClient.UI
{
    /// <summary>
    /// One column of an item list: its name (what the list's behaviour recognises it by), its
    /// header text and width.
    /// </summary>
    public class ColumnItem
    {
        private readonly string name;
        private readonly string text;
        private readonly int width;

        public ColumnItem(string name, string text, int width)
        {
            this.name = name;
            this.text = text;
            this.width = width;
        }

        public string Name
        {
            get { return name; }
        }

        public string Text
        {
            get { return text; }
        }

        public int Width
        {
            get { return width; }
        }
    }
}
