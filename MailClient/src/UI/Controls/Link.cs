namespace MailClient.UI.Controls
{
    /// <summary>
    /// A link in the text of a ControlLinkLabel: the characters from From on, Length of them.
    /// </summary>
    public class Link
    {
        private readonly int from;
        private readonly int length;

        public Link(int from, int length)
        {
            this.from = from;
            this.length = length;
        }

        public int From
        {
            get { return from; }
        }

        public int Length
        {
            get { return length; }
        }
    }
}
