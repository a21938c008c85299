/*
 * Gives a calendar component typed read and write access to its scheduling properties by
 * translating between .NET values and entries of the inherited property collection. Most accessors
 * are thin wrappers over the collection's get and set helpers, keyed by property name. The richer
 * accessors (attendees, attachments, exception dates) remove and rebuild every property of their
 * name on each set. Paired conversion methods map the standard iCalendar keywords to schedule
 * types, and text they don't know becomes a custom value. Static time helpers resolve a property's
 * TZID against the enclosing calendar to convert its time to local time or UTC.
 */
using System;
using System.Collections.Generic;

using MailClient.Schedule;
using MailClient.Utils;
using MailClient.Resources;

namespace MailClient.iCalendar
{
	public abstract class ScheduleComponent : Component
	{
		public ScheduleComponent (string name) : base(name)
		{}
		
		public ScheduleComponent (string name, CalendarStreamReader reader) : base(name, reader)
		{}
		
		#region Base properties
		
		public string Uid
		{
			get { return Properties.GetTextValueProperty("UID"); }
			set { Properties.SetTextValueProperty("UID", value); }
		}
		
		/// <summary>
		/// True only when DTSTART exists, has at least one value, and its first value is a
		/// DateValue; a missing DTSTART or one with no values gives false.
		/// </summary>
		public bool StartIsDate
		{
			get
			{
				IProperty prop;
				return ((prop = Properties.Find("DTSTART")) != null)
					? prop.Values.Count > 0 && prop.Values[0] is DateValue
					: false;
			}
		}
		
		public DateTime Start
		{
			get { return Properties.GetDateTimeValueProperty("DTSTART"); }
			set { Properties.SetDateTimeValueProperty("DTSTART", value); }
		}
		
		/// <summary>
		/// Write-only counterpart of Start that stores the value through the collection's date
		/// setter instead of its date-time setter.
		/// </summary>
		public DateTime StartAsDate
		{
			set { Properties.SetDateValueProperty("DTSTART", value); }
		}
		
		public string StartTzId
		{
			get
			{
				IProperty prop = Properties.Find("DTSTART");
				return prop == null
					? null : prop.Parameters.GetParameterValueParameter("TZID");
			}
			// When DTSTART is missing, a placeholder DTSTART holding the current UTC time is added
			// so that the TZID has a property to sit on; setting Start afterwards replaces that
			// time.
			set
			{
				IProperty prop;
				if ((prop = Properties.Find("DTSTART")) == null)
				{
					prop = new Property(
						"DTSTART",
						new DateTimeValue(DateTime.UtcNow));
					Properties.Add(prop);
				}
				prop.Parameters.SetParameterValueParameter("TZID", value, true);
			}
		}
		
		public DateTime RecurrenceId
		{
			get { return Properties.GetDateTimeValueProperty("RECURRENCE-ID"); }
			set { Properties.SetDateTimeValueProperty("RECURRENCE-ID", value); }
		}
		
		public DateTime RecurrenceIdAsDate
		{
			set { Properties.SetDateValueProperty("RECURRENCE-ID", value); }
		}
		
		public string RecurrenceIdTzId
		{
			get
			{
				IProperty prop = Properties.Find("RECURRENCE-ID");
				return prop == null
					? null : prop.Parameters.GetParameterValueParameter("TZID");
			}
			// Same placeholder rule as StartTzId, applied to RECURRENCE-ID.
			set
			{
				IProperty prop;
				if ((prop = Properties.Find("RECURRENCE-ID")) == null)
				{
					prop = new Property(
						"RECURRENCE-ID",
						new DateTimeValue(DateTime.UtcNow));
					Properties.Add(prop);
				}
				prop.Parameters.SetParameterValueParameter("TZID", value, true);
			}
		}
		
		public int Sequence
		{
			get { return Properties.GetIntegerValueProperty("SEQUENCE"); }
			set { Properties.SetIntegerValueProperty("SEQUENCE", value); }
		}
		
		public DateTime Stamp
		{
			get { return Properties.GetDateTimeValueProperty("DTSTAMP"); }
			set { Properties.SetDateTimeValueProperty("DTSTAMP", value); }
		}

		public MailClient.Schedule.Recurrence.IRecurrenceRule Recurrence
		{
			// Reads the rule from the first value of the first RRULE found, cast to RecurValue; no
			// RRULE gives null.
			get
			{
				IProperty prop = Properties.Find("RRULE");
				return prop == null
					? null : ((RecurValue)prop.Values[0]).Rule;
			}
			set
			{
				IProperty prop;
				if ((prop = Properties.Find("RRULE")) == null)
				{
					prop = new Property(
						"RRULE",
						new RecurValue(value));
					Properties.Add(prop);
				}
				// Runs for both a fresh and an existing RRULE, so either way the first value ends
				// up as a new RecurValue wrapping the given rule.
				prop.Values[0] = new RecurValue(value);
			}
		}

		public IEnumerable<KeyValuePair<DateTime, string>> ExceptionDates
		{
			// Flattens every EXDATE property into (date, TZID) pairs; all values of one property
			// share that property's TZID, which is null when the parameter is absent. Each value
			// is cast to DateTimeValue.
			get
			{
				List<KeyValuePair<DateTime, string>> r = new List<KeyValuePair<DateTime, string>>();
                foreach (IProperty p in Properties.FindAll("EXDATE"))
                {
                    string tzId = p.Parameters.GetParameterValueParameter("TZID");
					foreach (DateTimeValue v in p.Values)
					{
						r.Add(new KeyValuePair<DateTime, string>(v.DateTimeData, tzId));
					}
				}
				return r;
			}
			// Replaces all EXDATE properties with one property per pair. For example, one EXDATE
			// holding two dates is read as two pairs and written back as two EXDATE properties;
			// the dates survive but the grouping does not.
			set
			{
				Properties.Remove("EXDATE");
				foreach (KeyValuePair<DateTime, string> item in value)
				{
					IProperty prop = new Property(
						"EXDATE",
						new DateTimeValue(item.Key));
					prop.Parameters.SetParameterValueParameter("TZID", item.Value, true);
					Properties.Add(prop);
				}
			}
		}
		
		public string Summary
		{
			get { return Properties.GetTextValueProperty("SUMMARY"); }
			set { Properties.SetTextValueProperty("SUMMARY", value); }
		}
		
		public string Description
		{
			get { return Properties.GetTextValueProperty("DESCRIPTION"); }
			set { Properties.SetTextValueProperty("DESCRIPTION", value); }
		}
		
		public DateTime Created
		{
			get { return Properties.GetDateTimeValueProperty("CREATED"); }
			set { Properties.SetDateTimeValueProperty("CREATED", value); }
		}
		
		public DateTime LastModified
		{
			get { return Properties.GetDateTimeValueProperty("LAST-MODIFIED"); }
			set { Properties.SetDateTimeValueProperty("LAST-MODIFIED", value); }
		}
		
		public string Location
		{
			get { return Properties.GetTextValueProperty("LOCATION"); }
			set { Properties.SetTextValueProperty("LOCATION", value); }
		}
		
		public string[] Categories
		{
		    // An absent CATEGORIES reads as an empty array rather than null.
		    get { return Properties.GetAllTextValuesProperty("CATEGORIES") ?? new string[0]; }
			set { Properties.SetAllTextValuesProperty("CATEGORIES", value); }
		}
		
		public string Label
		{
			get { return Properties.GetTextValueProperty("X-OUTLOOK-APPOINTMENT-COLOR"); }
			set { Properties.SetTextValueProperty("X-OUTLOOK-APPOINTMENT-COLOR", value); }
		}

		public ScheduleClass Class
		{
			// A missing CLASS reads as Public, and unknown text becomes a custom class; see
			// ScheduleClassFromString.
			get { return ScheduleClassFromString(Properties.GetTextValueProperty("CLASS")); }
			set { Properties.SetTextValueProperty("CLASS", ScheduleClassToString(value)); }
		}
		
		public string Organizer
		{
			// Address of the first value of ORGANIZER; null when the property is absent or has no
			// values.
			get
			{
				IProperty prop = Properties.Find("ORGANIZER");
				return prop != null && prop.Values.Count > 0
					? ((CalAddressValue)prop.Values[0]).CalAddressData.Address
					: null;
			}
			// A non-empty address replaces all values of an existing ORGANIZER while keeping its
			// parameters, such as CN. A null or empty address removes the whole property, CN
			// included.
			set
			{
				if (!String.IsNullOrEmpty(value))
				{
					IProperty prop = Properties.Find("ORGANIZER");
					if (prop != null)
					{
						prop.Values.Clear();
						prop.Values.Add(new CalAddressValue(new Mail.MailAddress(value)));
					}
					else
					{
						Properties.Add(new Property(
							"ORGANIZER",
							new CalAddressValue(new Mail.MailAddress(value))));
					}
				}
				else
				{
					Properties.Remove("ORGANIZER");
				}
			}
		}
		
		public string OrganizerDisplayName
		{
			get
			{
				IProperty prop = Properties.Find("ORGANIZER");
				return prop == null
					? null : prop.Parameters.GetParameterValueParameter("CN");
			}
			// With no ORGANIZER, one with an empty address is created so that CN can be set before
			// the address; the Organizer setter then reuses this property and keeps its CN.
			set
			{
				IProperty prop = Properties.Find("ORGANIZER");
				if (prop == null)
				{
					prop = new Property("ORGANIZER", new CalAddressValue(""));
					Properties.Add(prop);
				}
				prop.Parameters.SetParameterValueParameter("CN", value, true);
			}
		}
		
		public IEnumerable<MailClient.Schedule.Attendee.IAttendee> Attendees
		{
			// Yields one attendee per ATTENDEE property as the caller enumerates. A property with
			// anything but exactly one value, or a value without a parsed address, throws
			// FormatException only when enumeration reaches it.
			get
			{
				foreach (IProperty property in Properties.FindAll("ATTENDEE"))
				{
					if (property.Values.Count != 1)
					{
						throw new FormatException(
							Resources.iCalendar_base.TheAttendeePropertyHas);
					}
					
					Mail.MailAddress attendeeMailAddress = ((CalAddressValue)property.Values[0]).CalAddressData;
					if (attendeeMailAddress == null)
					{
						throw new FormatException(
							Resources.iCalendar_base.TheAttendeePropertyNot);
					}
					
					String attendeeAddress = attendeeMailAddress.Address;
					String commonName = property.Parameters.GetParameterValueParameter("CN");
					Schedule.Attendee.AttendeeType type = AttendeeTypeFromString(
						property.Parameters.GetParameterValueParameter("CUTYPE"));
					Schedule.Attendee.AttendeeRole role = AttendeeRoleFromString(
						property.Parameters.GetParameterValueParameter("ROLE"));
					Schedule.Attendee.AttendeePartStatus partStatus = AttendeePartStatusFromString(
						property.Parameters.GetParameterValueParameter("PARTSTAT"));
					// RSVP is true only for the exact upper-case text TRUE; any other text, or no
					// parameter, gives false.
					bool rsvp = property.Parameters.GetParameterValueParameter("RSVP") == "TRUE";
					List<String> delegatedTo = new List<String>();
					IParameter delegatedToParameter;
					if ((delegatedToParameter = property.Parameters.Find("DELEGATED-TO")) != null)
					{
						// Parsed values are CalAddressValue; the setter writes quoted ParameterValue.
						foreach (IValue delegatedToValue in delegatedToParameter.Values)
						{
							delegatedTo.Add(delegatedToValue is CalAddressValue ? ((CalAddressValue)delegatedToValue).CalAddressData.Address : ((ParameterValue)delegatedToValue).ParameterData);
						}
					}
					List<String> delegatedFrom = new List<String>();
					IParameter delegatedFromParameter;
					if ((delegatedFromParameter = property.Parameters.Find("DELEGATED-FROM")) != null)
					{
						foreach (IValue delegatedFromValue in delegatedFromParameter.Values)
						{
							delegatedFrom.Add(delegatedFromValue is CalAddressValue ? ((CalAddressValue)delegatedFromValue).CalAddressData.Address : ((ParameterValue)delegatedFromValue).ParameterData);
						}
					}

					String sentBy = property.Parameters.GetParameterValueParameter("SENT-BY");
					// A missing CN becomes an empty display name.
					yield return new MailClient.Schedule.Attendee.AttendeeComposer(null, commonName ?? "", attendeeAddress, type, role, partStatus, rsvp, delegatedTo.ToArray(), delegatedFrom.ToArray(), sentBy, int.MinValue, DateTime.MinValue);
				}
			}
			// Rebuilds the ATTENDEE list in the order of the given sequence. A property whose
			// address matches an attendee is reused, so parameters this setter does not write
			// survive; attendees without a match get a new MAILTO property; properties for
			// addresses missing from the value are dropped.
			set
			{
				// Copy attendee properties into a dictionary
				Dictionary<string, IProperty> attendeeProperties = new Dictionary<string, IProperty>();
				{
					foreach (IProperty attendeeProperty in Properties.FindAll("ATTENDEE"))
					{
						if (attendeeProperty.Values.Count == 1)
						{
							Mail.MailAddress mailAddress = ((CalAddressValue)attendeeProperty.Values[0]).CalAddressData;
							// Only the first property per address is kept. Keys use the default
							// case-sensitive comparer, so an attendee whose address differs only
							// in letter case finds no match and gets a new property.
							if (mailAddress != null && !attendeeProperties.ContainsKey(mailAddress.Address))
							{
								attendeeProperties.Add(mailAddress.Address, attendeeProperty);
							}
						}
					}
				}

				// Remove all attendee properties
				Properties.Remove("ATTENDEE");
				
				// Add new attendee properties
				foreach (Schedule.Attendee.IAttendee attendee in value)
				{
					IProperty attendeeProperty;
					if (!attendeeProperties.TryGetValue(attendee.AttendeeAddress, out attendeeProperty))
					{
						attendeeProperty = new Property(
							"ATTENDEE",
							new CalAddressValue("MAILTO:" + attendee.AttendeeAddress));
					}

					// An empty display name leaves any CN on a reused property unchanged instead
					// of clearing it.
					if (!String.IsNullOrEmpty(attendee.DisplayName))
					{
						attendeeProperty.Parameters.SetParameterValueParameter("CN", attendee.DisplayName, true);
					}
					attendeeProperty.Parameters.SetParameterValueParameter("CUTYPE", AttendeeTypeToString(attendee.Type), false);
					attendeeProperty.Parameters.SetParameterValueParameter("ROLE", AttendeeRoleToString(attendee.Role), false);
					attendeeProperty.Parameters.SetParameterValueParameter("PARTSTAT", AttendeePartStatusToString(attendee.PartStatus), false);
					attendeeProperty.Parameters.SetParameterValueParameter("RSVP", attendee.Rsvp ? "TRUE" : "FALSE", false);
					IParameter delegatedParameter;
					// Delegation values are written only into a DELEGATED-TO or DELEGATED-FROM
					// parameter that the property already carries, replacing that parameter's
					// values; nothing here adds the parameter.
					if ((delegatedParameter = attendeeProperty.Parameters.Find("DELEGATED-TO")) != null)
					{
						delegatedParameter.Values.Clear();
						foreach (string delegatedTo in attendee.DelegatedTo)
						{
							delegatedParameter.Values.Add(new ParameterValue(delegatedTo, false));
						}
					}
					if ((delegatedParameter = attendeeProperty.Parameters.Find("DELEGATED-FROM")) != null)
					{
						delegatedParameter.Values.Clear();
						foreach (string delegatedFrom in attendee.DelegatedFrom)
						{
							delegatedParameter.Values.Add(new ParameterValue(delegatedFrom, false));
						}
					}
					// An empty SENT-BY is passed on as null.
					attendeeProperty.Parameters.SetParameterValueParameter("SENT-BY", attendee.SentBy == "" ? null : attendee.SentBy, false);

					Properties.Add(attendeeProperty);
				}
			}
		}
		
		public IEnumerable<MailClient.Attachments.IAttachment> Attachments
		{
			// The first value of each ATTACH decides its kind: binary data becomes a local
			// attachment over an in-memory stream, and a URI becomes a reference. Each ATTACH
			// therefore needs at least one value.
			get
			{
				int attachmentNum = 0;
				foreach (IProperty property in Properties.FindAll("ATTACH"))
				{
					String filename = property.Parameters.GetParameterValueParameter("X-ORACLE-FILENAME");
					
					BinaryValue binaryValue;
					if ((binaryValue = property.Values[0] as BinaryValue) != null)
					{
						if (filename == null)
						{
							// The default name uses the count of binary attachments yielded so
							// far. With unnamed binary, URI, binary, the two binaries are numbered
							// 0 and 1, because URI attachments don't advance the counter.
							filename = String.Format(Resources.iCalendar_base.Attachment, attachmentNum);
						}

						yield return new MailClient.Attachments.AttachmentComposer(
							MailClient.Attachments.AttachmentType.Local,
							filename,
							"",
							new System.IO.MemoryStream(binaryValue.BinaryData),
							null);
						++attachmentNum;
					}
					
					URIValue uriValue;
					if ((uriValue = property.Values[0] as URIValue) != null)
					{
						if (filename == null)
						{
							// Without a filename parameter, the last path segment of the URI is
							// used; a path ending in /files/report.pdf gives report.pdf.
							Uri uri = new Uri(uriValue.URIData);
							filename = uri.Segments[uri.Segments.Length - 1];
						}
						if (filename == null)
						{
							filename = "Attachment " + attachmentNum;
						}

						yield return new MailClient.Attachments.AttachmentComposer(
							MailClient.Attachments.AttachmentType.Reference,
							filename,
							"",
							uriValue.URIData,
							null);
					}
				}
			}
			// Replaces every ATTACH. Local attachments are embedded as BINARY values with BASE64
			// encoding, and any other type is written as a URI reference. Every property gets the
			// filename parameter that the getter reads back.
			set
			{
				Properties.Remove("ATTACH");
				
				foreach (MailClient.Attachments.IAttachment attachment in value)
				{
					IProperty attachmentProperty;
					if (attachment.AttachmentType == MailClient.Attachments.AttachmentType.Local)
					{
						byte[] attachmentData;
						// Stream.Null yields zero bytes. A MemoryStream is turned into an array
						// directly, and ToArray returns its whole contents whatever its position.
						// Any other stream is copied into a buffer presized to its length when it
						// is seekable.
						if (attachment.ContentStream == System.IO.Stream.Null)
						{
							attachmentData = new byte[0];
						}
						else
						{
							System.IO.MemoryStream attachmentStream = attachment.ContentStream as System.IO.MemoryStream;
							if (attachmentStream == null)
							{
								attachmentStream = new System.IO.MemoryStream(attachment.ContentStream.CanSeek ? (int)attachment.ContentStream.Length : 0);
								Utils.Utils.CopyStream(attachment.ContentStream, attachmentStream);
							}
							attachmentData = attachmentStream.ToArray();
						}
						attachmentProperty = new Property(
							"ATTACH",
							new BinaryValue(attachmentData));
						attachmentProperty.Parameters.Add(new Parameter("VALUE", new Value("BINARY")));
						attachmentProperty.Parameters.Add(new Parameter("ENCODING", new Value("BASE64")));
					}
					else
					{
						attachmentProperty = new Property(
							"ATTACH",
							new URIValue(attachment.ReferenceUri));
					}
					
					attachmentProperty.Parameters.Add(new Parameter("X-ORACLE-FILENAME", new Value(attachment.Filename)));
					Properties.Add(attachmentProperty);
				}
			}
		}
		
		#endregion

		/// <summary>
		/// Returns the first nested component that is an Alarm, in the order the components are
		/// stored, or null when there is none.
		/// </summary>
		public Alarm GetFirstAlarm()
		{
			foreach (Component comp in Components)
				if (comp is Alarm)
					return comp as Alarm;
			return null;
		}
		
		/// <summary>
		/// Overwrites any existing UID with a new random GUID in its default hyphenated text form.
		/// </summary>
		public void CreateUid()
		{
			Uid = Guid.NewGuid().ToString();
		}
		
		#region Attendee conversions
		
		/// <summary>
		/// A missing CLASS means Public. Matching is case-sensitive, so lower-case public becomes a
		/// custom class and not the standard one.
		/// </summary>
		protected ScheduleClass ScheduleClassFromString(string scheduleClassString)
		{
			if (scheduleClassString == null)
			{
				return new ScheduleClass(StandardScheduleClass.Public);
			}
			switch(scheduleClassString)
			{
				case "PUBLIC":
					return new ScheduleClass(StandardScheduleClass.Public);
				case "PRIVATE":
					return new ScheduleClass(StandardScheduleClass.Private);
				case "CONFIDENTIAL":
					return new ScheduleClass(StandardScheduleClass.Confidential);
				default:
					return new ScheduleClass(scheduleClassString);
			}
		}
		
		/// <summary>
		/// A custom class with null text writes an empty string, and enum values not listed here
		/// also give an empty string.
		/// </summary>
		protected string ScheduleClassToString(MailClient.Schedule.ScheduleClass scheduleClass)
		{
			switch(scheduleClass.Class)
			{
				case StandardScheduleClass.None:
					return scheduleClass.CustomClass ?? "";
				case StandardScheduleClass.Confidential:
					return "CONFIDENTIAL";
				case StandardScheduleClass.Private:
					return "PRIVATE";
				case StandardScheduleClass.Public:
					return "PUBLIC";
				default:
					return "";
			}
		}
		
		/// <summary>
		/// Unlike the role conversion, null has no default here; it goes to the custom-type
		/// constructor as is, as does any text outside the five keywords.
		/// </summary>
		protected Schedule.Attendee.AttendeeType AttendeeTypeFromString(string attendeeTypeString)
		{
			switch(attendeeTypeString)
			{
				case "INDIVIDUAL":
					return new Schedule.Attendee.AttendeeType(Schedule.Attendee.StandardAttendeeType.Individual);
				case "GROUP":
					return new Schedule.Attendee.AttendeeType(Schedule.Attendee.StandardAttendeeType.Group);
				case "RESOURCE":
					return new Schedule.Attendee.AttendeeType(Schedule.Attendee.StandardAttendeeType.Resource);
				case "ROOM":
					return new Schedule.Attendee.AttendeeType(Schedule.Attendee.StandardAttendeeType.Room);
				case "UNKNOWN":
					return new Schedule.Attendee.AttendeeType(Schedule.Attendee.StandardAttendeeType.Unknown);
				default:
					return new Schedule.Attendee.AttendeeType(attendeeTypeString);
			}
		}
		
		/// <summary>
		/// A custom type writes its stored text; an enum value not listed here throws
		/// NotImplementedException.
		/// </summary>
		protected string AttendeeTypeToString(MailClient.Schedule.Attendee.AttendeeType attendeeType)
		{
			switch(attendeeType.Type)
			{
				case MailClient.Schedule.Attendee.StandardAttendeeType.None:
					return attendeeType.CustomType;
				case MailClient.Schedule.Attendee.StandardAttendeeType.Individual:
					return "INDIVIDUAL";
				case MailClient.Schedule.Attendee.StandardAttendeeType.Group:
					return "GROUP";
				case MailClient.Schedule.Attendee.StandardAttendeeType.Resource:
					return "RESOURCE";
				case MailClient.Schedule.Attendee.StandardAttendeeType.Room:
					return "ROOM";
				case MailClient.Schedule.Attendee.StandardAttendeeType.Unknown:
					return "UNKNOWN";
				default:
					throw new NotImplementedException();
			}
		}
		
		/// <summary>
		/// A missing ROLE defaults to required participant, and text outside the four keywords
		/// becomes a custom role.
		/// </summary>
		protected Schedule.Attendee.AttendeeRole AttendeeRoleFromString(string attendeeRoleString)
		{
			if (attendeeRoleString == null)
			{
				return new Schedule.Attendee.AttendeeRole(Schedule.Attendee.StandardAttendeeRole.RequiredParticipant);
			}
			switch(attendeeRoleString)
			{
				case "CHAIR":
					return new Schedule.Attendee.AttendeeRole(Schedule.Attendee.StandardAttendeeRole.Chair);
				case "REQ-PARTICIPANT":
					return new Schedule.Attendee.AttendeeRole(Schedule.Attendee.StandardAttendeeRole.RequiredParticipant);
				case "OPT-PARTICIPANT":
					return new Schedule.Attendee.AttendeeRole(Schedule.Attendee.StandardAttendeeRole.OptionalParticipant);
				case "NON-PARTICIPANT":
					return new Schedule.Attendee.AttendeeRole(Schedule.Attendee.StandardAttendeeRole.NonParticipant);				
				default:
					return new Schedule.Attendee.AttendeeRole(attendeeRoleString);
			}
		}
		
		/// <summary>
		/// A custom role writes its stored text; an enum value not listed here throws
		/// NotImplementedException.
		/// </summary>
		protected string AttendeeRoleToString(MailClient.Schedule.Attendee.AttendeeRole attendeeRole)
		{
			switch(attendeeRole.Role)
			{
				case MailClient.Schedule.Attendee.StandardAttendeeRole.None:
					return attendeeRole.CustomRole;
				case MailClient.Schedule.Attendee.StandardAttendeeRole.Chair:
					return "CHAIR";
				case MailClient.Schedule.Attendee.StandardAttendeeRole.RequiredParticipant:
					return "REQ-PARTICIPANT";
				case MailClient.Schedule.Attendee.StandardAttendeeRole.OptionalParticipant:
					return "OPT-PARTICIPANT";
				case MailClient.Schedule.Attendee.StandardAttendeeRole.NonParticipant:
					return "NON-PARTICIPANT";
				default:
					throw new NotImplementedException();
			}
		}
		
		/// <summary>
		/// An absent PARTSTAT (null) and any unknown text both go to the custom-status constructor.
		/// </summary>
		protected Schedule.Attendee.AttendeePartStatus AttendeePartStatusFromString(string attendeePartStatusString)
		{
			switch(attendeePartStatusString)
			{
				case "NEEDS-ACTION":
					return new Schedule.Attendee.AttendeePartStatus(Schedule.Attendee.StandardAttendeePartStatus.NeedsAction);
				case "ACCEPTED":
					return new Schedule.Attendee.AttendeePartStatus(Schedule.Attendee.StandardAttendeePartStatus.Accepted);
				case "DECLINED":
					return new Schedule.Attendee.AttendeePartStatus(Schedule.Attendee.StandardAttendeePartStatus.Declined);
				case "TENTATIVE":
					return new Schedule.Attendee.AttendeePartStatus(Schedule.Attendee.StandardAttendeePartStatus.Tentative);
				case "DELEGATED":
					return new Schedule.Attendee.AttendeePartStatus(Schedule.Attendee.StandardAttendeePartStatus.Delegated);
				default:
					return new Schedule.Attendee.AttendeePartStatus(attendeePartStatusString);
			}
		}
		
		/// <summary>
		/// A custom status writes its stored text; an enum value not listed here throws
		/// NotImplementedException.
		/// </summary>
		protected string AttendeePartStatusToString(MailClient.Schedule.Attendee.AttendeePartStatus attendeePartStatus)
		{
			switch(attendeePartStatus.PartStatus)
			{
				case MailClient.Schedule.Attendee.StandardAttendeePartStatus.None:
					return attendeePartStatus.CustomPartStatus;
				case MailClient.Schedule.Attendee.StandardAttendeePartStatus.NeedsAction:
					return "NEEDS-ACTION";
				case MailClient.Schedule.Attendee.StandardAttendeePartStatus.Accepted:
					return "ACCEPTED";
				case MailClient.Schedule.Attendee.StandardAttendeePartStatus.Declined:
					return "DECLINED";
				case MailClient.Schedule.Attendee.StandardAttendeePartStatus.Tentative:
					return "TENTATIVE";
				case MailClient.Schedule.Attendee.StandardAttendeePartStatus.Delegated:
					return "DELEGATED";
				default:
					throw new NotImplementedException();
			}
		}
		
		#endregion
		
		#region Time methods
		
		/// <summary>
		/// With a TZID parameter, the zone must be defined in the given calendar, or a
		/// FormatException is thrown. Without a TZID, or when the property is missing, the
		/// DateTimeKind of the value decides: Utc gives the UTC zone, and any other kind gives the
		/// floating zone.
		/// </summary>
		public static MailClient.TimeZone.TimeZoneInfo GetPropertyTimeZone(Calendar calendarObject, ScheduleComponent component, string propertyName)
		{
			MailClient.TimeZone.TimeZoneInfo propertyTimeZone;
			IProperty property = component.Properties.Find(propertyName);
			if (property != null)
			{
				string propertyTzId;
				if ((propertyTzId = property.Parameters.GetParameterValueParameter("TZID")) != null)
				{
					TimeZone timeZone;
					if ((timeZone = calendarObject.GetTimeZone(propertyTzId)) == null)
					{
						throw new FormatException(Resources.Protocols.CalDav.Synchronizer.TheCalendarDoesntContainATimezone);
					}
					return new MailClient.TimeZone.TimeZoneInfo(timeZone);
				}
			}
			
			if (component.Properties.GetDateTimeValueProperty(propertyName).Kind == DateTimeKind.Utc)
			{
				propertyTimeZone = MailClient.TimeZone.TimeZoneInfo.Utc;
			}
			else
			{
				propertyTimeZone = MailClient.TimeZone.TimeZoneInfo.Floating;
			}

			return propertyTimeZone;
		}
		
		/// <summary>
		/// Resolves the property's zone first, then converts the same property value from that zone
		/// to the local zone.
		/// </summary>
		public static DateTime GetPropertyTimeAsLocal(Calendar calendarObject, ScheduleComponent component, string propertyName)
		{
			return GetPropertyTimeZone(calendarObject, component, propertyName).ConvertTimeToLocalTimeZone(component.Properties.GetDateTimeValueProperty(propertyName));
		}
		
		/// <summary>
		/// Resolves the property's zone first, then converts the same property value from that zone
		/// to UTC.
		/// </summary>
		public static DateTime GetPropertyTimeAsUtc(Calendar calendarObject, ScheduleComponent component, string propertyName)
		{
			return GetPropertyTimeZone(calendarObject, component, propertyName).ConvertTimeToUtc(component.Properties.GetDateTimeValueProperty(propertyName));
		}
		
		/// <summary>
		/// Applies the UTC conversion to RECURRENCE-ID, so a missing TZID definition in the
		/// calendar throws here as well.
		/// </summary>
		public static DateTime GetUtcRecurrenceId(Calendar calendarObject, ScheduleComponent component)
		{
			return GetPropertyTimeAsUtc(calendarObject, component, "RECURRENCE-ID");
		}
		
		#endregion
	}
}
