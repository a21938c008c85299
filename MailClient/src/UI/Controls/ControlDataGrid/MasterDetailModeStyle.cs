namespace MailClient.UI.Controls.ControlDataGrid
{
    /// <summary>
    /// How the value of a master-detail cell relates to the rows of its detail list.
    /// </summary>
    public enum MasterDetailModeStyle
    {
        /// <summary>The cell holds one detail row itself.</summary>
        OneToOne,
        /// <summary>The cell holds the key of one detail row.</summary>
        OneToN,
        /// <summary>The cell holds a list of detail rows; several can be checked.</summary>
        MToN
    }
}
