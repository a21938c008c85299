namespace MailClient.Updates;

/// <summary>
/// A file that an update has downloaded.
/// </summary>
public class UpdateFileItem
{
}
