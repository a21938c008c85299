using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using MailClient.Resources;

namespace MailClient.iCalendar
{
	/// <summary>
	/// A single property of a calendar or contact card: a name, an optional group prefix,
	/// parameters and typed values. Only the property-line constructor parses text. The other two
	/// constructors store a name and values as given. Malformed lines make the parsing path throw
	/// FormatException.
	/// </summary>
	public sealed class Property : MailClient.iCalendar.IProperty, ICloneable
	{
		private string name;

		/// <summary>
		/// Holds the prefix before the first dot in a name such as "ITEM1.TEL". It is null when the
		/// name has no dot, and it is always null for properties built by the name-and-values
		/// constructors, including clones.
		/// </summary>
		private string group;

		/// <summary>
		/// Both collections are created with the object, so Values and Parameters never return
		/// null, even for a property built with no values.
		/// </summary>
		private MailClient.iCalendar.ValueCollection values = new MailClient.iCalendar.ValueCollection();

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
		/// Names parsed from a line are already upper-cased by LoadPropertyName. Names passed to
		/// the name-and-values constructors are stored as given, so for those this can differ from
		/// Name.
		/// </summary>
		public string CapitalizedName
		{
			get
			{
				return this.Name.ToUpper();
			}
		}

		/// <summary>
		/// Parses one property line. The reader is touched only when a quoted-printable value ends
		/// in '='. In that case its continuation lines are read from it, so the reader's position
		/// moves past them.
		/// </summary>
		public Property(string propertyLine, MailClient.iCalendar.CalendarStreamReader reader)
		{
			this.LoadProperty(propertyLine, reader);
		}

		/// <summary>
		/// Unlike the parsing path, nothing is upper-cased, no group is split off and no parameters
		/// are added. The name is stored exactly as passed.
		/// </summary>
		public Property(string name, params MailClient.iCalendar.IValue[] values)
		{
			this.name = name;
			this.values.AddRange(values);
		}

		public Property(string name, IEnumerable<MailClient.iCalendar.IValue> values)
		{
			this.name = name;
			this.values.AddRange(values);
		}

		/// <summary>
		/// The name runs up to the first ';' or ':'. For "SUMMARY;LANGUAGE=en:Hi", num is 7 at the
		/// ';'. The parameters are read from index 8, which leaves num at the ':' on index 19, so
		/// the value starts at index 20 and is "Hi".
		/// </summary>
		private void LoadProperty(string propertyLine, MailClient.iCalendar.CalendarStreamReader reader)
		{
			int num = propertyLine.IndexOfAny(new char[]
			{
				';',
				':'
			});
			// A line with neither ';' nor ':' has no value separator and is rejected as a whole.
			bool flag = num == -1;
			if (flag)
			{
				throw new FormatException(string.Format(MailClient.Resources.iCalendar_base.ICalendarPropertyNotValid, propertyLine));
			}
			this.LoadPropertyName(propertyLine.Substring(0, num));
			// After a ';', LoadParameters leaves num on the ':' that ends the parameter list. A
			// ':' inside a quoted parameter value is skipped over there, so the increment below
			// always lands on the first value character.
			bool flag2 = propertyLine[num] == ';';
			if (flag2)
			{
				num++;
				this.LoadParameters(ref num, propertyLine);
			}
			// Steps over the ':'. With no parameters, num is already on it from the first search.
			num++;
			string data = propertyLine.Substring(num);
			// The parameters must be loaded before this call. CreatePropertyValue picks the value
			// type and the decoding from ENCODING, CHARSET and VALUE.
			this.values.AddRange(this.CreatePropertyValue(data, reader));
		}

		/// <summary>
		/// The whole name is upper-cased, so the exact-case comparisons in CreatePropertyValue
		/// match whatever case the line used. Only the first dot splits: "a.b.c" gives group "A"
		/// and name "B.C".
		/// </summary>
		private void LoadPropertyName(string propertyName)
		{
			propertyName = propertyName.ToUpper();
			int num = propertyName.IndexOf('.');
			bool flag = num != -1;
			if (flag)
			{
				// A trailing dot, as in "ITEM1.", would leave an empty name, so it is rejected.
				bool flag2 = num + 1 >= propertyName.Length;
				if (flag2)
				{
					throw new FormatException(string.Format(MailClient.Resources.iCalendar_base.ICalendarPropertyNotValid, propertyName));
				}
				this.name = propertyName.Substring(num + 1);
				this.group = propertyName.Substring(0, num);
				// The group is also stored as a parameter named after it, with no values. Compose
				// writes only the name and the parameters, so this parameter is the only way the
				// group reaches the output.
				this.parameters.Add(new Parameter(this.group));
			}
			else
			{
				this.name = propertyName;
				this.group = null;
			}
		}

		/// <summary>
		/// Turns quoted-printable text into raw bytes. The caller applies the charset afterwards.
		/// Example: "caf=C3=A9" gives the bytes 63 61 66 C3 A9, which read as UTF-8 give "café". A
		/// '=' that does not start a valid escape or a soft break is kept as a literal character.
		/// </summary>
		private static byte[] DecodeQuotedPrintable(string qpString)
		{
			// Each input character yields at most one byte, so a buffer as long as the input is
			// always enough. It is trimmed to the used length at the end.
			byte[] array = new byte[qpString.Length];
			int num = 0;
			int i = 0;
			while (i < qpString.Length)
			{
				char c = qpString[i];
				// A '=' as the last character has nothing after it to decode and falls through to
				// be copied literally.
				bool flag = c == '=' && i + 1 < qpString.Length;
				if (flag)
				{
					// "=\r" is a soft line break. The '=' and every CR or LF that follows are
					// dropped, so "ab=\r\ncd" decodes to "abcd". This is the exact form
					// CreatePropertyValue produces when it joins continuation lines.
					bool flag2 = qpString[i + 1] == '\r';
					if (flag2)
					{
						i += 2;
						while (i < qpString.Length && (qpString[i] == '\n' || qpString[i] == '\r'))
						{
							i++;
						}
						continue;
					}
					// Two characters must follow the '='. A short tail such as "=4" at the very
					// end is copied as it is.
					bool flag4 = i + 2 < qpString.Length;
					if (flag4)
					{
						string value = qpString.Substring(i + 1, 2);
						try
						{
							// A pair that is not hex throws FormatException and is caught below.
							// The '=' is then copied literally, and the two characters after it
							// are handled as ordinary input on the next passes.
							int code = int.Parse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
							array[num++] = (byte)code;
							i += 3;
							continue;
						}
						catch (FormatException)
						{
						}
					}
				}
				// Literal characters are stored by their low 8 bits only, so any character above
				// 0xFF loses its upper bits.
				array[num++] = (byte)qpString[i];
				i++;
			}
			byte[] array2 = new byte[num];
			Array.Copy(array, array2, num);
			return array2;
		}

		/// <summary>
		/// Builds the typed values from the raw text after the ':'. The name comparisons are exact
		/// and work only because LoadPropertyName upper-cased the name. Any name not listed gets a
		/// plain Value, so the result is never null and holds at least one value.
		/// </summary>
		private IEnumerable<MailClient.iCalendar.IValue> CreatePropertyValue(string data, MailClient.iCalendar.CalendarStreamReader reader)
		{
			// This flag is cleared only after quoted-printable decoding and is passed on by most
			// TextValue branches. CATEGORIES, NICKNAME and SORT-STRING always pass true instead.
			bool escapeValue = true;
			MailClient.iCalendar.IParameter enc = this.parameters.Find("ENCODING");
			MailClient.iCalendar.IParameter charset = this.parameters.Find("CHARSET");
			// Decoding needs both ENCODING and CHARSET, each with exactly one value.
			// ENCODING=QUOTED-PRINTABLE without a CHARSET leaves the data undecoded, and it then
			// goes to the value types as raw text.
			bool flag = enc != null && enc.Values.Count == 1 && charset != null && charset.Values.Count == 1;
			if (flag)
			{
				string charset2 = charset.Values[0].Data;
				Encoding enc2;
				try
				{
					enc2 = Encoding.GetEncoding(charset2);
				}
				catch (ArgumentException)
				{
					// An unrecognized charset name falls back to ASCII rather than failing the
					// whole line.
					enc2 = Encoding.ASCII;
				}
				// The cast holds because CreateParameterValue builds a ParameterValue for every
				// parameter except DELEGATED-TO and DELEGATED-FROM. Lower-casing makes the
				// encoding name match in any case.
				string value = ((MailClient.iCalendar.ParameterValue)enc.Values[0]).ParameterData.ToLowerInvariant();
				bool flag2 = value == "quoted-printable";
				if (flag2)
				{
					// A value that ends in '=' continues on the next physical line. Each
					// continuation is joined with CRLF so the decoder sees "=\r" and drops it as a
					// soft break. For example, "Hello=" followed by "World" becomes
					// "Hello=\r\nWorld", which decodes to "HelloWorld". Lines are pulled until one
					// no longer ends in '='.
					while (data.Length > 0 && data[data.Length - 1] == '=')
					{
						data = data + "\r\n" + reader.ReadLine();
					}
					// The charset is applied once to all the collected bytes, so a multibyte
					// character split across continuation lines still decodes as one character.
					data = enc2.GetString(Property.DecodeQuotedPrintable(data));
					escapeValue = false;
				}
			}
			IList<MailClient.iCalendar.IValue> list = null;
			bool flag4 = this.name == "METHOD";
			if (flag4)
			{
				list = new MailClient.iCalendar.Value[]
				{
					new MailClient.iCalendar.TextValue(data, escapeValue)
				};
			}
			else
			{
				bool flag5 = this.name == "CATEGORIES";
				if (flag5)
				{
					// CATEGORIES is a comma list, and each item becomes its own TextValue. The
					// split ignores commas escaped with a backslash.
					List<MailClient.iCalendar.IValue> list2 = new List<MailClient.iCalendar.IValue>();
					foreach (string data2 in Property.SplitValues(data))
					{
						list2.Add(new MailClient.iCalendar.TextValue(data2, true));
					}
					list = list2.ToArray();
				}
				else
				{
					bool flag6 = this.name == "CLASS";
					if (flag6)
					{
						list = new MailClient.iCalendar.Value[]
						{
							new MailClient.iCalendar.TextValue(data, escapeValue)
						};
					}
					else
					{
						bool flag7 = this.name == "COMMENT";
						if (flag7)
						{
							list = new MailClient.iCalendar.Value[]
							{
								new MailClient.iCalendar.TextValue(data, escapeValue)
							};
						}
						else
						{
							bool flag8 = this.name == "DESCRIPTION";
							if (flag8)
							{
								list = new MailClient.iCalendar.Value[]
								{
									new MailClient.iCalendar.TextValue(data, escapeValue)
								};
							}
							else
							{
								bool flag9 = this.name == "LOCATION";
								if (flag9)
								{
									list = new MailClient.iCalendar.Value[]
									{
										new MailClient.iCalendar.TextValue(data, escapeValue)
									};
								}
								else
								{
									bool flag10 = this.name == "PERCENT-COMPLETE";
									if (flag10)
									{
										list = new MailClient.iCalendar.Value[]
										{
											new MailClient.iCalendar.IntegerValue(data)
										};
									}
									else
									{
										bool flag11 = this.name == "PRIORITY";
										if (flag11)
										{
											list = new MailClient.iCalendar.Value[]
											{
												new MailClient.iCalendar.IntegerValue(data)
											};
										}
										else
										{
											bool flag12 = this.name == "RESOURCES";
											if (flag12)
											{
												list = new MailClient.iCalendar.Value[]
												{
													new MailClient.iCalendar.TextValue(data, escapeValue)
												};
											}
											else
											{
												bool flag13 = this.name == "STATUS";
												if (flag13)
												{
													list = new MailClient.iCalendar.Value[]
													{
														new MailClient.iCalendar.TextValue(data, escapeValue)
													};
												}
												else
												{
													bool flag14 = this.name == "SUMMARY";
													if (flag14)
													{
														list = new MailClient.iCalendar.Value[]
														{
															new MailClient.iCalendar.TextValue(data, escapeValue)
														};
													}
													else
													{
														bool flag15 = this.name == "COMPLETED";
														if (flag15)
														{
															list = new MailClient.iCalendar.Value[]
															{
																new MailClient.iCalendar.DateTimeValue(data)
															};
														}
														else
														{
															bool flag16 = this.name == "DTEND";
															if (flag16)
															{
																MailClient.iCalendar.IParameter parameter = this.parameters.Find("VALUE");
																// DTEND is a date only when VALUE has exactly one
																// value equal to DATE in any case. A missing or
																// multi-valued VALUE gives a date-time.
																bool flag17 = parameter != null && parameter.Values.Count == 1 && ((MailClient.iCalendar.ParameterValue)parameter.Values[0]).ParameterData.Equals("DATE", StringComparison.InvariantCultureIgnoreCase);
																if (flag17)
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
																bool flag18 = this.name == "DUE";
																if (flag18)
																{
																	list = new MailClient.iCalendar.Value[]
																	{
																		new MailClient.iCalendar.DateTimeValue(data)
																	};
																}
																else
																{
																	bool flag19 = this.name == "DTSTART";
																	if (flag19)
																	{
																		MailClient.iCalendar.IParameter parameter2 = this.parameters.Find("VALUE");
																		// Same rule as DTEND: only a single VALUE=DATE gives
																		// a DateValue.
																		bool flag20 = parameter2 != null && parameter2.Values.Count == 1 && ((MailClient.iCalendar.ParameterValue)parameter2.Values[0]).ParameterData.Equals("DATE", StringComparison.InvariantCultureIgnoreCase);
																		if (flag20)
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
																		bool flag21 = this.name == "DURATION";
																		if (flag21)
																		{
																			list = new MailClient.iCalendar.Value[]
																			{
																				new MailClient.iCalendar.DurationValue(data)
																			};
																		}
																		else
																		{
																			bool flag22 = this.name == "FREEBUSY";
																			if (flag22)
																			{
																				// FREEBUSY may list several comma-separated periods,
																				// each of which becomes its own value.
																				list = Array.ConvertAll(data.Split(','), period => (MailClient.iCalendar.IValue)new MailClient.iCalendar.PeriodValue(period));
																			}
																			else
																			{
																				bool flag23 = this.name == "TRANSP";
																				if (flag23)
																				{
																					list = new MailClient.iCalendar.Value[]
																					{
																						new MailClient.iCalendar.TextValue(data, escapeValue)
																					};
																				}
																				else
																				{
																					bool flag24 = this.name == "ATTENDEE";
																					if (flag24)
																					{
																						list = new MailClient.iCalendar.Value[]
																						{
																							new MailClient.iCalendar.CalAddressValue(data)
																						};
																					}
																					else
																					{
																						bool flag25 = this.name == "CONTACT";
																						if (flag25)
																						{
																							list = new MailClient.iCalendar.Value[]
																							{
																								new MailClient.iCalendar.TextValue(data, escapeValue)
																							};
																						}
																						else
																						{
																							bool flag26 = this.name == "ORGANIZER";
																							if (flag26)
																							{
																								list = new MailClient.iCalendar.Value[]
																								{
																									new MailClient.iCalendar.CalAddressValue(data)
																								};
																							}
																							else
																							{
																								bool flag27 = this.name == "RECURRENCE-ID";
																								if (flag27)
																								{
																									list = new MailClient.iCalendar.Value[]
																									{
																										new MailClient.iCalendar.DateTimeValue(data)
																									};
																								}
																								else
																								{
																									bool flag28 = this.name == "RELATED-TO";
																									if (flag28)
																									{
																										list = new MailClient.iCalendar.Value[]
																										{
																											new MailClient.iCalendar.TextValue(data, escapeValue)
																										};
																									}
																									else
																									{
																										bool flag29 = this.name == "UID";
																										if (flag29)
																										{
																											list = new MailClient.iCalendar.Value[]
																											{
																												new MailClient.iCalendar.TextValue(data, escapeValue)
																											};
																										}
																										else
																										{
																											bool flag30 = this.name == "CREATED";
																											if (flag30)
																											{
																												list = new MailClient.iCalendar.Value[]
																												{
																													new MailClient.iCalendar.DateTimeValue(data)
																												};
																											}
																											else
																											{
																												bool flag31 = this.name == "DTSTAMP";
																												if (flag31)
																												{
																													list = new MailClient.iCalendar.Value[]
																													{
																														new MailClient.iCalendar.DateTimeValue(data)
																													};
																												}
																												else
																												{
																													bool flag32 = this.name == "LAST-MODIFIED";
																													if (flag32)
																													{
																														list = new MailClient.iCalendar.Value[]
																														{
																															new MailClient.iCalendar.DateTimeValue(data)
																														};
																													}
																													else
																													{
																														bool flag33 = this.name == "SEQUENCE";
																														if (flag33)
																														{
																															list = new MailClient.iCalendar.Value[]
																															{
																																new MailClient.iCalendar.IntegerValue(data)
																															};
																														}
																														else
																														{
																															bool flag34 = this.name == "REQUEST-STATUS";
																															if (flag34)
																															{
																																list = new MailClient.iCalendar.Value[]
																																{
																																	new MailClient.iCalendar.TextValue(data, escapeValue)
																																};
																															}
																															else
																															{
																																bool flag35 = this.name == "ACTION";
																																if (flag35)
																																{
																																	list = new MailClient.iCalendar.Value[]
																																	{
																																		new MailClient.iCalendar.TextValue(data, escapeValue)
																																	};
																																}
																																else
																																{
																																	bool flag36 = this.name == "TRIGGER";
																																	if (flag36)
																																	{
																																		MailClient.iCalendar.IParameter parameter3 = this.parameters.Find("VALUE");
																																		// TRIGGER defaults to a duration. Only a single
																																		// VALUE=DATE-TIME makes it a DateTimeValue.
																																		bool flag37 = parameter3 != null && parameter3.Values.Count == 1 && ((MailClient.iCalendar.ParameterValue)parameter3.Values[0]).ParameterData.Equals("DATE-TIME", StringComparison.InvariantCultureIgnoreCase);
																																		if (flag37)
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
																																		bool flag38 = this.name == "REPEAT";
																																		if (flag38)
																																		{
																																			list = new MailClient.iCalendar.Value[]
																																			{
																																				new MailClient.iCalendar.IntegerValue(data)
																																			};
																																		}
																																		else
																																		{
																																			bool flag39 = this.name == "RELATED";
																																			if (flag39)
																																			{
																																				list = new MailClient.iCalendar.Value[]
																																				{
																																					new MailClient.iCalendar.TextValue(data, escapeValue)
																																				};
																																			}
																																			else
																																			{
																																				bool flag40 = this.name == "ATTACH";
																																				if (flag40)
																																				{
																																					MailClient.iCalendar.IParameter parameter4 = this.parameters.Find("ENCODING");
																																					// ATTACH is inline binary only with a single
																																					// ENCODING=BASE64. Any other encoding, or none,
																																					// reads the text as a URI.
																																					bool flag41 = parameter4 != null && parameter4.Values.Count == 1 && ((MailClient.iCalendar.ParameterValue)parameter4.Values[0]).ParameterData.Equals("BASE64", StringComparison.InvariantCultureIgnoreCase);
																																					if (flag41)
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
																																					bool flag42 = this.name == "RRULE";
																																					if (flag42)
																																					{
																																						list = new MailClient.iCalendar.Value[]
																																						{
																																							new MailClient.iCalendar.RecurValue(data)
																																						};
																																					}
																																					else
																																					{
																																						bool flag43 = this.name == "EXDATE";
																																						if (flag43)
																																						{
																																							// EXDATE splits on every comma with no escape
																																							// handling, unlike CATEGORIES. Each piece goes to
																																							// DateTimeValue, so "a,,b" passes an empty piece.
																																							string[] array = data.Split(new char[]
																																							{
																																								','
																																							});
																																							list = new MailClient.iCalendar.Value[array.Length];
																																							for (int i = 0; i < array.Length; i++)
																																							{
																																								list[i] = new MailClient.iCalendar.DateTimeValue(array[i]);
																																							}
																																						}
																																						else
																																						{
																																							bool flag44 = this.name == "TZID";
																																							if (flag44)
																																							{
																																								list = new MailClient.iCalendar.Value[]
																																								{
																																									new MailClient.iCalendar.TextValue(data, escapeValue)
																																								};
																																							}
																																							else
																																							{
																																								bool flag45 = this.name == "TZOFFSETFROM";
																																								if (flag45)
																																								{
																																									list = new MailClient.iCalendar.Value[]
																																									{
																																										new MailClient.iCalendar.UTCOffsetValue(data)
																																									};
																																								}
																																								else
																																								{
																																									bool flag46 = this.name == "TZOFFSETTO";
																																									if (flag46)
																																									{
																																										list = new MailClient.iCalendar.Value[]
																																										{
																																											new MailClient.iCalendar.UTCOffsetValue(data)
																																										};
																																									}
																																									else
																																									{
																																										bool flag47 = this.name == "TZNAME";
																																										if (flag47)
																																										{
																																											list = new MailClient.iCalendar.Value[]
																																											{
																																												new MailClient.iCalendar.TextValue(data, escapeValue)
																																											};
																																										}
																																										else
																																										{
																																											bool flag48 = this.name == "SOURCE";
																																											if (flag48)
																																											{
																																												list = new MailClient.iCalendar.Value[]
																																												{
																																													new MailClient.iCalendar.URIValue(data)
																																												};
																																											}
																																											else
																																											{
																																												bool flag49 = this.name == "NAME";
																																												if (flag49)
																																												{
																																													list = new MailClient.iCalendar.Value[]
																																													{
																																														new MailClient.iCalendar.TextValue(data, escapeValue)
																																													};
																																												}
																																												else
																																												{
																																													bool flag50 = this.name == "KIND";
																																													if (flag50)
																																													{
																																														list = new MailClient.iCalendar.Value[]
																																														{
																																															new MailClient.iCalendar.TextValue(data, escapeValue)
																																														};
																																													}
																																													else
																																													{
																																														bool flag51 = this.name == "FN";
																																														if (flag51)
																																														{
																																															list = new MailClient.iCalendar.Value[]
																																															{
																																																new MailClient.iCalendar.TextValue(data, escapeValue)
																																															};
																																														}
																																														else
																																														{
																																															bool flag52 = this.name == "N";
																																															if (flag52)
																																															{
																																																// N, ADR and ORG are read as multi-component
																																																// structured values rather than as single text.
																																																list = new MailClient.iCalendar.Value[]
																																																{
																																																	new MailClient.iCalendar.StructuredTextValue(data)
																																																};
																																															}
																																															else
																																															{
																																																bool flag53 = this.name == "NICKNAME";
																																																if (flag53)
																																																{
																																																	List<MailClient.iCalendar.IValue> list3 = new List<MailClient.iCalendar.IValue>();
																																																	// Split the same way as CATEGORIES. Each nickname is
																																																	// a separate TextValue, and escapeValue is always
																																																	// true.
																																																	foreach (string data3 in Property.SplitValues(data))
																																																	{
																																																		list3.Add(new MailClient.iCalendar.TextValue(data3, true));
																																																	}
																																																	list = list3.ToArray();
																																																}
																																																else
																																																{
																																																	bool flag54 = this.name == "PHOTO";
																																																	if (flag54)
																																																	{
																																																		// PHOTO accepts ENCODING "b" or "BASE64", while
																																																		// LOGO, SOUND and KEY accept only "b". A
																																																		// quoted-printable PHOTO has neither value, so it
																																																		// ends up as a URIValue.
																																																		bool flag55 = enc != null && enc.Values.Count == 1 && (((MailClient.iCalendar.ParameterValue)enc.Values[0]).ParameterData.Equals("b", StringComparison.OrdinalIgnoreCase) || ((MailClient.iCalendar.ParameterValue)enc.Values[0]).ParameterData.Equals("BASE64", StringComparison.OrdinalIgnoreCase));
																																																		if (flag55)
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
																																																		bool flag56 = this.name == "BDAY";
																																																		if (flag56)
																																																		{
																																																			MailClient.iCalendar.IParameter parameter5 = this.parameters.Find("VALUE");
																																																			// With a single VALUE=text, the text is kept as
																																																			// written. Otherwise it is read as a date-time. DDAY
																																																			// and ANNIVERSARY follow the same rule.
																																																			bool flag57 = parameter5 != null && parameter5.Values.Count == 1 && ((MailClient.iCalendar.ParameterValue)parameter5.Values[0]).ParameterData.Equals("text", StringComparison.OrdinalIgnoreCase);
																																																			if (flag57)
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
																																																			bool flag58 = this.name == "DDAY";
																																																			if (flag58)
																																																			{
																																																				MailClient.iCalendar.IParameter parameter6 = this.parameters.Find("VALUE");
																																																				bool flag59 = parameter6 != null && parameter6.Values.Count == 1 && ((MailClient.iCalendar.ParameterValue)parameter6.Values[0]).ParameterData.Equals("text", StringComparison.OrdinalIgnoreCase);
																																																				if (flag59)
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
																																																				bool flag60 = this.name == "BIRTH";
																																																				if (flag60)
																																																				{
																																																					list = new MailClient.iCalendar.Value[]
																																																					{
																																																						new MailClient.iCalendar.TextValue(data, escapeValue)
																																																					};
																																																				}
																																																				else
																																																				{
																																																					bool flag61 = this.name == "DEATH";
																																																					if (flag61)
																																																					{
																																																						list = new MailClient.iCalendar.Value[]
																																																						{
																																																							new MailClient.iCalendar.TextValue(data, escapeValue)
																																																						};
																																																					}
																																																					else
																																																					{
																																																						bool flag62 = this.name == "GENDER";
																																																						if (flag62)
																																																						{
																																																							list = new MailClient.iCalendar.Value[]
																																																							{
																																																								new MailClient.iCalendar.TextValue(data, escapeValue)
																																																							};
																																																						}
																																																						else
																																																						{
																																																							bool flag63 = this.name == "ADR";
																																																							if (flag63)
																																																							{
																																																								list = new MailClient.iCalendar.Value[]
																																																								{
																																																									new MailClient.iCalendar.StructuredTextValue(data)
																																																								};
																																																							}
																																																							else
																																																							{
																																																								bool flag64 = this.name == "LABEL";
																																																								if (flag64)
																																																								{
																																																									list = new MailClient.iCalendar.Value[]
																																																									{
																																																										new MailClient.iCalendar.TextValue(data, escapeValue)
																																																									};
																																																								}
																																																								else
																																																								{
																																																									bool flag65 = this.name == "TEL";
																																																									if (flag65)
																																																									{
																																																										list = new MailClient.iCalendar.Value[]
																																																										{
																																																											new MailClient.iCalendar.URIValue(data)
																																																										};
																																																									}
																																																									else
																																																									{
																																																										bool flag66 = this.name == "EMAIL";
																																																										if (flag66)
																																																										{
																																																											list = new MailClient.iCalendar.Value[]
																																																											{
																																																												new MailClient.iCalendar.TextValue(data, escapeValue)
																																																											};
																																																										}
																																																										else
																																																										{
																																																											bool flag67 = this.name == "IMPP";
																																																											if (flag67)
																																																											{
																																																												list = new MailClient.iCalendar.Value[]
																																																												{
																																																													new MailClient.iCalendar.TextValue(data, escapeValue)
																																																												};
																																																											}
																																																											else
																																																											{
																																																												bool flag68 = this.name == "LANG";
																																																												if (flag68)
																																																												{
																																																													list = new MailClient.iCalendar.Value[]
																																																													{
																																																														new MailClient.iCalendar.TextValue(data, escapeValue)
																																																													};
																																																												}
																																																												else
																																																												{
																																																													bool flag69 = this.name == "TZ";
																																																													if (flag69)
																																																													{
																																																														list = new MailClient.iCalendar.Value[]
																																																														{
																																																															new MailClient.iCalendar.UTCOffsetValue(data)
																																																														};
																																																													}
																																																													else
																																																													{
																																																														bool flag70 = this.name == "GEO";
																																																														if (flag70)
																																																														{
																																																															list = new MailClient.iCalendar.Value[]
																																																															{
																																																																new MailClient.iCalendar.TextValue(data, escapeValue)
																																																															};
																																																														}
																																																														else
																																																														{
																																																															bool flag71 = this.name == "TITLE";
																																																															if (flag71)
																																																															{
																																																																list = new MailClient.iCalendar.Value[]
																																																																{
																																																																	new MailClient.iCalendar.TextValue(data, escapeValue)
																																																																};
																																																															}
																																																															else
																																																															{
																																																																bool flag72 = this.name == "ROLE";
																																																																if (flag72)
																																																																{
																																																																	list = new MailClient.iCalendar.Value[]
																																																																	{
																																																																		new MailClient.iCalendar.TextValue(data, escapeValue)
																																																																	};
																																																																}
																																																																else
																																																																{
																																																																	bool flag73 = this.name == "LOGO";
																																																																	if (flag73)
																																																																	{
																																																																		bool flag74 = enc != null && enc.Values.Count == 1 && ((MailClient.iCalendar.ParameterValue)enc.Values[0]).ParameterData.Equals("b", StringComparison.OrdinalIgnoreCase);
																																																																		if (flag74)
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
																																																																		bool flag75 = this.name == "ORG";
																																																																		if (flag75)
																																																																		{
																																																																			list = new MailClient.iCalendar.Value[]
																																																																			{
																																																																				new MailClient.iCalendar.StructuredTextValue(data)
																																																																			};
																																																																		}
																																																																		else
																																																																		{
																																																																			bool flag76 = this.name == "MEMBER";
																																																																			if (flag76)
																																																																			{
																																																																				list = new MailClient.iCalendar.Value[]
																																																																				{
																																																																					new MailClient.iCalendar.URIValue(data)
																																																																				};
																																																																			}
																																																																			else
																																																																			{
																																																																				bool flag77 = this.name == "NOTE";
																																																																				if (flag77)
																																																																				{
																																																																					list = new MailClient.iCalendar.Value[]
																																																																					{
																																																																						new MailClient.iCalendar.TextValue(data, escapeValue)
																																																																					};
																																																																				}
																																																																				else
																																																																				{
																																																																					bool flag78 = this.name == "PRODID";
																																																																					if (flag78)
																																																																					{
																																																																						list = new MailClient.iCalendar.Value[]
																																																																						{
																																																																							new MailClient.iCalendar.TextValue(data, escapeValue)
																																																																						};
																																																																					}
																																																																					else
																																																																					{
																																																																						bool flag79 = this.name == "REV";
																																																																						if (flag79)
																																																																						{
																																																																							list = new MailClient.iCalendar.Value[]
																																																																							{
																																																																								new MailClient.iCalendar.DateTimeValue(data)
																																																																							};
																																																																						}
																																																																						else
																																																																						{
																																																																							bool flag80 = this.name == "SORT-STRING";
																																																																							if (flag80)
																																																																							{
																																																																								// SORT-STRING always passes true, even when the text
																																																																								// was just decoded from quoted-printable.
																																																																								list = new MailClient.iCalendar.Value[]
																																																																								{
																																																																									new MailClient.iCalendar.TextValue(data, true)
																																																																								};
																																																																							}
																																																																							else
																																																																							{
																																																																								bool flag81 = this.name == "SOUND";
																																																																								if (flag81)
																																																																								{
																																																																									bool flag82 = enc != null && enc.Values.Count == 1 && ((MailClient.iCalendar.ParameterValue)enc.Values[0]).ParameterData.Equals("b", StringComparison.OrdinalIgnoreCase);
																																																																									if (flag82)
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
																																																																									bool flag83 = this.name == "URL";
																																																																									if (flag83)
																																																																									{
																																																																										list = new MailClient.iCalendar.Value[]
																																																																										{
																																																																											new MailClient.iCalendar.URIValue(data)
																																																																										};
																																																																									}
																																																																									else
																																																																									{
																																																																										bool flag84 = this.name == "VERSION";
																																																																										if (flag84)
																																																																										{
																																																																											list = new MailClient.iCalendar.Value[]
																																																																											{
																																																																												new MailClient.iCalendar.TextValue(data, escapeValue)
																																																																											};
																																																																										}
																																																																										else
																																																																										{
																																																																											bool flag85 = this.name == "KEY";
																																																																											if (flag85)
																																																																											{
																																																																												bool flag86 = enc != null && enc.Values.Count == 1 && ((MailClient.iCalendar.ParameterValue)enc.Values[0]).ParameterData.Equals("b", StringComparison.OrdinalIgnoreCase);
																																																																												if (flag86)
																																																																												{
																																																																													list = new MailClient.iCalendar.Value[]
																																																																													{
																																																																														new MailClient.iCalendar.BinaryValue(data)
																																																																													};
																																																																												}
																																																																												else
																																																																												{
																																																																													// A KEY without "b" encoding is kept as text, not as
																																																																													// a URI, unlike LOGO and SOUND.
																																																																													list = new MailClient.iCalendar.Value[]
																																																																													{
																																																																														new MailClient.iCalendar.TextValue(data, escapeValue)
																																																																													};
																																																																												}
																																																																											}
																																																																											else
																																																																											{
																																																																												bool flag87 = this.name == "FBURL";
																																																																												if (flag87)
																																																																												{
																																																																													list = new MailClient.iCalendar.Value[]
																																																																													{
																																																																														new MailClient.iCalendar.URIValue(data)
																																																																													};
																																																																												}
																																																																												else
																																																																												{
																																																																													bool flag88 = this.name == "CALADRURI";
																																																																													if (flag88)
																																																																													{
																																																																														list = new MailClient.iCalendar.Value[]
																																																																														{
																																																																															new MailClient.iCalendar.URIValue(data)
																																																																														};
																																																																													}
																																																																													else
																																																																													{
																																																																														bool flag89 = this.name == "CALURI";
																																																																														if (flag89)
																																																																														{
																																																																															list = new MailClient.iCalendar.Value[]
																																																																															{
																																																																																new MailClient.iCalendar.URIValue(data)
																																																																															};
																																																																														}
																																																																														else
																																																																														{
																																																																															bool flag90 = this.name == "ANNIVERSARY";
																																																																															if (flag90)
																																																																															{
																																																																																MailClient.iCalendar.IParameter parameter7 = this.parameters.Find("VALUE");
																																																																																bool flag91 = parameter7 != null && parameter7.Values.Count == 1 && ((MailClient.iCalendar.ParameterValue)parameter7.Values[0]).ParameterData.Equals("text", StringComparison.OrdinalIgnoreCase);
																																																																																if (flag91)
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
																																																																																bool flag92 = this.name == "X-MOZ-LASTACK";
																																																																																if (flag92)
																																																																																{
																																																																																	list = new MailClient.iCalendar.Value[]
																																																																																	{
																																																																																		new MailClient.iCalendar.DateTimeValue(data)
																																																																																	};
																																																																																}
																																																																																else
																																																																																{
																																																																																	bool flag93 = this.name == "X-OUTLOOK-APPOINTMENT-COLOR";
																																																																																	if (flag93)
																																																																																	{
																																																																																		list = new MailClient.iCalendar.Value[]
																																																																																		{
																																																																																			new MailClient.iCalendar.TextValue(data, escapeValue)
																																																																																		};
																																																																																	}
																																																																																	else
																																																																																	{
																																																																																		bool flag94 = this.name == "OFFICE";
																																																																																		if (flag94)
																																																																																		{
																																																																																			list = new MailClient.iCalendar.Value[]
																																																																																			{
																																																																																				new MailClient.iCalendar.TextValue(data, escapeValue)
																																																																																			};
																																																																																		}
																																																																																		else
																																																																																		{
																																																																																			bool flag95 = this.name == "X-EM-BANKACCOUNT";
																																																																																			if (flag95)
																																																																																			{
																																																																																				list = new MailClient.iCalendar.Value[]
																																																																																				{
																																																																																					new MailClient.iCalendar.TextValue(data, escapeValue)
																																																																																				};
																																																																																			}
																																																																																			else
																																																																																			{
																																																																																				bool flag96 = this.name == "X-MS-INTERESTS";
																																																																																				if (flag96)
																																																																																				{
																																																																																					list = new MailClient.iCalendar.Value[]
																																																																																					{
																																																																																						new MailClient.iCalendar.TextValue(data, escapeValue)
																																																																																					};
																																																																																				}
																																																																																				else
																																																																																				{
																																																																																					bool flag97 = this.name == "X-SALUTATION";
																																																																																					if (flag97)
																																																																																					{
																																																																																						list = new MailClient.iCalendar.Value[]
																																																																																						{
																																																																																							new MailClient.iCalendar.TextValue(data, escapeValue)
																																																																																						};
																																																																																					}
																																																																																					else
																																																																																					{
																																																																																						// Names not listed, including other extension names,
																																																																																						// keep their raw text in a generic Value.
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
			return list;
		}

		/// <summary>
		/// Splits on commas not escaped by a backslash, and the pieces keep their backslashes.
		/// "a,b\,c,d" gives "a", "b\,c" and "d". Empty input gives one empty string. A trailing
		/// comma gives a trailing empty piece.
		/// </summary>
		private static IEnumerable<string> SplitValues(string data)
		{
			List<string> list = new List<string>();
			int num = 0;
			for (int i = 0; i < data.Length; i++)
			{
				bool flag = false;
				// i jumps to the next comma, or to -1 when there is none. The loop's increment
				// then starts the next search after that comma, which is how an escaped comma is
				// stepped over.
				i = data.IndexOf(',', i);
				int num2 = i - 1;
				// Counts the run of backslashes just before the comma, and an odd count means the
				// comma is escaped. In "a\\,b" the two backslashes cancel out, so it splits into
				// "a\\" and "b".
				while (num2 > 0 && data[num2--].Equals('\\'))
				{
					flag = !flag;
				}
				bool flag2 = !flag;
				if (flag2)
				{
					// With no comma left, i is set to the end to stop the loop. The remainder is
					// added after the loop.
					bool flag3 = i == -1;
					if (flag3)
					{
						i = data.Length;
					}
					else
					{
						list.Add(data.Substring(num, i - num));
						num = i + 1;
					}
				}
			}
			// The last piece is always added. If no unescaped comma was found, it is the whole
			// input.
			list.Add(data.Substring(num));
			return list;
		}

		/// <summary>
		/// Reads the ';'-separated parameters from pos until the ':' that starts the value, and
		/// leaves pos on that ':'. If the string ends first, there is no value, and it throws.
		/// </summary>
		private void LoadParameters(ref int pos, string parametersString)
		{
			while (pos < parametersString.Length)
			{
				this.ReadParameter(ref pos, parametersString);
				// ReadParameter always returns with pos on a ';' or a ':', so this index is in
				// range.
				bool flag = parametersString[pos] == ':';
				if (flag)
				{
					return;
				}
				pos++;
			}
			throw new FormatException(string.Format(MailClient.Resources.iCalendar_base.ICalendarPropertyNotValid, parametersString));
		}

		/// <summary>
		/// Parses one parameter at pos, either "NAME=v1,v2" or a bare "NAME". It adds the parameter
		/// to the collection and leaves pos on the ';' or ':' that follows.
		/// </summary>
		private void ReadParameter(ref int pos, string parametersString)
		{
			MailClient.iCalendar.ValueCollection valueCollection = new MailClient.iCalendar.ValueCollection();
			// The parameter name ends at the first ';', ':' or '='. A quote before that point is
			// not treated specially.
			int num = parametersString.IndexOfAny(new char[]
			{
				';',
				':',
				'='
			}, pos);
			bool flag = num == -1;
			if (flag)
			{
				throw new FormatException(string.Format(MailClient.Resources.iCalendar_base.ICalendarPropertyNotValid, parametersString));
			}
			// The parameter name is kept as written, not upper-cased.
			string value = parametersString.Substring(pos, num - pos);
			bool flag2 = parametersString[num] == '=';
			if (flag2)
			{
				pos = num + 1;
				while (pos < parametersString.Length)
				{
					char c = parametersString[pos];
					// A ';' or ':' outside quotes ends the parameter. The values collected so far
					// are stored, and there may be none, as in "X=;".
					bool flag3 = c == ';' || c == ':';
					if (flag3)
					{
						this.parameters.Add(new Parameter(value, valueCollection));
						return;
					}
					bool flag4 = c == ',';
					if (flag4)
					{
						// Commas separate the values. Empty entries between commas add nothing.
						pos++;
					}
					else
					{
						bool flag5 = c == '"';
						if (flag5)
						{
							// A quoted value runs to the next '"', so ';', ':' and ',' inside it
							// belong to the value. The stored text includes both quote marks. An
							// unclosed quote throws.
							int num2 = parametersString.IndexOf('"', pos + 1);
							bool flag6 = num2 == -1;
							if (flag6)
							{
								throw new FormatException(string.Format(MailClient.Resources.iCalendar_base.ICalendarParameterNotValid, parametersString));
							}
							valueCollection.Add(Property.CreateParameterValue(value, parametersString.Substring(pos, num2 - pos + 1)));
							pos = num2 + 1;
						}
						else
						{
							// An unquoted value ends at ',', ';' or ':'. If none of them follows,
							// no ':' starts the property value, so it throws.
							int num3 = parametersString.IndexOfAny(new char[]
							{
								',',
								';',
								':'
							}, pos);
							bool flag7 = num3 == -1;
							if (flag7)
							{
								throw new FormatException(string.Format(MailClient.Resources.iCalendar_base.ICalendarPropertyNotValid, parametersString));
							}
							string data = parametersString.Substring(pos, num3 - pos);
							pos = num3;
							valueCollection.Add(Property.CreateParameterValue(value, data));
						}
					}
				}
				// The values ran to the end of the line without a ':' to start the property value.
				throw new FormatException(string.Format(MailClient.Resources.iCalendar_base.ICalendarPropertyNotValid, parametersString));
			}
			// With no '=', the parameter has no values. For example, "TEL;HOME:…" yields a HOME
			// parameter with an empty collection. pos is left on the following ';' or ':' for
			// LoadParameters.
			pos = num;
			this.parameters.Add(new Parameter(value, valueCollection));
		}

		/// <summary>
		/// The parameter name is compared exactly as written, with no case folding. DELEGATED-TO
		/// and DELEGATED-FROM values become CalAddressValue. All other values become
		/// ParameterValue, which the casts in CreatePropertyValue rely on.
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
		/// Writes the name, then the composed parameters, then ':' and the composed values. The
		/// group is not written as a prefix. It appears only through the parameter added when the
		/// line was loaded.
		/// </summary>
		public string Compose()
		{
			return this.name + this.parameters.Compose() + ":" + this.values.Compose();
		}

		public override string ToString()
		{
			return this.Name;
		}

		/// <summary>
		/// Makes a deep copy: each value and each parameter is cloned. The copy is built with the
		/// name-and-values constructor, so its group field stays null, while the group parameter is
		/// still copied.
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
