using System;

namespace MailClient.UI.Notifications
{
	/// <summary>
	/// Plays notification sounds.
	/// </summary>
	public static class SoundPlayer
	{
		/// <summary>
		/// Starts playing a wave file and returns at once, through the program's SoundManager:
		/// nothing plays while the "Play sounds" option is off.
		/// </summary>
		public static void Play(string path)
		{
			Utils.SoundManager.Instance.PlaySound(path);
		}
	}
}
