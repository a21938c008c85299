namespace MailClient.Updates;

public partial class NullUpdateManager
{
    /// <summary>
    /// Key of the update-finished event in an event handler list.
    /// </summary>
    private static readonly object UpdateFinishedEvent = new object();
}
