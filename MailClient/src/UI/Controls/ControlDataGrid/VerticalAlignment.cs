namespace MailClient.UI.Controls.ControlDataGrid
{
    /// <summary>
    /// Where the content of a cell stands within the row's height.
    /// </summary>
    public enum VerticalAlignment
    {
        Top,
        Center,
        Bottom
    }
}
