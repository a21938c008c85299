using MailClient.Mail;

namespace MailClient.iCalendar
{
	/// <summary>
	/// Represents an iCalendar ATTENDEE property.
	/// </summary>
	public class AttendeeProperty : Property
	{
		#region Constructors

		/// <summary>
		/// Constructs a new AttendeeProperty using the parameters in the specified string.
		/// The property line is parsed and any errors encountered while parsing it are written to the <see cref="Property.ParseResult"/>.
		/// </summary>
		/// <param name="propertyLine">The unparsed property to parse.</param>
		public AttendeeProperty(string propertyLine)
			: base(propertyLine)
		{
		}

		/// <summary>
		/// Constructs a new AttendeeProperty with the specified property name and <see cref="CalAddressValue"/>.
		/// </summary>
		/// <param name="name">The name of the ATTENDEE property.</param>
		/// <param name="value">The attendee's value.</param>
		public AttendeeProperty(string name, CalAddressValue value)
			: base(name, new Value[] { value })
		{
		}

		/// <summary>
		/// Constructs a new AttendeeProperty with the specified property name and <see cref="MailAddress"/>.
		/// The mail address is converted to a <see cref="CalAddressValue"/>.
		/// </summary>
		/// <param name="name">The name of the ATTENDEE property.</param>
		/// <param name="value">The attendee's mail address.</param>
		public AttendeeProperty(string name, MailAddress value)
			: base(name, new Value[] { new CalAddressValue(value) })
		{
		}

		#endregion

		#region Protected methods

		/// <summary>
		/// Constructs a new <see cref="CalAddressValue"/> and initializes it with the specified value.
		/// </summary>
		protected override IValue CreatePropertyValue(string value)
		{
			// Values parsed from a property line become CalAddressValue, so both constructors and
			// parsing yield the same value type for this property.
			return new CalAddressValue(value);
		}

		#endregion
	}
}
