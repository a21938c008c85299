using System;

namespace MailClient.Updates;

/// <summary>
/// Raised when an update check has ended.
/// </summary>
public class UpdateCheckFinishedEventArgs : EventArgs
{
}
