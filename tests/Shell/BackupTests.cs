using System.IO;
using Xunit;

namespace MailClient.Tests.Shell
{
	/// <summary>
	/// The program started on a profile whose backups are turned on.
	/// </summary>
	[Collection("Program")]
	public class BackupTests
	{
		[Fact]
		public void TheBackupsAreScheduledWhenTheProfileOpens()
		{
			using (ProgramHost host = new ProgramHost(program => program.TurnBackupsOn()))
			{
				string agent = host.Program.BackupLaunchAgent();
				Assert.NotNull(agent);
				try
				{
					Assert.Contains("Backup.app/Contents/MacOS/Backup", File.ReadAllText(agent));
					Assert.Contains("-backup", File.ReadAllText(agent));
				}
				finally
				{
					File.Delete(agent);
				}
			}
		}
	}
}
