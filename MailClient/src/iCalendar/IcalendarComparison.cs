/*
 * Lists the differences between a base iCalendar schedule component and a new one. Properties are
 * paired first, and then the parameters of each matched pair are compared. Caller-supplied lists
 * name the properties and parameters to skip. Each result is an IcalendarComponentDifference typed
 * as added, removed or value-changed, for a property or a parameter. A static table of parameter
 * defaults, filled in the static constructor for ATTENDEE, lets a parameter found on one side only
 * count as no change when it holds its default value.
 */
using System;
using System.Collections.Generic;
using MailClient.iCalendar;

namespace MailClient.iCalendar
{
	public class IcalendarComparison
	{
		//+++ Fields
		private static readonly Dictionary<String, Dictionary<String, String>> defaultParameterValues;

		//--- Fields

		static IcalendarComparison()
		{
			// Maps capitalized property names to capitalized parameter names and their default
			// values. The checks below compare a value with its default without regard to case.
			defaultParameterValues = new Dictionary<string,Dictionary<string,string>>();
			Dictionary<string, string> dict = new Dictionary<string,string>();
			defaultParameterValues.Add( "ATTENDEE", dict );
			dict.Add( "CUTYPE", "INDIVIDUAL" );
			dict.Add( "ROLE", "REQ-PARTICIPANT" );
			dict.Add( "PARTSTAT", "NEEDS-ACTION" );
		}

		public IcalendarComparison()
		{		
		}

		//+++ Functions
		public static List<IcalendarComponentDifference> CompareComponents(
			ScheduleComponent baseComponent, ScheduleComponent newComponent, IList<String> ignoredPropertyList, IList<String> ignoredParameters )
		{
			List<IcalendarComponentDifference> differences = new List<IcalendarComponentDifference>();
			// Base properties left in this list once the loop ends are reported as removed unless ignored.
			List<IProperty> remProperties = new List<IProperty>( baseComponent.Properties );
			foreach ( IProperty property in newComponent.Properties )
			{
				if ( ignoredPropertyList.Contains( property.CapitalizedName ) )
				{
					continue;
				}
				IProperty matchingProperty = null;

				// When a name occurs at most once on each side, properties are paired by name
				// alone and a changed value is reported. When either side repeats the name,
				// pairing needs both the name and equal values. A changed value among repeats
				// therefore shows up as one addition plus one removal.
				if ( newComponent.Properties.FindAll( property.CapitalizedName ).Count <= 1
					&& baseComponent.Properties.FindAll( property.CapitalizedName ).Count <= 1 )
				{
					// if there is only one such property in each component
					// we compare them by name only
					matchingProperty = baseComponent.Properties.Find( property.CapitalizedName );
					if ( matchingProperty != null )
					{
						remProperties.Remove( matchingProperty );
						// compare their values
						if ( !property.Values.Equals( matchingProperty.Values ) )
						{
							differences.Add( new IcalendarComponentDifference( IcalendarComponentDifferenceType.PropertyValueChanged, property, matchingProperty, null, null ) );
						}
						// compare their parameters
						differences.AddRange( CompareParameters( matchingProperty, property, ignoredParameters ) );
					}
				}
				else
				{
					// there are more such properties in any component
					// we must compare them by name and value
					foreach ( IProperty oMatch in baseComponent.Properties )
					{
						// The first base property with this name and equal values is taken. The
						// scan runs over all base properties, not over remProperties, so two
						// identical new properties can both match the same base property.
						if ( oMatch.CapitalizedName == property.CapitalizedName )
						{
							if ( property.Values.Equals(oMatch.Values))
							{
								matchingProperty = oMatch;
								remProperties.Remove( matchingProperty );
								differences.AddRange( CompareParameters( matchingProperty, property, ignoredParameters ) );
								break;
							}
						}
					}

				}

				// Also reached in the single-name case when the base component has no property of
				// that name.
				if ( matchingProperty == null )
				{
					// no matching property found
					// the property has been added/changed
					differences.Add( new IcalendarComponentDifference(
						IcalendarComponentDifferenceType.PropertyAdded, property, null, null, null ) );
				}

			}
			// look for remaining properties - those not ignored are removed
			foreach ( IProperty property in remProperties )
			{
				// An ignored name is skipped here as well, because its base property was never
				// paired in the loop above and would otherwise be reported as removed.
				if ( ignoredPropertyList.Contains( property.CapitalizedName ) )
				{
					continue;
				}
				differences.Add( new IcalendarComponentDifference(
					IcalendarComponentDifferenceType.PropertyRemoved, null, property, null, null ) );
			}
			return differences;
		}

		public static ICollection<IcalendarComponentDifference> CompareParameters(
			IProperty baseProperty, IProperty newProperty, IList<String> ignoredParameters)
		{
			List<IcalendarComponentDifference> differences = new List<IcalendarComponentDifference>();
			List<IParameter> remParameters = new List<IParameter>( baseProperty.Parameters );
			foreach ( IParameter parameter in newProperty.Parameters )
			{
				if ( ignoredParameters.Contains( parameter.CapitalizedName ) )
				{
					continue;
				}
				// Parameters are paired by name only, taking the first base parameter with that
				// name.
				IParameter matchingParameter = baseProperty.Parameters.Find( parameter.CapitalizedName );
				if ( matchingParameter != null )
				{
					remParameters.Remove( matchingParameter );
					// compare values
					if ( !parameter.Values.Equals( matchingParameter.Values ) )
					{
						// The difference takes the new property, the base property, the new
						// parameter and the base parameter, in that order.
						differences.Add( new IcalendarComponentDifference(
							IcalendarComponentDifferenceType.ParameterValueChanged,
							newProperty, baseProperty, parameter, matchingParameter ) );
					}
				}
				else
				{
					Dictionary<String, String> propertyDefaults;
					String paramDefaultValue;
					// A parameter found only on the new property is not reported when it has a
					// single value equal to that property's default. For example,
					// PARTSTAT=needs-action on ATTENDEE matches NEEDS-ACTION regardless of case.
					if ( defaultParameterValues.TryGetValue( newProperty.CapitalizedName, out propertyDefaults ) &&
						propertyDefaults.TryGetValue( parameter.CapitalizedName, out paramDefaultValue )
						&& parameter.Values.Count == 1
						&& parameter.Values[0].Data.Equals(paramDefaultValue, StringComparison.InvariantCultureIgnoreCase) )
					{
						// it is the default value, nothing to report
					}
					else
					{
						// not a default value, report addition
						differences.Add( new IcalendarComponentDifference(
							IcalendarComponentDifferenceType.ParameterAdded,
							newProperty, baseProperty, parameter, null ) );
					}
				}
			}
			foreach ( IParameter parameter in remParameters )
			{
				if ( ignoredParameters.Contains( parameter.CapitalizedName ) )
				{
					continue;
				}
				Dictionary<String, String> propertyDefaults;
				String paramDefaultValue;
				// Applies the same default test to parameters found only on the base side. The
				// defaults are looked up by the new property's name, which equals the base
				// property's name whenever CompareComponents made the pairing.
				if ( defaultParameterValues.TryGetValue( newProperty.CapitalizedName, out propertyDefaults ) &&
					propertyDefaults.TryGetValue( parameter.CapitalizedName, out paramDefaultValue )
					&& parameter.Values.Count == 1
					&& parameter.Values[0].Data.Equals( paramDefaultValue, StringComparison.InvariantCultureIgnoreCase ) )
				{
					// it is the default value, nothing to report
				}
				else
				{
					// not a default value, report removal
					differences.Add( new IcalendarComponentDifference(
						IcalendarComponentDifferenceType.ParemeterRemoved,
						newProperty, baseProperty, null, parameter ) );
				}
			}
			return differences;
		}
		//--- Functions
	}
}
