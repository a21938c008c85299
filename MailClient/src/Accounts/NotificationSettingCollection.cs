using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MailClient.Accounts
{
    /// <summary>
    /// How an account signals new items, by notification name; a name never set reads as
    /// Unknown. Stored with the account configuration.
    /// </summary>
    [Serializable]
    public class NotificationSettingCollection : INotifyPropertyChanged
    {
        private readonly Dictionary<string, NotificationSettingValue> values = new Dictionary<string, NotificationSettingValue>();

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public NotificationSettingValue this[string name]
        {
            get
            {
                NotificationSettingValue value;
                return values.TryGetValue(name, out value) ? value : NotificationSettingValue.Unknown;
            }
            set
            {
                if (this[name] != value)
                {
                    values[name] = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
                }
            }
        }
    }
}
