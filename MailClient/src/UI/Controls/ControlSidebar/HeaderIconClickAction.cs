namespace MailClient.UI.Controls.ControlSidebar
{
    /// <summary>
    /// Called when an icon in a sidebar box's header is clicked, after its IsSelected has been
    /// toggled.
    /// </summary>
    public delegate void HeaderIconClickAction(SidebarBoxHeaderIconInfo info);
}
