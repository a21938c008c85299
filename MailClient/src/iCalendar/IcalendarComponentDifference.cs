/*
 * Records one immutable difference between two calendar components: a difference type, plus the
 * property and the parameter it concerns, each paired with its old counterpart. All five fields
 * are set once in the constructor and are read through getters only. Which references a caller
 * fills in depends on the difference type.
 */
namespace MailClient.iCalendar
{
    public class IcalendarComponentDifference
    {

        private readonly IcalendarComponentDifferenceType differenceType;

        private readonly IProperty property;

        private readonly IProperty oldValuesProperty;

        private readonly IParameter parameter;

        private readonly IParameter oldValuesParameter;
		
		public IcalendarComponentDifferenceType DifferenceType
		{
			get { return differenceType; }
		}
		
		public IProperty Property
		{
			get { return property; }
		}
		
		public IProperty OldValuesProperty
		{
			get { return oldValuesProperty; }
		}
		
		public IParameter Parameter
		{
			get { return parameter; }
		}
		
		public IParameter OldValuesParameter
		{
			get { return oldValuesParameter; }
		}
		
		/// <summary>
		/// No argument is checked; every value is stored as given.
		/// </summary>
		public IcalendarComponentDifference(IcalendarComponentDifferenceType differenceType, IProperty property, IProperty oldValuesProperty, IParameter parameter, IParameter oldValuesParameter)
		{
			this.differenceType = differenceType;
			this.property = property;
			this.oldValuesProperty = oldValuesProperty;
			this.parameter = parameter;
			this.oldValuesParameter = oldValuesParameter;
		}
    }
}
