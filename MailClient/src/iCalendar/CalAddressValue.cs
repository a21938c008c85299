/*
 * Holds an iCalendar address value twice: as "mailto:" text in data and as a parsed MailAddress in
 * cachedValue. The setter and CacheValue keep the two in step, and equality and hashing look only
 * at the address.
 */
using System;
using MailClient.Mail;

namespace MailClient.iCalendar
{
    public class CalAddressValue : Value
    {
        protected MailAddress cachedValue;

        public CalAddressValue(MailAddress data)
        {
            CalAddressData = data;
        }
        public CalAddressValue(string data)
            : base(data)
        { }

        public MailAddress CalAddressData
        {
            get { return cachedValue; }
            set
            {
                // A null value throws here before either field changes.
                data = "mailto:" + value.Address;
                cachedValue = value;
            }
        }

        protected override void CacheValue()
        {
            // The prefix check ignores case; text without the prefix yields an empty address.
            if (data.StartsWith("mailto:", StringComparison.InvariantCultureIgnoreCase))
                cachedValue = new MailAddress(data.Substring("mailto:".Length));
            else
                cachedValue = new MailAddress("");
        }
        #region Overrides
        public override bool Equals(object obj)
        {
            if (obj is CalAddressValue)
                return ((CalAddressValue)obj).CalAddressData.Address == this.CalAddressData.Address;
            else
                return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // Hashes the same address string that Equals compares, so equal values hash alike.
            return CalAddressData.Address.GetHashCode();
        }

        public override object Clone()
        {
            return new CalAddressValue(this.data);
        }
        #endregion
    }
}
