using System;

namespace MailClient.UI.Notifications
{
	/// <summary>
	/// Plays notification sounds.
	/// </summary>
	public static class SoundPlayer
	{
		/// <summary>
		/// Starts playing a wave file and returns at once. A machine without a sound device plays
		/// nothing.
		/// </summary>
		public static void Play(string path)
		{
			try
			{
				new System.Media.SoundPlayer(path).Play();
			}
			catch (Exception)
			{
				// No sound device, or a file that is not a wave file: the notification goes on
				// without its sound.
			}
		}
	}
}
