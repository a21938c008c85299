namespace MailClient.UI.Controls.ControlDataGrid
{
    /// <summary>
    /// What starts editing a cell.
    /// </summary>
    public enum EditStyleType
    {
        /// <summary>Editing starts as soon as the cell is selected.</summary>
        Immediately,
        /// <summary>Editing starts on a click on the selected cell.</summary>
        OnClick,
        /// <summary>Editing starts on a double click.</summary>
        DoubleClick,
        /// <summary>The cell is a check box that a click toggles.</summary>
        CheckBox
    }
}
