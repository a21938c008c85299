using System.Security.Permissions;

namespace MailClient.UI.Controls
{
    /// <summary>
    /// The ListView control with fixed resizing.
    /// </summary>
    public class ListViewEx2 : System.Windows.Forms.ListView
    {
        /// <summary>
        /// Setting this to false stops the last-column resize that runs on every paint message.
        /// </summary>
        public bool InterceptPaintMessage { set { interceptPaintMessage = value; } }
        private bool interceptPaintMessage = true;

        /// <summary>Initializes a new instance of the <see cref="ListViewEx2" /> class.</summary>
        public ListViewEx2()
        {
            // The column width is reset on every paint, so buffered painting keeps that repeated
            // resize from flickering.
            this.DoubleBuffered = true;
            this.SetStyle(System.Windows.Forms.ControlStyles.OptimizedDoubleBuffer, true);
            this.SetStyle(System.Windows.Forms.ControlStyles.AllPaintingInWmPaint, true);
        }

        protected override void WndProc(ref System.Windows.Forms.Message message)
        {
            if (interceptPaintMessage)
            {
                switch (message.Msg)
                {
                    case 15: //WM_PAINT
                        // Only Details view shows columns. With no columns there is no last one to
                        // resize.
                        if (View == System.Windows.Forms.View.Details && Columns.Count > 0)
                        {
                            //last column keep -2
                            Columns[Columns.Count - 1].Width = -2;
                        }
                        break;
                }
            }
            //Now that we're done, pass the message on to the base.
            base.WndProc(ref message);
        }
    }

}
