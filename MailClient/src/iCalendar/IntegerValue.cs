/*
 * Holds an iCalendar integer value as both text and a cached int, which the setter and CacheValue
 * keep in step.
 */
using System;
using MailClient.Mail.Headers;

namespace MailClient.iCalendar
{
    /// <summary>
    /// Represents value that is an integer ("value-integer")
    /// </summary>
    public  class IntegerValue : Value
    {
        protected int cachedValue;

        public IntegerValue(int data)            
        {
            // The setter writes the text form and the cache together, so Compose and IntegerData
            // agree.
            IntegerData = data;          
        }               

        public IntegerValue(string data)
            : base(data)
        {
        }

        /// <summary>
        /// Value
        /// </summary>
        public int IntegerData
        {
            get
            {
                return cachedValue;
            }
            set
            {
                data = value.ToString();
                cachedValue = value;
            }
        }

        protected override void CacheValue()
        {
            // Convert.ToInt32 throws on non-numeric text and yields 0 for null.
            cachedValue = Convert.ToInt32(data);
        }

       

        public override bool Equals(object obj)
        {
            IntegerValue val = obj as IntegerValue;
            if (val != null)
                return val.IntegerData == this.IntegerData;
            // Values of other types are compared by the base class.
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return IntegerData.GetHashCode();
        }

        public override object Clone()
        {
            // The clone is rebuilt from the stored text rather than from the cached int.
            return new IntegerValue(this.data);
        }
        
    }
}
