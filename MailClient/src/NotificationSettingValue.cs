/// <summary>
/// Per-setting notification choice: Unknown as the zero default, Force, or Never.
/// </summary>
public enum NotificationSettingValue
{
    Unknown = 0,
    Force = 1,
    Never = 2
}
