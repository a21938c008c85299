using System.Media;

namespace MailClient.Utils {
	/// <summary>
	/// Plays one sound file (a .wav) for SoundManager: Open names the file, Play starts it
	/// without waiting, Stop ends it and Close lets the file go.
	/// </summary>
	public sealed class MediaPlayer {
		SoundPlayer player;
		bool isPlaying;

		public bool IsPlaying {
			get {
				return this.isPlaying;
			}
		}

		public void Open(string filename) {
			Close();
			this.player = new SoundPlayer(filename);
			this.player.Load();
		}

		public void Play() {
			this.player.Play();
			this.isPlaying = true;
		}

		public void Stop() {
			if (this.player != null)
				this.player.Stop();
			this.isPlaying = false;
		}

		public void Close() {
			Stop();
			if (this.player != null)
				this.player.Dispose();
			this.player = null;
		}
	}
}
