using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using MailClient.Storage.Data;

namespace MailClient.Settings
{
    /// <summary>
    /// The profile's settings: named values kept in its settings.dat. Values are read from memory
    /// and every change is written through to the file, so it survives a restart. Numbers are
    /// stored in the invariant culture. Dynamic keys are keys composed at run time (a window's
    /// name with "Left", for example); they are stored like the others.
    /// </summary>
    public class Settings : IDisposable
    {
        /// <summary>
        /// The folder of the profile's databases, ending with a path separator.
        /// </summary>
        private const string dbLocationKey = "DBLocation";

        private const string applicationGuidKey = "ApplicationGUID";

        private static Settings instance;

        private readonly DataStore dataStore;
        private readonly Dictionary<string, string> values;
        private readonly object sync = new object();

        /// <summary>
        /// Loads the settings of the store. A store without a DBLocation gets the folder of its
        /// own file.
        /// </summary>
        public Settings(DataStore dataStore)
        {
            this.dataStore = dataStore;
            this.values = dataStore.GetValues();
            if (GetValue(dbLocationKey, null) == null)
            {
                SetValue(dbLocationKey, Path.GetDirectoryName(dataStore.FileName) + Path.DirectorySeparatorChar);
            }
        }

        /// <summary>
        /// The settings of the running profile; the start sets it.
        /// </summary>
        public static Settings Instance
        {
            get { return instance; }
            set { instance = value; }
        }

        /// <summary>
        /// Identifies the profile; made on first use and kept from then on.
        /// </summary>
        public string ApplicationGUID
        {
            get
            {
                lock (sync)
                {
                    string guid = GetValue(applicationGuidKey, null);
                    if (guid == null)
                    {
                        guid = Guid.NewGuid().ToString();
                        SetValue(applicationGuidKey, guid);
                    }
                    return guid;
                }
            }
        }

        public string GetValue(string key, string defaultValue)
        {
            string value;
            lock (sync)
            {
                return values.TryGetValue(key, out value) && value != null ? value : defaultValue;
            }
        }

        public void SetValue(string key, string value)
        {
            lock (sync)
            {
                string oldValue;
                if (values.TryGetValue(key, out oldValue) && oldValue == value)
                {
                    return;
                }
                dataStore.SetValue(key, value);
                values[key] = value;
            }
        }

        public bool GetBoolValue(string key, bool defaultValue)
        {
            bool value;
            return TryGetBoolValue(key, out value) ? value : defaultValue;
        }

        public bool TryGetBoolValue(string key, out bool value)
        {
            value = false;
            string text = GetValue(key, null);
            return text != null && bool.TryParse(text, out value);
        }

        public void SetBoolValue(string key, bool value)
        {
            SetValue(key, value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// No notifications while a full-screen program runs.
        /// </summary>
        public bool NotificationsDisableFullscreen
        {
            get { return GetBoolValue("NotificationsDisableFullscreen", true); }
        }

        /// <summary>
        /// No notification sound while the main window is active.
        /// </summary>
        public bool NotificationsDisableWhileActiveSound
        {
            get { return GetBoolValue("NotificationsDisableWhileActiveSound", false); }
        }

        /// <summary>
        /// No notification popup while the main window is active.
        /// </summary>
        public bool NotificationsDisableWhileActivePopup
        {
            get { return GetBoolValue("NotificationsDisableWhileActivePopup", false); }
        }

        public int GetIntValue(string key, int defaultValue)
        {
            int value;
            return tryGetIntValue(key, out value) ? value : defaultValue;
        }

        public void SetIntValue(string key, int value)
        {
            SetValue(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public bool GetDynamicKeyBoolValue(string key)
        {
            return GetBoolValue(key, false);
        }

        public bool TryGetDynamicKeyIntValue(string key, out int value)
        {
            return tryGetIntValue(key, out value);
        }

        public void SetDynamicKeyIntValue(string key, int value)
        {
            SetIntValue(key, value);
        }

        public bool TryGetDynamicKeyFloatValue(string key, out float value)
        {
            value = 0;
            string text = GetValue(key, null);
            return text != null && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        public void SetDynamicKeyFloatValue(string key, float value)
        {
            SetValue(key, value.ToString("R", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Whether the MCP server offers the tool of this snake_case name.
        /// </summary>
        public bool GetMcpToolEnabled(string toolName, bool defaultValue)
        {
            return GetBoolValue("McpToolEnabled_" + toolName, defaultValue);
        }

        /// <summary>
        /// Nothing is left to write; the running profile's settings stop being Instance.
        /// </summary>
        public void Dispose()
        {
            if (instance == this)
            {
                instance = null;
            }
        }

        private bool tryGetIntValue(string key, out int value)
        {
            value = 0;
            string text = GetValue(key, null);
            return text != null && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }
    }
}
