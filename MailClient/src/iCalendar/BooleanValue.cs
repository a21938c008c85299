using System;
using MailClient.Storage.Serialize;

namespace MailClient.iCalendar
{
    /// <summary>
    /// iCalendar boolean value classs.
    /// </summary>
    public class BooleanValue : Value
    {
        /// <summary>
        /// Mirrors data. The setter updates both, and CacheValue refills this field from the
        /// string.
        /// </summary>
        protected bool cachedValue;

        /// <summary>
        /// Inits an instance of BooleanValue by boolean value.
        /// </summary>
        public BooleanValue( bool data )
        {
            BooleanData = data;
        }

        /// <summary>
        /// Inits an instance of BooleanValue by string representation of boolean value.
        /// </summary>
        public BooleanValue( string data )
            : base( data )
        {
        }

        /// <summary>
        /// Gets or sets the boolean data.
        /// </summary>
        /// <value>The boolean data.</value>
        public bool BooleanData
        {
            get
            {
                return cachedValue;
            }
            set
            {
                // Writes the canonical uppercase form, so the serialized text always matches the
                // cached flag.
                data = value ? "TRUE" : "FALSE";
                cachedValue = value;
            }
        }

        /// <summary>
        /// Parses string representation of boolean value and caches it.
        /// </summary>
        protected override void CacheValue()
        {
            // Only "TRUE", ignoring case, yields true. Any other text, including malformed values,
            // becomes false.
            cachedValue = data.Equals( "TRUE", StringComparison.InvariantCultureIgnoreCase );
        }

        public override bool Equals( object obj )
        {
            BooleanValue value = obj as BooleanValue;
            // Compares the parsed flags, so "true" and "TRUE" are equal.
            if ( value != null )
                return value.BooleanData == BooleanData;
            return base.Equals( obj );
        }

        public override int GetHashCode()
        {
            return BooleanData.GetHashCode();
        }

        public override object Clone()
        {
            // Copies the raw string, so the clone reparses it rather than copying cachedValue.
            return new BooleanValue( data );
        }

    }
}
