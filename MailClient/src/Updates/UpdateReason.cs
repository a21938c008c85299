namespace MailClient.Updates;

/// <summary>
/// Why an update check was started.
/// </summary>
public enum UpdateReason
{
}
