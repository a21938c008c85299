namespace MailClient.UI.Controls.ControlDataGrid
{
    /// <summary>
    /// Whether and how the cells of a column can be edited.
    /// </summary>
    public enum EditModeType
    {
        /// <summary>The cells are edited in place.</summary>
        Editable,
        /// <summary>The cells cannot be edited or selected.</summary>
        ReadOnly,
        /// <summary>The cells cannot be edited, but their text can be selected and copied.</summary>
        ReadOnlyWithSelection,
        /// <summary>Every cell of the column shows its edit control at once.</summary>
        AllCellsSynchronously
    }
}
