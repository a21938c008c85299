/*
 * Parses one content line of the form NAME;PARAM=VALUE:data, as used by iCalendar and vCard, into
 * an uppercase name, an optional group, a parameter collection and a collection of typed values,
 * and writes it back with Compose. The line constructor parses in a fixed order: first
 * LoadPropertyName, then LoadParameters with ReadParameter filling the shared parameters
 * collection, then CreatePropertyValue, which reads VALUE, ENCODING and CHARSET from that
 * collection to choose each value's type. Quoted-printable data that ends in '=' makes it read
 * further lines from the CalendarStreamReader. Clone makes its copy through the name-and-values
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using MailClient.Resources;

namespace MailClient.iCalendar
{
	/// <summary>
	/// For a parsed instance, every parameter is in place before any value is built, because
	/// several value types depend on the parameters.
	/// </summary>
	public sealed class Property : MailClient.iCalendar.IProperty, ICloneable
	{
		/// <summary>
		/// Uppercased by LoadPropertyName when parsed from a line, but stored as given by the two
		/// name constructors. The dispatch in CreatePropertyValue compares it with case-sensitive
		/// ==, so it relies on that uppercasing.
		/// </summary>
		private string name;

		/// <summary>
		/// The text before the first '.' of a parsed name, e.g. ITEM1 for ITEM1.EMAIL, or null when
		/// the name has no dot. The name constructors never set it.
		/// </summary>
		private string group;

		/// <summary>
		/// Both collections are created here so that every constructor starts from empty ones; the
		/// parser and AddRange only append to them.
		/// </summary>
		private MailClient.iCalendar.ValueCollection values = new MailClient.iCalendar.ValueCollection();

		/// <summary>
		/// Filled in line order by ReadParameter. When the name had a group, the parameter
		/// LoadPropertyName adds for it comes first.
		/// </summary>
		private MailClient.iCalendar.ParameterCollection parameters = new MailClient.iCalendar.ParameterCollection();

		public string Name
		{
			get
			{
				return this.name;
			}
		}

		public string Group
		{
			get
			{
				return this.group;
			}
		}

		/// <summary>
		/// The live collection is returned, so anything a caller adds to it becomes part of this
		/// property and is written by Compose.
		/// </summary>
		public MailClient.iCalendar.ValueCollection Values
		{
			get
			{
				return this.values;
			}
		}

		public MailClient.iCalendar.ParameterCollection Parameters
		{
			get
			{
				return this.parameters;
			}
		}

		/// <summary>
		/// ToUpper uses the current culture. A parsed Name is already uppercase, so this only
		/// changes names passed to the constructors.
		/// </summary>
		public string CapitalizedName
		{
			get
			{
				return this.Name.ToUpper();
			}
		}

		/// <summary>
		/// Parses propertyLine at once and throws FormatException on a malformed line. The reader
		/// is only read from when quoted-printable data ends in '='; the lines that follow are then
		/// consumed as part of this property.
		/// </summary>
		public Property(string propertyLine, MailClient.iCalendar.CalendarStreamReader reader)
		{
			this.LoadProperty(propertyLine, reader);
		}

		/// <summary>
		/// Takes the name and values as given: no uppercasing, no group and no parameters.
		/// </summary>
		public Property(string name, params MailClient.iCalendar.IValue[] values)
		{
			this.name = name;
			this.values.AddRange(values);
		}

		/// <summary>
		/// Clone builds its copy through this overload, and the values are appended in enumeration
		/// order.
		/// </summary>
		public Property(string name, IEnumerable<MailClient.iCalendar.IValue> values)
		{
			this.name = name;
			this.values.AddRange(values);
		}

		/// <summary>
		/// The name runs up to the first ';' or ':'. For "SUMMARY;LANGUAGE=en:Hi", pos is 7 at the
		/// ';'. The parameters are read from index 8, which leaves pos at the ':' on index 19, so
		/// the value starts at index 20 and is "Hi".
		/// </summary>
		private void LoadProperty(string propertyLine, MailClient.iCalendar.CalendarStreamReader reader)
		{
			// Whichever of ';' or ':' comes first ends the name. In "X:a;b" the ':' comes first,
			// so there are no parameters and the value is "a;b"; in "UID:abc" pos is 3 and the
			// value is "abc".
			int pos = propertyLine.IndexOfAny(new char[]
			{
				';',
				':'
			});
			// A line with neither separator has no value part and is rejected.
			if (pos == -1)
			{
				throw new FormatException(string.Format(MailClient.Resources.iCalendar_base.ICalendarPropertyNotValid, propertyLine));
			}
			// The name must be set before CreatePropertyValue, which switches on this.name.
			this.LoadPropertyName(propertyLine.Substring(0, pos));
			// After a ';', LoadParameters leaves pos on the ':' that ends the parameter list. A
			// ':' inside a quoted parameter value is skipped over there, so the increment below
			// always lands on the first value character.
			if (propertyLine[pos] == ';')
			{
				pos++;
				this.LoadParameters(ref pos, propertyLine);
			}
			// Steps over the ':'. With no parameters, pos is already on it from the first search.
			pos++;
			// When the line ends in ':', pos equals the length and Substring returns an empty
			// string rather than throwing, so "X:" yields empty data.
			string data = propertyLine.Substring(pos);
			// Values are built only after every parameter has been read, because the value type
			// for names such as DTSTART, TRIGGER or ATTACH depends on them.
			this.values.AddRange(this.CreatePropertyValue(data, reader));
		}

		private void LoadPropertyName(string propertyName)
		{
			// ToUpper is culture-sensitive, and the group below keeps the uppercase form too.
			propertyName = propertyName.ToUpper();
			// Only the first dot splits the name: "A.B.C" gives group "A" and name "B.C", and
			// ".EMAIL" gives an empty group.
			int dotIndex = propertyName.IndexOf('.');
			if (dotIndex != -1)
			{
				// A trailing dot, as in "ITEM1.", would leave an empty name, so it is rejected.
				if (dotIndex + 1 >= propertyName.Length)
				{
					throw new FormatException(string.Format(MailClient.Resources.iCalendar_base.ICalendarPropertyNotValid, propertyName));
				}
				this.name = propertyName.Substring(dotIndex + 1);
				this.group = propertyName.Substring(0, dotIndex);
				// The group is also recorded as a Parameter built from the group string. It comes
				// ahead of any parameter read from the line, and Compose writes it through the
				// parameter collection.
				this.parameters.Add(new Parameter(this.group));
			}
			else
			{
				this.name = propertyName;
				this.group = null;
			}
		}

		/// <summary>
		/// Turns quoted-printable text into raw bytes, which the caller decodes with the CHARSET
		/// encoding. Each input char yields at most one byte, so a buffer of the input length
		/// suffices and is trimmed at the end. "=41" becomes byte 0x41. An '=' without two
		/// parseable chars after it, such as "=G1" or a final "=", is copied as a literal '='.
		/// </summary>
		private static byte[] DecodeQuotedPrintable(string qpString)
		{
			byte[] buffer = new byte[qpString.Length];
			int length = 0;
			int i = 0;
			while (i < qpString.Length)
			{
				char c = qpString[i];
				if (c == '=' && i + 1 < qpString.Length)
				{
					// Only '=' followed by CR starts a soft line break. The '=', the CR and every
					// CR or LF right after them are dropped, which joins the lines.
					if (qpString[i + 1] == '\r')
					{
						i += 2;
						// Removes the CRLF that CreatePropertyValue inserts when it joins
						// continued lines, along with any further CR or LF chars.
						while (i < qpString.Length && (qpString[i] == '\n' || qpString[i] == '\r'))
						{
							i++;
						}
						continue;
					}
					// Two more chars are needed after '='; with fewer, the '=' is copied as it is.
					if (i + 2 < qpString.Length)
					{
						string value = qpString.Substring(i + 1, 2);
						try
						{
							// NumberStyles.HexNumber also allows leading and trailing white space,
							// so a pair such as "A " parses as one digit, e.g. "=A " yields byte
							// 0x0A. A pair that does not parse throws FormatException, which is
							// caught so that the '=' is copied literally.
							int code = int.Parse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
							// Two hex digits give at most 0xFF, so the cast loses nothing.
							buffer[length++] = (byte)code;
							i += 3;
							continue;
						}
						catch (FormatException)
						{
						}
					}
				}
				// Any other char is stored as its low 8 bits; the cast is unchecked, so a char
				// above U+00FF is truncated rather than rejected.
				buffer[length++] = (byte)qpString[i];
				i++;
			}
			// Only the bytes written are kept. For "a=3Db" (5 chars), length ends at 3: 'a', 0x3D,
			// 'b'.
			byte[] result = new byte[length];
			Array.Copy(buffer, result, length);
			return result;
		}

		/// <summary>
		/// Builds this property's values from its data string. Quoted-printable decoding, if any,
		/// happens first. Then a chain of exact, case-sensitive name comparisons picks the value
		/// class, and names not listed get a plain Value. Every branch yields at least one value.
		/// </summary>
		private IEnumerable<MailClient.iCalendar.IValue> CreatePropertyValue(string data, MailClient.iCalendar.CalendarStreamReader reader)
		{
			// Stays true unless quoted-printable decoding runs, after which it is passed to
			// TextValue as false. CATEGORIES, NICKNAME and SORT-STRING pass true whatever it
			// holds.
			bool escapeValue = true;
			MailClient.iCalendar.IParameter enc = this.parameters.Find("ENCODING");
			MailClient.iCalendar.IParameter charset = this.parameters.Find("CHARSET");
			// Decoding is attempted only when ENCODING and CHARSET are both present with exactly
			// one value each. ENCODING alone, as used with base64 data further down, leaves the
			// data unchanged here.
			if (enc != null && enc.Values.Count == 1 && charset != null && charset.Values.Count == 1)
			{
				// The charset is read through IValue.Data, whereas the ENCODING value below is
				// cast to ParameterValue to read ParameterData.
				string charset2 = charset.Values[0].Data;
				Encoding enc2;
				try
				{
					// GetEncoding throws ArgumentException for an unknown charset name, and the
					// decoded bytes are then read as ASCII.
					enc2 = Encoding.GetEncoding(charset2);
				}
				catch (ArgumentException)
				{
					enc2 = Encoding.ASCII;
				}
				// The encoding name is compared in lowercase invariant form, so QUOTED-PRINTABLE
				// and Quoted-Printable both match; any other encoding leaves the data as it is.
				string value = ((MailClient.iCalendar.ParameterValue)enc.Values[0]).ParameterData.ToLowerInvariant();
				if (value == "quoted-printable")
				{
					// A trailing '=' marks a soft line break that continues on the next physical
					// line, so lines are pulled from the reader and joined with CRLF until the
					// data stops ending in '='. For "a=" followed by a line "b", data becomes
					// "a=\r\nb", which decodes to "ab".
					while (data.Length > 0 && data[data.Length - 1] == '=')
					{
						// Each pulled line is appended raw; only the trailing-'=' test decides
						// whether another line is read.
						data = data + "\r\n" + reader.ReadLine();
					}
					// The bytes become text through the CHARSET encoding, so a multi-byte UTF-8
					// sequence such as "=C3=A9" becomes a single char.
					data = enc2.GetString(Property.DecodeQuotedPrintable(data));
					// The already decoded text then reaches every TextValue branch below that
					// passes escapeValue.
					escapeValue = false;
				}
			}
			// Exactly one branch below fills this. Most branches assign a one-element Value array,
			// which C# accepts as IList<IValue> because Value converts to IValue.
			IList<MailClient.iCalendar.IValue> list = null;
			// METHOD and the other plain text names wrap the whole data in one TextValue, commas
			// and semicolons included; only the CATEGORIES and NICKNAME branches split it.
			if (this.name == "METHOD")
			{
				list = new MailClient.iCalendar.Value[]
				{
					new MailClient.iCalendar.TextValue(data, escapeValue)
				};
			}
			else
			{
				// CATEGORIES may hold several comma-separated items. SplitValues keeps a
				// backslash-escaped comma inside its item, so "a\,b,c" yields two TextValues,
				// "a\,b" and "c".
				if (this.name == "CATEGORIES")
				{
					List<MailClient.iCalendar.IValue> list2 = new List<MailClient.iCalendar.IValue>();
					foreach (string data2 in Property.SplitValues(data))
					{
						// Each item is built with true, even when the data came through
						// quoted-printable decoding.
						list2.Add(new MailClient.iCalendar.TextValue(data2, true));
					}
					list = list2.ToArray();
				}
				else
				{
					if (this.name == "CLASS")
					{
						list = new MailClient.iCalendar.Value[]
						{
							new MailClient.iCalendar.TextValue(data, escapeValue)
						};
					}
					else
					{
						if (this.name == "COMMENT")
						{
							list = new MailClient.iCalendar.Value[]
							{
								new MailClient.iCalendar.TextValue(data, escapeValue)
							};
						}
						else
						{
							if (this.name == "DESCRIPTION")
							{
								list = new MailClient.iCalendar.Value[]
								{
									new MailClient.iCalendar.TextValue(data, escapeValue)
								};
							}
							else
							{
								if (this.name == "LOCATION")
								{
									list = new MailClient.iCalendar.Value[]
									{
										new MailClient.iCalendar.TextValue(data, escapeValue)
									};
								}
								else
								{
									// PERCENT-COMPLETE, PRIORITY, SEQUENCE and REPEAT each take
									// the whole data as one IntegerValue, and no parameter changes
									// that.
									if (this.name == "PERCENT-COMPLETE")
									{
										list = new MailClient.iCalendar.Value[]
										{
											new MailClient.iCalendar.IntegerValue(data)
										};
									}
									else
									{
										if (this.name == "PRIORITY")
										{
											list = new MailClient.iCalendar.Value[]
											{
												new MailClient.iCalendar.IntegerValue(data)
											};
										}
										else
										{
											if (this.name == "RESOURCES")
											{
												list = new MailClient.iCalendar.Value[]
												{
													new MailClient.iCalendar.TextValue(data, escapeValue)
												};
											}
											else
											{
												if (this.name == "STATUS")
												{
													list = new MailClient.iCalendar.Value[]
													{
														new MailClient.iCalendar.TextValue(data, escapeValue)
													};
												}
												else
												{
													if (this.name == "SUMMARY")
													{
														list = new MailClient.iCalendar.Value[]
														{
															new MailClient.iCalendar.TextValue(data, escapeValue)
														};
													}
													else
													{
														// COMPLETED, DUE, RECURRENCE-ID, CREATED, DTSTAMP,
														// LAST-MODIFIED, REV and X-MOZ-LASTACK are always
														// read as DateTimeValue, with no VALUE check.
														if (this.name == "COMPLETED")
														{
															list = new MailClient.iCalendar.Value[]
															{
																new MailClient.iCalendar.DateTimeValue(data)
															};
														}
														else
														{
															// DTEND and DTSTART consult the VALUE parameter. A
															// single value equal to DATE, compared
															// case-insensitively, selects a DateValue; a missing
															// VALUE, several values or any other value selects a
															// DateTimeValue, so VALUE=date also gives a
															// DateValue.
															if (this.name == "DTEND")
															{
																MailClient.iCalendar.IParameter parameter = this.parameters.Find("VALUE");
																// The cast to ParameterValue holds because
																// CreateParameterValue makes a ParameterValue for
																// every parameter name except DELEGATED-TO and
																// DELEGATED-FROM.
																if (parameter != null && parameter.Values.Count == 1 && ((MailClient.iCalendar.ParameterValue)parameter.Values[0]).ParameterData.Equals("DATE", StringComparison.InvariantCultureIgnoreCase))
																{
																	list = new MailClient.iCalendar.Value[]
																	{
																		new MailClient.iCalendar.DateValue(data)
																	};
																}
																else
																{
																	list = new MailClient.iCalendar.Value[]
																	{
																		new MailClient.iCalendar.DateTimeValue(data)
																	};
																}
															}
															else
															{
																if (this.name == "DUE")
																{
																	list = new MailClient.iCalendar.Value[]
																	{
																		new MailClient.iCalendar.DateTimeValue(data)
																	};
																}
																else
																{
																	// This branch follows the same VALUE=DATE rule as
																	// DTEND, with its own parameter lookup.
																	if (this.name == "DTSTART")
																	{
																		MailClient.iCalendar.IParameter parameter2 = this.parameters.Find("VALUE");
																		if (parameter2 != null && parameter2.Values.Count == 1 && ((MailClient.iCalendar.ParameterValue)parameter2.Values[0]).ParameterData.Equals("DATE", StringComparison.InvariantCultureIgnoreCase))
																		{
																			list = new MailClient.iCalendar.Value[]
																			{
																				new MailClient.iCalendar.DateValue(data)
																			};
																		}
																		else
																		{
																			list = new MailClient.iCalendar.Value[]
																			{
																				new MailClient.iCalendar.DateTimeValue(data)
																			};
																		}
																	}
																	else
																	{
																		// DURATION is always a DurationValue; TRIGGER below
																		// falls back to the same type.
																		if (this.name == "DURATION")
																		{
																			list = new MailClient.iCalendar.Value[]
																			{
																				new MailClient.iCalendar.DurationValue(data)
																			};
																		}
																		else
																		{
																			if (this.name == "FREEBUSY")
																			{
																				// FREEBUSY may list several comma-separated periods,
																				// each of which becomes its own value.
																				list = Array.ConvertAll(data.Split(','), period => (MailClient.iCalendar.IValue)new MailClient.iCalendar.PeriodValue(period));
																			}
																			else
																			{
																				if (this.name == "TRANSP")
																				{
																					list = new MailClient.iCalendar.Value[]
																					{
																						new MailClient.iCalendar.TextValue(data, escapeValue)
																					};
																				}
																				else
																				{
																					// ATTENDEE and ORGANIZER each hold one calendar
																					// address. Their DELEGATED-TO and DELEGATED-FROM
																					// parameters were already typed as CalAddressValue
																					// when the parameters were read.
																					if (this.name == "ATTENDEE")
																					{
																						list = new MailClient.iCalendar.Value[]
																						{
																							new MailClient.iCalendar.CalAddressValue(data)
																						};
																					}
																					else
																					{
																						if (this.name == "CONTACT")
																						{
																							list = new MailClient.iCalendar.Value[]
																							{
																								new MailClient.iCalendar.TextValue(data, escapeValue)
																							};
																						}
																						else
																						{
																							if (this.name == "ORGANIZER")
																							{
																								list = new MailClient.iCalendar.Value[]
																								{
																									new MailClient.iCalendar.CalAddressValue(data)
																								};
																							}
																							else
																							{
																								if (this.name == "RECURRENCE-ID")
																								{
																									list = new MailClient.iCalendar.Value[]
																									{
																										new MailClient.iCalendar.DateTimeValue(data)
																									};
																								}
																								else
																								{
																									if (this.name == "RELATED-TO")
																									{
																										list = new MailClient.iCalendar.Value[]
																										{
																											new MailClient.iCalendar.TextValue(data, escapeValue)
																										};
																									}
																									else
																									{
																										if (this.name == "UID")
																										{
																											list = new MailClient.iCalendar.Value[]
																											{
																												new MailClient.iCalendar.TextValue(data, escapeValue)
																											};
																										}
																										else
																										{
																											if (this.name == "CREATED")
																											{
																												list = new MailClient.iCalendar.Value[]
																												{
																													new MailClient.iCalendar.DateTimeValue(data)
																												};
																											}
																											else
																											{
																												if (this.name == "DTSTAMP")
																												{
																													list = new MailClient.iCalendar.Value[]
																													{
																														new MailClient.iCalendar.DateTimeValue(data)
																													};
																												}
																												else
																												{
																													if (this.name == "LAST-MODIFIED")
																													{
																														list = new MailClient.iCalendar.Value[]
																														{
																															new MailClient.iCalendar.DateTimeValue(data)
																														};
																													}
																													else
																													{
																														if (this.name == "SEQUENCE")
																														{
																															list = new MailClient.iCalendar.Value[]
																															{
																																new MailClient.iCalendar.IntegerValue(data)
																															};
																														}
																														else
																														{
																															// REQUEST-STATUS keeps its ';'-separated parts in
																															// one TextValue, unlike N, ADR and ORG, which use
																															// StructuredTextValue.
																															if (this.name == "REQUEST-STATUS")
																															{
																																list = new MailClient.iCalendar.Value[]
																																{
																																	new MailClient.iCalendar.TextValue(data, escapeValue)
																																};
																															}
																															else
																															{
																																if (this.name == "ACTION")
																																{
																																	list = new MailClient.iCalendar.Value[]
																																	{
																																		new MailClient.iCalendar.TextValue(data, escapeValue)
																																	};
																																}
																																else
																																{
																																	// TRIGGER works the other way round from DTSTART: it
																																	// defaults to DurationValue, and only a single VALUE
																																	// of DATE-TIME, in any case, selects a
																																	// DateTimeValue. "TRIGGER:-PT15M" therefore gives a
																																	// DurationValue.
																																	if (this.name == "TRIGGER")
																																	{
																																		MailClient.iCalendar.IParameter parameter3 = this.parameters.Find("VALUE");
																																		if (parameter3 != null && parameter3.Values.Count == 1 && ((MailClient.iCalendar.ParameterValue)parameter3.Values[0]).ParameterData.Equals("DATE-TIME", StringComparison.InvariantCultureIgnoreCase))
																																		{
																																			list = new MailClient.iCalendar.Value[]
																																			{
																																				new MailClient.iCalendar.DateTimeValue(data)
																																			};
																																		}
																																		else
																																		{
																																			list = new MailClient.iCalendar.Value[]
																																			{
																																				new MailClient.iCalendar.DurationValue(data)
																																			};
																																		}
																																	}
																																	else
																																	{
																																		if (this.name == "REPEAT")
																																		{
																																			list = new MailClient.iCalendar.Value[]
																																			{
																																				new MailClient.iCalendar.IntegerValue(data)
																																			};
																																		}
																																		else
																																		{
																																			if (this.name == "RELATED")
																																			{
																																				list = new MailClient.iCalendar.Value[]
																																				{
																																					new MailClient.iCalendar.TextValue(data, escapeValue)
																																				};
																																			}
																																			else
																																			{
																																				// ATTACH looks up ENCODING again instead of using
																																				// enc. A single BASE64 value, in any case, gives a
																																				// BinaryValue; anything else, including no ENCODING
																																				// at all, treats the data as a URI.
																																				if (this.name == "ATTACH")
																																				{
																																					MailClient.iCalendar.IParameter parameter4 = this.parameters.Find("ENCODING");
																																					if (parameter4 != null && parameter4.Values.Count == 1 && ((MailClient.iCalendar.ParameterValue)parameter4.Values[0]).ParameterData.Equals("BASE64", StringComparison.InvariantCultureIgnoreCase))
																																					{
																																						list = new MailClient.iCalendar.Value[]
																																						{
																																							new MailClient.iCalendar.BinaryValue(data)
																																						};
																																					}
																																					else
																																					{
																																						list = new MailClient.iCalendar.Value[]
																																						{
																																							new MailClient.iCalendar.URIValue(data)
																																						};
																																					}
																																				}
																																				else
																																				{
																																					// RRULE data stays in one RecurValue; its
																																					// ';'-separated parts are not split here.
																																					if (this.name == "RRULE")
																																					{
																																						list = new MailClient.iCalendar.Value[]
																																						{
																																							new MailClient.iCalendar.RecurValue(data)
																																						};
																																					}
																																					else
																																					{
																																						// EXDATE may list several entries separated by plain
																																						// commas, and each piece becomes its own
																																						// DateTimeValue. Backslashes get no escape handling
																																						// here, "a,,b" gives three pieces with an empty one
																																						// in the middle, and empty data gives one empty
																																						// piece.
																																						if (this.name == "EXDATE")
																																						{
																																							string[] array = data.Split(new char[]
																																							{
																																								','
																																							});
																																							// The array element type is Value and it is filled
																																							// through the IList<IValue> view, which works
																																							// because DateTimeValue is a Value, as the other
																																							// branches' initializers show.
																																							list = new MailClient.iCalendar.Value[array.Length];
																																							for (int i = 0; i < array.Length; i++)
																																							{
																																								list[i] = new MailClient.iCalendar.DateTimeValue(array[i]);
																																							}
																																						}
																																						else
																																						{
																																							// As a property, TZID is plain text. A TZID
																																							// parameter on DTSTART or DTEND is not consulted
																																							// when those branches pick their value type.
																																							if (this.name == "TZID")
																																							{
																																								list = new MailClient.iCalendar.Value[]
																																								{
																																									new MailClient.iCalendar.TextValue(data, escapeValue)
																																								};
																																							}
																																							else
																																							{
																																								// TZOFFSETFROM, TZOFFSETTO and TZ further down are
																																								// all read as UTCOffsetValue.
																																								if (this.name == "TZOFFSETFROM")
																																								{
																																									list = new MailClient.iCalendar.Value[]
																																									{
																																										new MailClient.iCalendar.UTCOffsetValue(data)
																																									};
																																								}
																																								else
																																								{
																																									if (this.name == "TZOFFSETTO")
																																									{
																																										list = new MailClient.iCalendar.Value[]
																																										{
																																											new MailClient.iCalendar.UTCOffsetValue(data)
																																										};
																																									}
																																									else
																																									{
																																										if (this.name == "TZNAME")
																																										{
																																											list = new MailClient.iCalendar.Value[]
																																											{
																																												new MailClient.iCalendar.TextValue(data, escapeValue)
																																											};
																																										}
																																										else
																																										{
																																											// SOURCE, URL, FBURL, CALADRURI, CALURI and MEMBER
																																											// are all URIValue, with no ENCODING check.
																																											if (this.name == "SOURCE")
																																											{
																																												list = new MailClient.iCalendar.Value[]
																																												{
																																													new MailClient.iCalendar.URIValue(data)
																																												};
																																											}
																																											else
																																											{
																																												// The names from here on, such as FN, N, ADR and
																																												// TEL, are vCard properties, and they go through the
																																												// same chain.
																																												if (this.name == "NAME")
																																												{
																																													list = new MailClient.iCalendar.Value[]
																																													{
																																														new MailClient.iCalendar.TextValue(data, escapeValue)
																																													};
																																												}
																																												else
																																												{
																																													if (this.name == "KIND")
																																													{
																																														list = new MailClient.iCalendar.Value[]
																																														{
																																															new MailClient.iCalendar.TextValue(data, escapeValue)
																																														};
																																													}
																																													else
																																													{
																																														if (this.name == "FN")
																																														{
																																															list = new MailClient.iCalendar.Value[]
																																															{
																																																new MailClient.iCalendar.TextValue(data, escapeValue)
																																															};
																																														}
																																														else
																																														{
																																															// N, ADR and ORG keep their ';'-separated components
																																															// together in one StructuredTextValue rather than
																																															// splitting them into several values.
																																															if (this.name == "N")
																																															{
																																																list = new MailClient.iCalendar.Value[]
																																																{
																																																	new MailClient.iCalendar.StructuredTextValue(data)
																																																};
																																															}
																																															else
																																															{
																																																// NICKNAME is split the same way as CATEGORIES:
																																																// backslash-escaped commas stay inside their item,
																																																// and each item is built with true.
																																																if (this.name == "NICKNAME")
																																																{
																																																	List<MailClient.iCalendar.IValue> list3 = new List<MailClient.iCalendar.IValue>();
																																																	foreach (string data3 in Property.SplitValues(data))
																																																	{
																																																		list3.Add(new MailClient.iCalendar.TextValue(data3, true));
																																																	}
																																																	list = list3.ToArray();
																																																}
																																																else
																																																{
																																																	// PHOTO accepts either "b" or "BASE64" as its single
																																																	// ENCODING value, compared ordinally ignoring case,
																																																	// to get a BinaryValue; otherwise the data is a URI.
																																																	// It uses the enc found at the top of the method,
																																																	// which is set even when there is no CHARSET.
																																																	if (this.name == "PHOTO")
																																																	{
																																																		if (enc != null && enc.Values.Count == 1 && (((MailClient.iCalendar.ParameterValue)enc.Values[0]).ParameterData.Equals("b", StringComparison.OrdinalIgnoreCase) || ((MailClient.iCalendar.ParameterValue)enc.Values[0]).ParameterData.Equals("BASE64", StringComparison.OrdinalIgnoreCase)))
																																																		{
																																																			list = new MailClient.iCalendar.Value[]
																																																			{
																																																				new MailClient.iCalendar.BinaryValue(data)
																																																			};
																																																		}
																																																		else
																																																		{
																																																			list = new MailClient.iCalendar.Value[]
																																																			{
																																																				new MailClient.iCalendar.URIValue(data)
																																																			};
																																																		}
																																																	}
																																																	else
																																																	{
																																																		// BDAY, DDAY and ANNIVERSARY default to
																																																		// DateTimeValue. A single VALUE of "text", in any
																																																		// case, keeps the data as a TextValue instead, so
																																																		// free-form text is not parsed as a date.
																																																		if (this.name == "BDAY")
																																																		{
																																																			MailClient.iCalendar.IParameter parameter5 = this.parameters.Find("VALUE");
																																																			if (parameter5 != null && parameter5.Values.Count == 1 && ((MailClient.iCalendar.ParameterValue)parameter5.Values[0]).ParameterData.Equals("text", StringComparison.OrdinalIgnoreCase))
																																																			{
																																																				list = new MailClient.iCalendar.Value[]
																																																				{
																																																					new MailClient.iCalendar.TextValue(data, escapeValue)
																																																				};
																																																			}
																																																			else
																																																			{
																																																				list = new MailClient.iCalendar.Value[]
																																																				{
																																																					new MailClient.iCalendar.DateTimeValue(data)
																																																				};
																																																			}
																																																		}
																																																		else
																																																		{
																																																			if (this.name == "DDAY")
																																																			{
																																																				MailClient.iCalendar.IParameter parameter6 = this.parameters.Find("VALUE");
																																																				if (parameter6 != null && parameter6.Values.Count == 1 && ((MailClient.iCalendar.ParameterValue)parameter6.Values[0]).ParameterData.Equals("text", StringComparison.OrdinalIgnoreCase))
																																																				{
																																																					list = new MailClient.iCalendar.Value[]
																																																					{
																																																						new MailClient.iCalendar.TextValue(data, escapeValue)
																																																					};
																																																				}
																																																				else
																																																				{
																																																					list = new MailClient.iCalendar.Value[]
																																																					{
																																																						new MailClient.iCalendar.DateTimeValue(data)
																																																					};
																																																				}
																																																			}
																																																			else
																																																			{
																																																				if (this.name == "BIRTH")
																																																				{
																																																					list = new MailClient.iCalendar.Value[]
																																																					{
																																																						new MailClient.iCalendar.TextValue(data, escapeValue)
																																																					};
																																																				}
																																																				else
																																																				{
																																																					if (this.name == "DEATH")
																																																					{
																																																						list = new MailClient.iCalendar.Value[]
																																																						{
																																																							new MailClient.iCalendar.TextValue(data, escapeValue)
																																																						};
																																																					}
																																																					else
																																																					{
																																																						if (this.name == "GENDER")
																																																						{
																																																							list = new MailClient.iCalendar.Value[]
																																																							{
																																																								new MailClient.iCalendar.TextValue(data, escapeValue)
																																																							};
																																																						}
																																																						else
																																																						{
																																																							if (this.name == "ADR")
																																																							{
																																																								list = new MailClient.iCalendar.Value[]
																																																								{
																																																									new MailClient.iCalendar.StructuredTextValue(data)
																																																								};
																																																							}
																																																							else
																																																							{
																																																								if (this.name == "LABEL")
																																																								{
																																																									list = new MailClient.iCalendar.Value[]
																																																									{
																																																										new MailClient.iCalendar.TextValue(data, escapeValue)
																																																									};
																																																								}
																																																								else
																																																								{
																																																									// TEL data goes into a URIValue whatever its other
																																																									// parameters say.
																																																									if (this.name == "TEL")
																																																									{
																																																										list = new MailClient.iCalendar.Value[]
																																																										{
																																																											new MailClient.iCalendar.URIValue(data)
																																																										};
																																																									}
																																																									else
																																																									{
																																																										if (this.name == "EMAIL")
																																																										{
																																																											list = new MailClient.iCalendar.Value[]
																																																											{
																																																												new MailClient.iCalendar.TextValue(data, escapeValue)
																																																											};
																																																										}
																																																										else
																																																										{
																																																											if (this.name == "IMPP")
																																																											{
																																																												list = new MailClient.iCalendar.Value[]
																																																												{
																																																													new MailClient.iCalendar.TextValue(data, escapeValue)
																																																												};
																																																											}
																																																											else
																																																											{
																																																												if (this.name == "LANG")
																																																												{
																																																													list = new MailClient.iCalendar.Value[]
																																																													{
																																																														new MailClient.iCalendar.TextValue(data, escapeValue)
																																																													};
																																																												}
																																																												else
																																																												{
																																																													if (this.name == "TZ")
																																																													{
																																																														list = new MailClient.iCalendar.Value[]
																																																														{
																																																															new MailClient.iCalendar.UTCOffsetValue(data)
																																																														};
																																																													}
																																																													else
																																																													{
																																																														// GEO keeps both coordinates in one TextValue; the
																																																														// ';' between them is not split.
																																																														if (this.name == "GEO")
																																																														{
																																																															list = new MailClient.iCalendar.Value[]
																																																															{
																																																																new MailClient.iCalendar.TextValue(data, escapeValue)
																																																															};
																																																														}
																																																														else
																																																														{
																																																															if (this.name == "TITLE")
																																																															{
																																																																list = new MailClient.iCalendar.Value[]
																																																																{
																																																																	new MailClient.iCalendar.TextValue(data, escapeValue)
																																																																};
																																																															}
																																																															else
																																																															{
																																																																if (this.name == "ROLE")
																																																																{
																																																																	list = new MailClient.iCalendar.Value[]
																																																																	{
																																																																		new MailClient.iCalendar.TextValue(data, escapeValue)
																																																																	};
																																																																}
																																																																else
																																																																{
																																																																	// LOGO, SOUND and KEY test only for ENCODING "b".
																																																																	// ENCODING=BASE64 therefore leaves them on the
																																																																	// non-binary branch, unlike PHOTO.
																																																																	if (this.name == "LOGO")
																																																																	{
																																																																		if (enc != null && enc.Values.Count == 1 && ((MailClient.iCalendar.ParameterValue)enc.Values[0]).ParameterData.Equals("b", StringComparison.OrdinalIgnoreCase))
																																																																		{
																																																																			list = new MailClient.iCalendar.Value[]
																																																																			{
																																																																				new MailClient.iCalendar.BinaryValue(data)
																																																																			};
																																																																		}
																																																																		else
																																																																		{
																																																																			list = new MailClient.iCalendar.Value[]
																																																																			{
																																																																				new MailClient.iCalendar.URIValue(data)
																																																																			};
																																																																		}
																																																																	}
																																																																	else
																																																																	{
																																																																		if (this.name == "ORG")
																																																																		{
																																																																			list = new MailClient.iCalendar.Value[]
																																																																			{
																																																																				new MailClient.iCalendar.StructuredTextValue(data)
																																																																			};
																																																																		}
																																																																		else
																																																																		{
																																																																			if (this.name == "MEMBER")
																																																																			{
																																																																				list = new MailClient.iCalendar.Value[]
																																																																				{
																																																																					new MailClient.iCalendar.URIValue(data)
																																																																				};
																																																																			}
																																																																			else
																																																																			{
																																																																				if (this.name == "NOTE")
																																																																				{
																																																																					list = new MailClient.iCalendar.Value[]
																																																																					{
																																																																						new MailClient.iCalendar.TextValue(data, escapeValue)
																																																																					};
																																																																				}
																																																																				else
																																																																				{
																																																																					if (this.name == "PRODID")
																																																																					{
																																																																						list = new MailClient.iCalendar.Value[]
																																																																						{
																																																																							new MailClient.iCalendar.TextValue(data, escapeValue)
																																																																						};
																																																																					}
																																																																					else
																																																																					{
																																																																						if (this.name == "REV")
																																																																						{
																																																																							list = new MailClient.iCalendar.Value[]
																																																																							{
																																																																								new MailClient.iCalendar.DateTimeValue(data)
																																																																							};
																																																																						}
																																																																						else
																																																																						{
																																																																							// SORT-STRING always passes true, even after
																																																																							// quoted-printable decoding, whereas the
																																																																							// neighbouring text names pass escapeValue.
																																																																							if (this.name == "SORT-STRING")
																																																																							{
																																																																								list = new MailClient.iCalendar.Value[]
																																																																								{
																																																																									new MailClient.iCalendar.TextValue(data, true)
																																																																								};
																																																																							}
																																																																							else
																																																																							{
																																																																								if (this.name == "SOUND")
																																																																								{
																																																																									if (enc != null && enc.Values.Count == 1 && ((MailClient.iCalendar.ParameterValue)enc.Values[0]).ParameterData.Equals("b", StringComparison.OrdinalIgnoreCase))
																																																																									{
																																																																										list = new MailClient.iCalendar.Value[]
																																																																										{
																																																																											new MailClient.iCalendar.BinaryValue(data)
																																																																										};
																																																																									}
																																																																									else
																																																																									{
																																																																										list = new MailClient.iCalendar.Value[]
																																																																										{
																																																																											new MailClient.iCalendar.URIValue(data)
																																																																										};
																																																																									}
																																																																								}
																																																																								else
																																																																								{
																																																																									if (this.name == "URL")
																																																																									{
																																																																										list = new MailClient.iCalendar.Value[]
																																																																										{
																																																																											new MailClient.iCalendar.URIValue(data)
																																																																										};
																																																																									}
																																																																									else
																																																																									{
																																																																										if (this.name == "VERSION")
																																																																										{
																																																																											list = new MailClient.iCalendar.Value[]
																																																																											{
																																																																												new MailClient.iCalendar.TextValue(data, escapeValue)
																																																																											};
																																																																										}
																																																																										else
																																																																										{
																																																																											// KEY differs from LOGO and SOUND in its fallback:
																																																																											// without ENCODING=b the data is kept as text, not
																																																																											// as a URI.
																																																																											if (this.name == "KEY")
																																																																											{
																																																																												if (enc != null && enc.Values.Count == 1 && ((MailClient.iCalendar.ParameterValue)enc.Values[0]).ParameterData.Equals("b", StringComparison.OrdinalIgnoreCase))
																																																																												{
																																																																													list = new MailClient.iCalendar.Value[]
																																																																													{
																																																																														new MailClient.iCalendar.BinaryValue(data)
																																																																													};
																																																																												}
																																																																												else
																																																																												{
																																																																													list = new MailClient.iCalendar.Value[]
																																																																													{
																																																																														new MailClient.iCalendar.TextValue(data, escapeValue)
																																																																													};
																																																																												}
																																																																											}
																																																																											else
																																																																											{
																																																																												if (this.name == "FBURL")
																																																																												{
																																																																													list = new MailClient.iCalendar.Value[]
																																																																													{
																																																																														new MailClient.iCalendar.URIValue(data)
																																																																													};
																																																																												}
																																																																												else
																																																																												{
																																																																													if (this.name == "CALADRURI")
																																																																													{
																																																																														list = new MailClient.iCalendar.Value[]
																																																																														{
																																																																															new MailClient.iCalendar.URIValue(data)
																																																																														};
																																																																													}
																																																																													else
																																																																													{
																																																																														if (this.name == "CALURI")
																																																																														{
																																																																															list = new MailClient.iCalendar.Value[]
																																																																															{
																																																																																new MailClient.iCalendar.URIValue(data)
																																																																															};
																																																																														}
																																																																														else
																																																																														{
																																																																															if (this.name == "ANNIVERSARY")
																																																																															{
																																																																																MailClient.iCalendar.IParameter parameter7 = this.parameters.Find("VALUE");
																																																																																if (parameter7 != null && parameter7.Values.Count == 1 && ((MailClient.iCalendar.ParameterValue)parameter7.Values[0]).ParameterData.Equals("text", StringComparison.OrdinalIgnoreCase))
																																																																																{
																																																																																	list = new MailClient.iCalendar.Value[]
																																																																																	{
																																																																																		new MailClient.iCalendar.TextValue(data, escapeValue)
																																																																																	};
																																																																																}
																																																																																else
																																																																																{
																																																																																	list = new MailClient.iCalendar.Value[]
																																																																																	{
																																																																																		new MailClient.iCalendar.DateTimeValue(data)
																																																																																	};
																																																																																}
																																																																															}
																																																																															else
																																																																															{
																																																																																// The X- names listed from here get explicit types;
																																																																																// any other X- name reaches the plain Value fallback
																																																																																// at the end.
																																																																																if (this.name == "X-MOZ-LASTACK")
																																																																																{
																																																																																	list = new MailClient.iCalendar.Value[]
																																																																																	{
																																																																																		new MailClient.iCalendar.DateTimeValue(data)
																																																																																	};
																																																																																}
																																																																																else
																																																																																{
																																																																																	if (this.name == "X-OUTLOOK-APPOINTMENT-COLOR")
																																																																																	{
																																																																																		list = new MailClient.iCalendar.Value[]
																																																																																		{
																																																																																			new MailClient.iCalendar.TextValue(data, escapeValue)
																																																																																		};
																																																																																	}
																																																																																	else
																																																																																	{
																																																																																		if (this.name == "OFFICE")
																																																																																		{
																																																																																			list = new MailClient.iCalendar.Value[]
																																																																																			{
																																																																																				new MailClient.iCalendar.TextValue(data, escapeValue)
																																																																																			};
																																																																																		}
																																																																																		else
																																																																																		{
																																																																																			if (this.name == "X-EM-BANKACCOUNT")
																																																																																			{
																																																																																				list = new MailClient.iCalendar.Value[]
																																																																																				{
																																																																																					new MailClient.iCalendar.TextValue(data, escapeValue)
																																																																																				};
																																																																																			}
																																																																																			else
																																																																																			{
																																																																																				if (this.name == "X-MS-INTERESTS")
																																																																																				{
																																																																																					list = new MailClient.iCalendar.Value[]
																																																																																					{
																																																																																						new MailClient.iCalendar.TextValue(data, escapeValue)
																																																																																					};
																																																																																				}
																																																																																				else
																																																																																				{
																																																																																					if (this.name == "X-SALUTATION")
																																																																																					{
																																																																																						list = new MailClient.iCalendar.Value[]
																																																																																						{
																																																																																							new MailClient.iCalendar.TextValue(data, escapeValue)
																																																																																						};
																																																																																					}
																																																																																					else
																																																																																					{
																																																																																						// This is the fallback for every name not matched
																																																																																						// above: the whole data is kept in one untyped
																																																																																						// Value.
																																																																																						list = new MailClient.iCalendar.Value[]
																																																																																						{
																																																																																							new MailClient.iCalendar.Value(data)
																																																																																						};
																																																																																					}
																																																																																				}
																																																																																			}
																																																																																		}
																																																																																	}
																																																																																}
																																																																															}
																																																																														}
																																																																													}
																																																																												}
																																																																											}
																																																																										}
																																																																									}
																																																																								}
																																																																							}
																																																																						}
																																																																					}
																																																																				}
																																																																			}
																																																																		}
																																																																	}
																																																																}
																																																															}
																																																														}
																																																													}
																																																												}
																																																											}
																																																										}
																																																									}
																																																								}
																																																							}
																																																						}
																																																					}
																																																				}
																																																			}
																																																		}
																																																	}
																																																}
																																															}
																																														}
																																													}
																																												}
																																											}
																																										}
																																									}
																																								}
																																							}
																																						}
																																					}
																																				}
																																			}
																																		}
																																	}
																																}
																															}
																														}
																													}
																												}
																											}
																										}
																									}
																								}
																							}
																						}
																					}
																				}
																			}
																		}
																	}
																}
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			// list is never null here, because the final else always assigns it, and LoadProperty
			// appends the result with AddRange.
			return list;
		}

		/// <summary>
		/// Splits data at commas that are not escaped. For each comma found, the backslashes
		/// directly before it are counted: an odd count escapes the comma and an even count does
		/// not, so in "a\\,b" the comma splits. Pieces keep their backslashes. Empty data, or data
		/// with no comma, yields one piece, and a trailing comma yields a final empty piece.
		/// </summary>
		private static IEnumerable<string> SplitValues(string data)
		{
			List<string> list = new List<string>();
			int pieceStart = 0;
			// i is reused as the comma position, so each pass resumes the search just after the
			// previous comma.
			for (int i = 0; i < data.Length; i++)
			{
				bool escaped = false;
				// IndexOf returns -1 when no comma is left. The escape check below then finds no
				// backslashes, and the i == -1 branch ends the loop.
				i = data.IndexOf(',', i);
				int backslashIndex = i - 1;
				// Walks left from the char before the comma and toggles escaped once per
				// backslash, stopping at the first other char.
				while (backslashIndex > 0 && data[backslashIndex--].Equals('\\'))
				{
					escaped = !escaped;
				}
				if (!escaped)
				{
					if (i == -1)
					{
						// Setting i to the length lets the for-loop's i++ end the loop; the
						// remainder after pieceStart is added once, after the loop.
						i = data.Length;
					}
					else
					{
						// Trace of "a\,b,c": the comma at 2 is escaped and skipped, the comma at 4
						// ends the piece "a\,b", and pieceStart moves to 5, so the final Substring
						// gives "c".
						list.Add(data.Substring(pieceStart, i - pieceStart));
						// pieceStart skips the comma itself.
						pieceStart = i + 1;
					}
				}
			}
			// The last piece is always added, so the result has one more entry than there are
			// unescaped commas.
			list.Add(data.Substring(pieceStart));
			return list;
		}

		/// <summary>
		/// Each ReadParameter call leaves pos on the ';' or ':' that ended that parameter. On ':'
		/// the method returns with pos still there; on ';' it steps past it to the next name.
		/// Running out of text before a ':' means there is no value part, so "X;" and "X;A=1;" are
		/// both rejected.
		/// </summary>
		private void LoadParameters(ref int pos, string parametersString)
		{
			while (pos < parametersString.Length)
			{
				this.ReadParameter(ref pos, parametersString);
				if (parametersString[pos] == ':')
				{
					return;
				}
				pos++;
			}
			throw new FormatException(string.Format(MailClient.Resources.iCalendar_base.ICalendarPropertyNotValid, parametersString));
		}

		/// <summary>
		/// Reads one parameter starting at pos and adds it to this.parameters. The name runs to the
		/// first ';', ':' or '='. After '=', comma-separated values follow, and a value in double
		/// quotes runs to the next '"' and is passed on with its quotes. Without '=', as with a
		/// bare QUOTED-PRINTABLE before the ':', a parameter with an empty value collection is
		/// added.
		/// </summary>
		private void ReadParameter(ref int pos, string parametersString)
		{
			MailClient.iCalendar.ValueCollection valueCollection = new MailClient.iCalendar.ValueCollection();
			// The search starts at pos, so separators earlier in the line are not found again.
			int nameEnd = parametersString.IndexOfAny(new char[]
			{
				';',
				':',
				'='
			}, pos);
			// With no separator after the name, the line ends inside the parameter list.
			if (nameEnd == -1)
			{
				throw new FormatException(string.Format(MailClient.Resources.iCalendar_base.ICalendarPropertyNotValid, parametersString));
			}
			string parameterName = parametersString.Substring(pos, nameEnd - pos);
			if (parametersString[nameEnd] == '=')
			{
				pos = nameEnd + 1;
				// Each pass does one of three things: it ends the parameter at ';' or ':', leaving
				// pos on that char for LoadParameters; it skips a ','; or it reads one quoted or
				// unquoted value.
				while (pos < parametersString.Length)
				{
					char c = parametersString[pos];
					if (c == ';' || c == ':')
					{
						this.parameters.Add(new Parameter(parameterName, valueCollection));
						return;
					}
					if (c == ',')
					{
						// Empty items are dropped: "A=x,,y" adds two values, and "A=;" adds a
						// parameter with no values.
						pos++;
					}
					else
					{
						if (c == '"')
						{
							// The closing quote is searched from the char after the opening one,
							// so ';', ':' and ',' inside the quotes are kept. For TZID="a:b" the
							// value passed on is the five chars "a:b" including both quotes.
							int closingQuote = parametersString.IndexOf('"', pos + 1);
							if (closingQuote == -1)
							{
								throw new FormatException(string.Format(MailClient.Resources.iCalendar_base.ICalendarParameterNotValid, parametersString));
							}
							valueCollection.Add(Property.CreateParameterValue(parameterName, parametersString.Substring(pos, closingQuote - pos + 1)));
							// pos lands just after the closing quote. Text directly after a quote,
							// as in "x"y, is read by the next pass as a new unquoted value.
							pos = closingQuote + 1;
						}
						else
						{
							// An unquoted value ends at the next ',', ';' or ':', and pos is left
							// on that char so the loop can act on it.
							int valueEnd = parametersString.IndexOfAny(new char[]
							{
								',',
								';',
								':'
							}, pos);
							// With no terminator left, there would be no ':' before the data, so
							// the line is rejected.
							if (valueEnd == -1)
							{
								throw new FormatException(string.Format(MailClient.Resources.iCalendar_base.ICalendarPropertyNotValid, parametersString));
							}
							string data = parametersString.Substring(pos, valueEnd - pos);
							pos = valueEnd;
							valueCollection.Add(Property.CreateParameterValue(parameterName, data));
						}
					}
				}
				// Reached when the text ends right after a quoted value or a comma, before any ';'
				// or ':'.
				throw new FormatException(string.Format(MailClient.Resources.iCalendar_base.ICalendarPropertyNotValid, parametersString));
			}
			// pos is left on the ';' or ':' that ended the bare name.
			pos = nameEnd;
			this.parameters.Add(new Parameter(parameterName, valueCollection));
		}

		/// <summary>
		/// DELEGATED-TO and DELEGATED-FROM values become CalAddressValue, and every other parameter
		/// value becomes a ParameterValue created with true, which the casts of Values[0] in
		/// CreatePropertyValue rely on. The name comparison is ordinal and case-sensitive, and
		/// quoted data arrives here with its quotes.
		/// </summary>
		private static MailClient.iCalendar.IValue CreateParameterValue(string name, string data)
		{
			MailClient.iCalendar.IValue result;
			if (!(name == "DELEGATED-TO"))
			{
				if (!(name == "DELEGATED-FROM"))
				{
					result = new MailClient.iCalendar.ParameterValue(data, true);
				}
				else
				{
					result = new MailClient.iCalendar.CalAddressValue(data);
				}
			}
			else
			{
				result = new MailClient.iCalendar.CalAddressValue(data);
			}
			return result;
		}

		/// <summary>
		/// Writes the stored name, the composed parameters, a ':' and the composed values. The
		/// group field is not written separately; a group read from a line is carried in the
		/// parameters, where LoadPropertyName added it.
		/// </summary>
		public string Compose()
		{
			return this.name + this.parameters.Compose() + ":" + this.values.Compose();
		}

		/// <summary>
		/// Returns only the name, without parameters or values; Compose gives the full line.
		/// </summary>
		public override string ToString()
		{
			return this.Name;
		}

		/// <summary>
		/// Each value and parameter is cloned through its own Clone rather than shared. The values
		/// go in through the IEnumerable constructor, and the cloned parameters are then added
		/// directly to the copy's collection in the same order.
		/// </summary>
		public object Clone()
		{
			List<MailClient.iCalendar.IValue> list = new List<MailClient.iCalendar.IValue>();
			foreach (MailClient.iCalendar.IValue value in this.values)
			{
				list.Add(value.Clone() as MailClient.iCalendar.IValue);
			}
			MailClient.iCalendar.Property property = new MailClient.iCalendar.Property(this.Name, list);
			foreach (MailClient.iCalendar.IParameter parameter in this.parameters)
			{
				property.parameters.Add(parameter.Clone() as MailClient.iCalendar.IParameter);
			}
			return property;
		}
	}
}
