using System.ComponentModel;

namespace MailClient.UI.Controls.ControlSidebar
{
    /// <summary>
    /// Raised before a details pop-up shows an item: a handler may cancel the pop-up or give it
    /// another value to show.
    /// </summary>
    public class SettingDetailsFormValueEventArgs<DataType> : CancelEventArgs
    {
        private readonly DataType value;
        private object newValue;
        private bool newValueSet;

        public SettingDetailsFormValueEventArgs(DataType value)
        {
            this.value = value;
        }

        /// <summary>
        /// The item under the mouse.
        /// </summary>
        public DataType Value
        {
            get { return value; }
        }

        /// <summary>
        /// What the pop-up shows instead of Value, once set.
        /// </summary>
        public object NewValue
        {
            get { return newValue; }
            set
            {
                newValue = value;
                newValueSet = true;
            }
        }

        public bool NewValueSet
        {
            get { return newValueSet; }
        }
    }
}
