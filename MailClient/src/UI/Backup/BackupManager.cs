/*
 * Keeps backup settings in registry-backed properties and turns them into scheduled runs of a
 * helper backup app, or into a restore that starts after this process exits. Each setting is read
 * through RegistrySettings with a built-in default. ScheduleBackup maps the stored frequency to an
 * Integration scheduling call. The argument builders chain ListHelper.AddIf to assemble command
 * lines. The constructor calls ScheduleBackup for setups recorded below version 8.0.0.0.
 */
using MailClient.Logging;
using MailClient.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using MailClient.ErrorReporter;
using MailClient.Resources.UI;
using MailClient.Licensing.MicrosoftStore;

namespace MailClient.UI.Backup;

public class BackupManager
{
	private static readonly Version DbBackupIntegratedVersion = new Version("8.0.0.0");
	private const string BackupTaskSetupVersionRegistryKey = "BackupTaskSetupVersion";
	private const string DbBackupRelativePath = "Backup.app";

	private readonly string brandName;
	private readonly string applicationExecutablePath;

	public BackupManager(string brandName, string applicationExecutablePath, IErrorReporterFactory errorReporterFactory)
	{
		this.brandName = brandName;
		this.applicationExecutablePath = applicationExecutablePath;

		// The constructor stores no new BackupTaskSetupVersion, so this check runs again on every
		// construction.
		if (ShouldSchedulePreVersion8BackupUpgrade(BackupEnabled, RuntimeInformation.IsOSPlatform(OSPlatform.OSX), MicrosoftStoreAPI.IsPackagedApp(), BackupTaskSetupVersion))
		{
			ScheduleBackup();
		}
	}

	internal static bool ShouldSchedulePreVersion8BackupUpgrade(bool backupEnabled, bool isMacOS, bool isPackagedApp, Version backupTaskSetupVersion)
	{
		return backupEnabled && !isMacOS && !isPackagedApp &&
			backupTaskSetupVersion < DbBackupIntegratedVersion;
	}

	public string BackupLastDate
	{
		get => RegistrySettings.GetValue("BackupLastDate", Resources.UI.Forms.NeverBackedUp, null);
		set => RegistrySettings.SetValue("BackupLastDate", value, null);
	}

	public string BackupTargetDirectory
	{
		// By default the target is a folder named after brandName inside the user's Documents
		// folder.
		get => RegistrySettings.GetValue("BackupTargetDirectory", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), brandName), null);
		set => RegistrySettings.SetValue("BackupTargetDirectory", value, null);
	}

	public int BackupFrequency
	{
		// The value is stored as an int and cast to Frequency in ScheduleBackup. A value matching
		// no case there schedules nothing.
		get => RegistrySettings.GetValue("BackupFreq", 3, null);
		set => RegistrySettings.SetValue("BackupFreq", value, null);
	}

	public int BackupPreserveCount
	{
		get => RegistrySettings.GetValue("BackupPreserveNumber", 1, null);
		set => RegistrySettings.SetValue("BackupPreserveNumber", value, null);
	}

	public bool BackupEnabled
	{
		// The flag is stored as 0 or 1. On read, any positive value counts as enabled.
		get => RegistrySettings.GetValue("BackupIsEnabled", 0, null) > 0;
		set => RegistrySettings.SetValue("BackupIsEnabled", value ? 1 : 0, null);
	}

	public Version BackupTaskSetupVersion
	{
		get => Version.TryParse(RegistrySettings.GetValue(BackupTaskSetupVersionRegistryKey, string.Empty, null), out var version) ? version : new Version("0.0.0.0");
		set => RegistrySettings.SetValue(BackupTaskSetupVersionRegistryKey, value.ToString(), null);
	}

	public void ExecuteRestore()
	{
		try
		{
			Log.WriteLine("Executing restore");
			var path = Integration.BundlePath;
			var arguments = GetRestoreArguments(false, true);
			DoExecuteRestore(path, arguments);
		}
		catch (Exception e)
		{
			// Failures are reported automatically and not rethrown, so callers never see the
			// exception.
			Program.ErrorReporterFactory.Create().ReportException(e, ReporterMode.SendAutomatically);
		}
	}

	/// <summary>
	/// The first ".." drops the executable's file name and the second drops its folder. For
	/// example, /A/Contents/MacOS/app gives /A/Contents/Helpers.
	/// </summary>
	private string BackupToolDirectory => Path.GetFullPath(Path.Combine(Environment.ProcessPath, "..", "..", "Helpers"));

	public void ScheduleBackup()
	{
		var relativeBackupApplicationPath = Path.Combine(DbBackupRelativePath, "Contents/MacOS/Backup");
		var backupApplicationPath = Path.Combine(BackupToolDirectory, relativeBackupApplicationPath);

		// When backup is disabled, any launch agents registered for the backup app path are
		// removed and nothing is scheduled.
		if (!BackupEnabled)
		{
			Integration.RemoveAllLaunchAgentsForFilename(backupApplicationPath, true);
			return;
		}

		var bundleId = Integration.BackupBundleIdentifier;
		var backupFrequency = (Frequency)BackupFrequency;
		var backupArguments = GetBackupArguments(true, false);
		var now = DateTime.Now;
		// The first run is at 10:00 local time today. If the option key is pressed, it is one
		// minute from now instead.
		var firstSchedule = UIUtils.IsOptionPressed ? DateTime.Now.AddMinutes(1) : new DateTime(now.Year, now.Month, now.Day, 10, 0, 0);

		// Frequencies not listed fall through to default. That path neither schedules a run nor
		// removes existing agents.
		switch (backupFrequency)
		{
			case Frequency.Day1:
				Integration.RunEveryDay(bundleId, backupApplicationPath, backupArguments, firstSchedule);
				break;
			case Frequency.Day3:
				Integration.RunEveryNthDay(bundleId, backupApplicationPath, 3, backupArguments, firstSchedule);
				break;
			case Frequency.Week1:
				Integration.RunEveryNthWeek(bundleId, backupApplicationPath, backupArguments, 1, firstSchedule);
				break;
			case Frequency.Week2:
				Integration.RunEveryNthWeek(bundleId, backupApplicationPath, backupArguments, 2, firstSchedule);
				break;
			case Frequency.Month1:
				Integration.RunEveryMonth(bundleId, backupApplicationPath, backupArguments, firstSchedule);
				break;
			case Frequency.Month2:
				Integration.RunEveryNthMonth(bundleId, backupApplicationPath, backupArguments, 2, firstSchedule);
				break;
			case Frequency.Month3:
				Integration.RunEveryNthMonth(bundleId, backupApplicationPath, backupArguments, 3, firstSchedule);
				break;
			case Frequency.Month6:
				Integration.RunEveryNthMonth(bundleId, backupApplicationPath, backupArguments, 6, firstSchedule);
				break;
			default: break;
		}
	}

	public void DoExecuteRestore(string path, string[] arguments)
	{
		// The restore app is launched only after the process with this ID terminates.
		Integration.LaunchApplicationWhenProcessTerminates(Environment.ProcessId, path, arguments);
	}

	private string[] GetBackupArguments(bool silent, bool executeMailClient)
	{
		// "/dbbackup" and "-backup" are always present, and the optional flags follow in a fixed
		// order. For example, (true, false) gives ["/dbbackup", "-backup", "-silence"].
		return new List<string>().AddIf(true, "/dbbackup").AddIf(true, "-backup").AddIf(silent, "-silence").AddIf(executeMailClient, "-executeClient").ToArray();
	}

	private string[] GetRestoreArguments(bool silent, bool executeMailClient)
	{
		return new List<string>().AddIf(true, "/dbbackup").AddIf(true, "-restore").AddIf(silent, "-silence").AddIf(executeMailClient, "-executeClient").ToArray();
	}

	private int GetDayOfMonth()
	{
		return 1;
	}
}

static class ListHelper
{
	/// <summary>
	/// Returns the same list it was given, so calls can be chained.
	/// </summary>
	public static List<T> AddIf<T>(this List<T> list, bool condition, T value)
	{
		if (condition)
		{
			list.Add(value);
		}

		return list;
	}
}
