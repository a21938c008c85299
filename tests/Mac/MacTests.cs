/*
 * Exercises macOS-side logic of the mail client. The tests cover the inter-process channel that
 * forwards requests from a second process to the running application of the same profile, word
 * splitting and ranking for Spotlight text, a settings store addressed by registry-style key
 * paths, and checks and copies of notification sound files. A recording IMailClientApplication
 * turns the forwarded calls into strings kept in arrival order. The sound tests write small PCM
 * WAV files into a fresh temporary folder that is deleted afterwards. The settings tests use their
 * own top-level key names so that they do not see each other's values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using MailClient.Interop.MailClientApplication;
using MailClient.Mac.Ipc;
using MailClient.Mac.Spotlight;
using MailClient.UI.Notifications;
using MailClient.Utils;
using Xunit;

namespace MailClient.Tests.Mac
{
    /// <summary>
    /// The macOS code's own logic, run over the macOS stand-in (the test output folder is a bundle
    /// with its Info.plist).
    /// </summary>
    public class MacTests
    {
        /// <summary>
        /// Each void member appends its name and argument to Calls. Ping and PickThemeGroup return
        /// fixed values, so a caller's return path is checked as well.
        /// </summary>
        private class RecordingApplication : IMailClientApplication
        {
            public readonly List<string> Calls = new List<string>();

            public void Activate() => Calls.Add("Activate");
            public void MapiSendMail(string filename) => Calls.Add("MapiSendMail " + filename);
            public void NewMessage(string mailto) => Calls.Add("NewMessage " + mailto);
            public void NewEvent() => Calls.Add("NewEvent");
            public void NewTask() => Calls.Add("NewTask");
            public void NewContact() => Calls.Add("NewContact");
            public void NewNote() => Calls.Add("NewNote");
            public void NewChatMessage() => Calls.Add("NewChatMessage");
            /// <summary>
            /// The element is formatted through ToString, so an enum member name such as Main is
            /// recorded.
            /// </summary>
            public void NewFormMain(UIElement uiElement) => Calls.Add("NewFormMain " + uiElement);
            public void OpenFile(string filename) => Calls.Add("OpenFile " + filename);
            public void OpenFiles(string[] filenames) => Calls.Add("OpenFiles " + string.Join("|", filenames));
            public void OpenMessage(string filename) => Calls.Add("OpenMessage " + filename);
            public void OpenUrl(string url) => Calls.Add("OpenUrl " + url);
            public void OpenItem(string id) => Calls.Add("OpenItem " + id);
            public void Subscribe(string url) => Calls.Add("Subscribe " + url);
            public void StartBackup() => Calls.Add("StartBackup");
            public void OpenCustomUrl(string url) => Calls.Add("OpenCustomUrl " + url);
            public string Ping() => "pong";
            public void ProcessToastNotification(string args) => Calls.Add("ProcessToastNotification " + args);
            public void ApplyTheme(string themeFile) => Calls.Add("ApplyTheme " + themeFile);
            public Task<string> PickThemeGroup() => Task.FromResult("Dark");
            public void Dispose() { }
        }

        [Fact]
        public async Task RequestsOfAnotherProcessReachTheApplicationOfTheirProfileOnly()
        {
            var application = new RecordingApplication();
            // The receiver is bound to the work profile path. The finally block releases it even
            // when an assertion fails, so that a later initialization can succeed.
            NotificationReceiver.Initialize(application, "/profiles/work/");
            try
            {
                using (var client = MailClientApplicationClient.ConnectToPreviousInstance("/profiles/work/"))
                using (var other = MailClientApplicationClient.ConnectToPreviousInstance("/profiles/home/"))
                {
                    Assert.Equal("pong", client.Ping());
                    client.NewMessage("mailto:ann@example.org");
                    client.OpenFiles(new[] { "a.eml", "b.eml" });
                    client.NewFormMain(UIElement.Main);
                    // This call goes to the home profile, which has no receiver in this test, so
                    // no Activate entry may appear in the recording.
                    other.Activate();
                    client.OpenItem("MAIL#42");
                    Assert.Equal("Dark", await client.PickThemeGroup());
                }
            }
            finally
            {
                NotificationReceiver.Uninitialize();
            }

            // The expected calls are exactly the work client's void calls in the order they were
            // sent; Ping and PickThemeGroup return values without recording anything.
            Assert.Equal(new[] { "NewMessage mailto:ann@example.org", "OpenFiles a.eml|b.eml", "NewFormMain Main", "OpenItem MAIL#42" }, application.Calls);
        }

        [Fact]
        public void SpotlightTextIsSplitIntoWordsAndRanked()
        {
            // An apostrophe stays inside a word, while the hyphen, space and exclamation mark
            // split words, so e-mail becomes e and mail and the digit 2 is a word of its own.
            Assert.Equal(new[] { "Don't", "send", "e", "mail", "2", "times" }, TextUtility.TokenizeWords("Don't send e-mail 2 times!"));
            // Ranking ignores case and returns lower case. Mail occurs three times, box twice and
            // inbox once as a separate word, and the count 2 keeps the first two.
            Assert.Equal(new[] { "mail", "box" }, TextUtility.GetTopWords("Mail box. mail BOX mail inbox", 2));
            // A count of zero gives an empty list.
            Assert.Empty(TextUtility.GetTopWords("Mail box", 0));
        }

        [Fact]
        public void SettingsAreKeptInATreeOfKeys()
        {
            // Backslash paths name nested keys: two values share Main, while Compose holds its own
            // Width.
            RegistrySettings.SetValue("Width", 640, @"MacTests\Main");
            RegistrySettings.SetValue("Title", "Inbox", @"MacTests\Main");
            RegistrySettings.SetValue("Width", 300, @"MacTests\Compose");

            Assert.Equal(640, RegistrySettings.GetValue("Width", 0, @"MacTests\Main"));
            Assert.Equal("Inbox", RegistrySettings.GetValue<string>("Title", null, @"MacTests\Main"));
            // A value that is not stored returns the supplied default, here 7.
            Assert.Equal(7, RegistrySettings.GetValue("Height", 7, @"MacTests\Main"));
            // Only the direct children of MacTests are listed. Their order is not fixed, so they
            // are sorted before comparing.
            Assert.Equal(new[] { "Compose", "Main" }, RegistrySettings.GetSubkeys("MacTests").OrderBy(k => k));

            // Removing a subkey also drops its values, while its sibling keeps its own.
            RegistrySettings.RemoveSubkey(@"MacTests\Compose");

            Assert.Equal(new[] { "Main" }, RegistrySettings.GetSubkeys("MacTests"));
            Assert.Equal(0, RegistrySettings.GetValue("Width", 0, @"MacTests\Compose"));
            Assert.Equal(640, RegistrySettings.GetValue("Width", 0, @"MacTests\Main"));
        }

        [Fact]
        public void TheSubkeysAndValuesOfANestedKeyAreListed()
        {
            RegistrySettings.SetValue("Width", 640, @"MacTestsNested\Main\Pane");
            RegistrySettings.SetValue("Title", "Inbox", @"MacTestsNested\Main");

            // GetSubkeys returns only child keys, while GetSubkeyValues returns child key names
            // and value names together: Pane and Title.
            Assert.Equal(new[] { "Pane" }, RegistrySettings.GetSubkeys(@"MacTestsNested\Main"));
            Assert.Equal(new[] { "Pane", "Title" }, RegistrySettings.GetSubkeyValues(@"MacTestsNested\Main").OrderBy(k => k));
        }

        /// <summary>
        /// Writes a mono 8-bit PCM WAV at 8000 samples per second, so each second is 8000 data
        /// bytes. The fill byte sets every sample, so two files of equal length can still differ in
        /// content.
        /// </summary>
        private static string WriteWave(string folder, string name, int seconds, byte fill = 0x80)
        {
            const int rate = 8000;
            var path = Path.Combine(folder, name);
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                // The RIFF size counts everything after this field: 36 header bytes plus the data,
                // for example 8036 for one second.
                writer.Write(36 + rate * seconds);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                // A 16-byte fmt chunk follows: format 1 (PCM), one channel, the sample rate, the
                // byte rate (equal to the rate at one byte per frame), a block align of 1 and 8
                // bits per sample.
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(rate);
                writer.Write(rate);
                writer.Write((short)1);
                writer.Write((short)8);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(rate * seconds);
                writer.Write(Enumerable.Repeat(fill, rate * seconds).ToArray());
            }
            return path;
        }

        [Fact]
        public void SoundFilesAreCheckedAndCopiedIntoTheSoundFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "mactests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var chime = WriteWave(folder, "chime.wav", 1);
                // The duration comes back through the out parameter and is compared to three
                // decimal places.
                Assert.Equal(NotificationSoundFile.Compatibility.Playable, NotificationSoundFile.Check(chime, out var seconds));
                Assert.Equal(1.0, seconds, 3);
                // A 30-second file is reported as too long, while one second is playable.
                Assert.Equal(NotificationSoundFile.Compatibility.TooLong, NotificationSoundFile.Check(WriteWave(folder, "long.wav", 30), out _));
                File.WriteAllText(Path.Combine(folder, "notes.wav"), "not a sound");
                // A text file with a .wav name is reported as Unreadable rather than throwing.
                Assert.Equal(NotificationSoundFile.Compatibility.Unreadable, NotificationSoundFile.Check(Path.Combine(folder, "notes.wav"), out _));

                var sounds = Path.Combine(folder, "Sounds");
                // The Sounds folder does not exist yet. The copy lands there under the source
                // file's name, and its path is returned.
                var stored = NotificationSoundFile.CopyToSoundFolderKeepingExistingFiles(chime, sounds);
                Assert.Equal(Path.Combine(sounds, "chime.wav"), stored);
                // The same sound again keeps the stored copy; another sound of that name gets a numbered one.
                Assert.Equal(stored, NotificationSoundFile.CopyToSoundFolderKeepingExistingFiles(chime, sounds));
                // This file has the same name and length but a fill of 0x70, so its content
                // differs and the stored chime must be kept.
                var otherChime = WriteWave(Directory.CreateDirectory(Path.Combine(folder, "other")).FullName, "chime.wav", 1, 0x70);
                Assert.Equal(Path.Combine(sounds, "chime_1.wav"), NotificationSoundFile.CopyToSoundFolderKeepingExistingFiles(otherChime, sounds));

                // With both flags false the existing destination is reported and left alone. With
                // the fourth argument true the copy replaces it, which the byte comparison
                // confirms.
                Assert.Equal(NotificationSoundFile.CopyResult.DestinationExists, NotificationSoundFile.CopyToSoundFolder(chime, stored, false, false, out _));
                Assert.Equal(NotificationSoundFile.CopyResult.Copied, NotificationSoundFile.CopyToSoundFolder(otherChime, stored, false, true, out _));
                Assert.Equal(File.ReadAllBytes(otherChime), File.ReadAllBytes(stored));
            }
            finally
            {
                // The recursive delete removes the generated WAV files, the other folder and the
                // Sounds folder.
                Directory.Delete(folder, true);
            }
        }
    }
}
