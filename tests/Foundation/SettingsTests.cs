/*
 * Checks that Settings values written through a DataStore file in a fresh temporary profile folder
 * read back the same after both are disposed and opened again. It also checks that missing or
 * unparsable values fall back to the defaults the caller gives. Each test instance creates its own
 * folder, and Dispose deletes it with all its contents. open builds a new DataStore on
 * settings.dat and wraps it in Settings.
 */
using System;
using System.IO;
using MailClient.Storage.Data;
using Xunit;

namespace MailClient.Tests.Foundation
{
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// The GUID in the name keeps each test instance's folder apart from other runs.
        /// </summary>
        private readonly string profile = Path.Combine(Path.GetTempPath(), "mc-settings-" + Guid.NewGuid().ToString("N"));

        public SettingsTests()
        {
            Directory.CreateDirectory(profile);
        }

        public void Dispose()
        {
            Directory.Delete(profile, true);
        }

        /// <summary>
        /// Hands the store out through out, so the test can dispose it after the Settings using
        /// block ends and before the same file is opened again.
        /// </summary>
        private Settings.Settings open(out DataStore store)
        {
            store = new DataStore(Path.Combine(profile, "settings.dat"));
            return new Settings.Settings(store);
        }

        [Fact]
        public void SettingsSurviveARestartOfTheProfile()
        {
            DataStore store;
            string guid;
            using (Settings.Settings settings = open(out store))
            {
                settings.SetValue("WorkDayStart", "7:30");
                settings.SetBoolValue("AskBeforeDeletingFolder", false);
                settings.SetIntValue("EmailPreviewZoomFactor", 85);
                settings.SetDynamicKeyIntValue("formMainLeft", -12);
                settings.SetDynamicKeyFloatValue("formMainScaleFactor", 1.25f);
                // Kept so the reopened profile can be checked to give back the same generated GUID
                // rather than a new one.
                guid = settings.ApplicationGUID;
            }
            store.Dispose();

            using (Settings.Settings settings = open(out store))
            {
                Assert.Equal("7:30", settings.GetValue("WorkDayStart", "8:00"));
                Assert.False(settings.GetBoolValue("AskBeforeDeletingFolder", true));
                Assert.Equal(85, settings.GetIntValue("EmailPreviewZoomFactor", 70));
                Assert.True(settings.TryGetDynamicKeyIntValue("formMainLeft", out int left));
                Assert.Equal(-12, left);
                Assert.True(settings.TryGetDynamicKeyFloatValue("formMainScaleFactor", out float scale));
                Assert.Equal(1.25f, scale);
                Assert.Equal(guid, settings.ApplicationGUID);
                // The profile's databases live beside its settings file.
                Assert.Equal(profile + Path.DirectorySeparatorChar, settings.GetValue("DBLocation", null));
            }
            store.Dispose();
        }

        [Fact]
        public void MissingOrUnreadableValuesGiveTheDefaults()
        {
            DataStore store;
            using (Settings.Settings settings = open(out store))
            {
                // An int read of text that does not parse returns the default 5 instead of
                // throwing.
                settings.SetValue("MarkInterval", "soon");
                Assert.Equal(5, settings.GetIntValue("MarkInterval", 5));
                Assert.False(settings.TryGetDynamicKeyIntValue("formMainTop", out int top));
                // A key that was never written makes the TryGet methods return false.
                Assert.False(settings.TryGetBoolValue("CertificatePolicy_00", out bool policy));
                Assert.True(settings.GetBoolValue("PlaySound", true));
                Assert.Null(settings.GetValue("IncomingFilesDir", null));
            }
            store.Dispose();
        }
    }
}
