using System;
using System.IO;
using MailClient.Storage.Data;

namespace MailClient.Tests.Accounts
{
	/// <summary>
	/// A profile in a temporary folder for the tests that need the database; opened once per test
	/// run, unless another test opened one before.
	/// </summary>
	public static class TestProfile
	{
		private static readonly object sync = new object();

		public static void Open()
		{
			lock (sync)
			{
				if (Settings.Settings.Instance != null)
					return;
				string folder = Path.Combine(Path.GetTempPath(), "mailclient-tests-" + Guid.NewGuid().ToString("N"));
				Directory.CreateDirectory(folder);
				Settings.Settings.Instance = new Settings.Settings(new DataStore(Path.Combine(folder, "settings.dat")));
			}
		}
	}
}
