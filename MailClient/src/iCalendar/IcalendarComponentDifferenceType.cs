namespace MailClient.iCalendar
{
	/// <summary>
	/// The kind of change one IcalendarComponentDifference records.
	/// </summary>
	public enum IcalendarComponentDifferenceType
	{
		PropertyAdded,
		PropertyRemoved,
		PropertyValueChanged,
		ParameterAdded,
		ParemeterRemoved,
		ParameterValueChanged
	}
}
