namespace MailClient.Updates;

/// <summary>
/// Gives the program's update manager. This build has no update service, so it is the
/// NullUpdateManager, which never finds an update.
/// </summary>
public static class UpdateManager
{
    private static readonly IUpdateManager instance = new NullUpdateManager();

    public static IUpdateManager Instance => instance;
}
