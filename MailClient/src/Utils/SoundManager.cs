/*
 * Provides one shared SoundManager through Instance that plays notification sounds with a
 * MediaPlayer. PlaySound without an argument reads the NotifySoundFilename setting, falling back
 * to sound\new_mail.wav beside the executable. The player and the last file name are kept between
 * calls, so repeating the same file reuses the already opened player.
 */
using System.IO;
using System.Net.Mail;
using System.Windows.Forms;
using System.Media;

using MailClient.Script;
using MailClient.Net.Protocol.Smtp;

namespace MailClient.Utils {
	public sealed class SoundManager {
		// Singleton object
		static private readonly SoundManager instance = new SoundManager();
		
		MediaPlayer soundPlayer;

		string lastFilename;

		public static SoundManager Instance {
			get {
				return instance;
			}
		}

		public MediaPlayer SoundPlayer {
			get {
				return this.soundPlayer;
			}
		}

		public SoundManager() {}

		public void Initialize()
			{
			}
			
		public void PlaySound() {
			this.PlaySound(Settings.Settings.Instance.GetValue("NotifySoundFilename", Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + @"\sound\new_mail.wav"));
		}

		/// <summary>
		/// Plays the file (a notification's sound) unless the "Play sounds" option is off.
		/// </summary>
		public void PlaySound(string filename) {
			if (Settings.Settings.Instance.GetBoolValue("PlaySound", true))
				this.playSound(filename);
		}
		
		void playSound(string filename)
			{
			try {
					// A missing file is not an error here; the system exclamation sound plays
					// instead.
					if (!File.Exists(filename))
						{
						SystemSounds.Exclamation.Play();
						return;
						}
					
					// A new file, or no player yet, opens a fresh player; the previous one is
					// stopped and closed only while it is still playing.
					if (filename != this.lastFilename || soundPlayer == null) {
						if (this.soundPlayer != null && this.soundPlayer.IsPlaying)
							{
							this.soundPlayer.Stop();
							this.soundPlayer.Close();
							}
						soundPlayer = new MediaPlayer();
						soundPlayer.Open(filename);
						this.lastFilename = filename;
					}
					soundPlayer.Play();
				}
			catch
				{
				MailClient.UI.GUIStatus.Instance.AddAction("Sound Alert", Resources.UI.Forms.CanTPlaySound);
				SystemSounds.Exclamation.Play();
				}
			}
		}
	}
