namespace MailClient.UI.Backup;

/// <summary>
/// How often the scheduled backup runs (the stored BackupFreq value), in the order
/// BackupManager.ScheduleBackup lists them.
/// </summary>
public enum Frequency
{
	Day1,
	Day3,
	Week1,
	Week2,
	Month1,
	Month2,
	Month3,
	Month6
}
