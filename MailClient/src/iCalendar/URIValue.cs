/*
 * iCalendar URI value whose text is the URI itself. URIData reads and writes the base Data,
 * equality and hashing use that string, and Clone builds a new value from the raw data.
 */
using System;
using MailClient.Storage.Serialize;

namespace MailClient.iCalendar
{
    /// <summary>
    /// iCalendar uri value classs.
    /// </summary>
    public class URIValue : Value
    {
        public URIValue( string uri )
            : base( uri )
        {
        }

        /// <summary>
        /// Gets or sets the URI data.
        /// </summary>
        /// <value>The URI data.</value>
        public string URIData
        {
            get { return Data; }
            set { Data = value; }
        }

        /// <summary>
        /// Two URIValues are equal when their strings are equal, compared with ordinal string
        /// equality. For other types the base class decides.
        /// </summary>
        public override bool Equals( object obj )
        {
            URIValue value = obj as URIValue;
            if ( value != null )
                return value.URIData == URIData;
            return base.Equals( obj );
        }

        public override int GetHashCode()
        {
            return URIData.GetHashCode();
        }

        public override object Clone()
        {
            return new URIValue( data );
        }
    }
}
