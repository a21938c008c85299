using System;
using System.Collections.Generic;

namespace MailClient.Contact
{
    /// <summary>
    /// Parses contact addresses. Can return parsed or raw addresses.
    /// </summary>
    public class ContactAddressParser
    {
        private bool changed;
        private bool ambiguous;
        private bool primary;
        private string lastData = String.Empty;
        private string geo = String.Empty;
        private readonly List<AddressField> addressFields;

        /// <summary>
        /// Creates a new instance of <c>ContactAddressParser</c> that will track changes
        /// to an address with a number of labeled text lines.
        /// </summary>
        public ContactAddressParser()
        {
            // The order here fixes the order of the segments in lastData; GetAddress and
            // UpdateData both walk the fields in this order.
            addressFields = new List<AddressField>(6);
            addressFields.Add(new AddressField(true, AddressFieldNames.MailingName, false));
            addressFields.Add(new AddressField(false, AddressFieldNames.Street, false));
            // City is the only field that lets an empty next field take over its data.
            addressFields.Add(new AddressField(true, AddressFieldNames.City, true));
            addressFields.Add(new AddressField(true, AddressFieldNames.Zip, false));
            addressFields.Add(new AddressField(true, AddressFieldNames.County, false));
            addressFields.Add(new AddressField(true, AddressFieldNames.Country, false));
        }

        /// <summary>
        /// Creates a new instance of <c>ContactAddressParser</c> that will track changes
        /// to a parsed address. The address will not be altered.
        /// </summary>
        /// <param name="address">Address to parse.</param>
        public ContactAddressParser(IContactAddress address)
            : this()
        {
            if (address != null)
            {
                geo = address.GEO;
                primary = address.IsPrimary;

                // the city (or its equivalent) must not be empty after parsing the
                // data, because this would keep the address as ambiguous. in this case,
                // we will have to find the last field that can actually be empty without
                // breaking the content of the other fields and append its content to the 
                // previous field
                int lastNonEmpty = -1;
                for (int i = 0; i < addressFields.Count; i++)
                {
                    AddressField field = addressFields[i];
                    string data;
                    switch (field.FieldName)
                    {
                        case AddressFieldNames.City:
                            data = address.City;
                            break;
                        case AddressFieldNames.Country:
                            data = address.Country;
                            break;
                        case AddressFieldNames.County:
                            data = address.County;
                            break;
                        case AddressFieldNames.MailingName:
                            data = address.MailingName;
                            break;
                        case AddressFieldNames.Street:
                            data = address.Street;
                            break;
                        case AddressFieldNames.Zip:
                            data = address.Zip;
                            break;
                        default:
                            data = String.Empty;
                            break;
                    }
                    // parse forward line-by-line
                    data = (data ?? String.Empty).Replace("\n", "\r\n");
                    if (!String.IsNullOrEmpty(data))
                    {
                        if (!String.IsNullOrEmpty(lastData))
                        {
                            if (i == lastNonEmpty)
                            {
                                data = " " + data;
                            }
                            else
                            {
                                data = "\r\n" + data;
                            }
                        }
                        // this must be the last field to have an empty next line (next
                        // field may be empty and will be appended with the previous data)
                        if (field.AppendNext)
                        {
                            lastNonEmpty = i + 1;
                        }
                        // Length includes the separator prefix, so the lengths of all fields add
                        // up to the length of lastData.
                        field.Length = data.Length;
                        lastData += data;
                    }
                    // in this case, the address must actually end with this field (note that
                    // this will also not be reached when lastNonEmpty is -1)
                    else if (i == lastNonEmpty && field.AppendNext)
                    {
                        // An empty follower of an appending field passes the join on to the next
                        // field, so City, empty Zip, then County still joins with a space.
                        lastNonEmpty++;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the parsed address.
        /// </summary>
        public ContactAddress GetAddress()
        {
            return GetAddress(string.Empty);
        }

        /// <summary>
        /// Returns the parsed address.
        /// </summary>
        /// <param name="purpouse">Purpouse of the address.</param>
        public ContactAddress GetAddress(string purpouse)
        {
            string city = string.Empty;
            string country = string.Empty;
            string county = string.Empty;
            string mailingName = string.Empty;
            string street = string.Empty;
            string zip = string.Empty;

            if (IsAmbiguous())
            {
                // Empty lines are dropped, so blank lines never count as address lines.
                string[] lines = lastData.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                bool[] hasNumbers = new bool[lines.Length];
                bool[] hasLetters = new bool[lines.Length];
                // Both stay int.MinValue when no line has a digit; the clamps below then move them
                // into range.
                int firstNumberLine = int.MinValue, lastNumberLine = int.MinValue;

                //
                // 1. determine which lines contain digits, letters or both
                //
                for (int i = 0; i < lines.Length; i++)
                {
                    hasNumbers[i] = false;
                    hasLetters[i] = false;
                    string line = lines[i];
                    for (int j = 0; j < line.Length; j++)
                    {
                        char letter = line[j];
                        if (Char.IsDigit(letter))
                        {
                            hasNumbers[i] = true;
                            if (firstNumberLine == int.MinValue)
                            {
                                firstNumberLine = i;
                            }
                            lastNumberLine = i;
                        }
                        else if (Char.IsLetter(letter))
                        {
                            hasLetters[i] = true;
                        }
                        if (hasLetters[i] && hasNumbers[i])
                        {
                            break;
                        }
                    }
                }

                int linesCount = lines.Length;
                if (linesCount == 1)
                {
                    street = lines[0].Trim();
                }
                else if (linesCount > 1)
                {
                    //
                    // 2. set lines according to found numbers
                    //

                    // put street at least at the last but two
                    if (lastNumberLine < linesCount - 3)
                    {
                        lastNumberLine = linesCount - 3;
                    }
                    // first line (if not number) ist mailingName (or on the second line)
                    if (firstNumberLine > 1)
                    {
                        firstNumberLine = 1;
                    }
                    // if there is no number, it should be on the first line
                    if (firstNumberLine < 0)
                    {
                        firstNumberLine = 0;
                    }

                    // put street and zip/city at the very end, if there are no numbers
                    if (lastNumberLine <= firstNumberLine)
                    {
                        switch (lines.Length)
                        {
                            case 2:
                                firstNumberLine = 0;
                                lastNumberLine = 1;
                                break;
                            case 3:
                                if (hasNumbers[0])
                                {
                                    firstNumberLine = 0;
                                    lastNumberLine = 1;
                                }
                                else
                                {
                                    firstNumberLine = 1;
                                    lastNumberLine = 2;
                                }
                                break;
                            case 4:
                                firstNumberLine = 0;
                                lastNumberLine = 2;
                                break;
                        }
                    }

                    // the street ends on lastNumberLine if it contains letters,
                    // otherwise one line before
                    int streetLine = (hasLetters[lastNumberLine]) ? lastNumberLine : lastNumberLine - 1;
                    if (streetLine == firstNumberLine && firstNumberLine > 0)
                    {
                        if (hasNumbers[0])
                        {
                            firstNumberLine--;
                        }
                        else
                        {
                            streetLine++;
                        }
                    }

                    // if there is more than one line between the first numbered line and the street line or
                    // if the first line has no numbers while the second has
                    if (streetLine - firstNumberLine > 1 || (firstNumberLine == 0 && !hasNumbers[0] && hasNumbers[1]))
                    {
                        firstNumberLine = 1;
                    }

                    // set mailingName only if firstNumberLine is greater than 0
                    if (firstNumberLine > 0)
                    {
                        mailingName = lines[0].Trim();
                    }

                    // set street between firstNumberLine (including) and streetLine
                    string temp = string.Empty;
                    // The street is the lines from firstNumberLine up to, but not including,
                    // streetLine.
                    for (int i = firstNumberLine; i < streetLine; i++)
                    {
                        temp += Environment.NewLine + lines[i].Trim();
                    }
                    street = temp.Trim();

                    //
                    // 3. split zip and city from the latest number line
                    //
                    if (streetLine != lastNumberLine)
                    {
                        // the street line is taken as the city and the last line with numbers
                        // as the zip
                        city = lines[streetLine].Trim();
                        zip = lines[lastNumberLine].Trim();
                    }
                    else
                    {
                        // check if the last line with numbers does not have any letters; i.e. only zip,
                        // or check if the last line with numbers has no numbers; i.e. only city
                        if (hasNumbers[lastNumberLine] && !hasLetters[lastNumberLine])
                        {
                            zip = lines[lastNumberLine].Trim();
                        }
                        else if (!hasNumbers[lastNumberLine] && hasLetters[lastNumberLine])
                        {
                            city = lines[lastNumberLine].Trim();
                        }
                        else
                        {
                            // we need to find out where to seperate the zip and city.

                            // then put the whole line into zip (its easier to split it up)
                            string rawLine = lines[lastNumberLine].Trim() + " ";

                            // 1. check the position of the last digit or the first number that is not followed
                            //    by a letter (i.e. 2 in 2nd Avenue); 
                            // 2. check the position of the first whitespace that is not followed by numbers 
                            //    (i.e. in last avenue below there is no blank before 5):
                            // 1st Avenue 50th Block Floor 5

                            int firstSpace = -1;
                            int secondSpace = 0;
                            int lastNonNumber = 0;

                            bool hadNonDigit = false;
                            int position = 0;
                            foreach (char c in rawLine)
                            {
                                if (Char.IsDigit(c))
                                {
                                    hadNonDigit = true;
                                }

                                if (Char.IsWhiteSpace(c))
                                {
                                    if (!hadNonDigit)
                                    {
                                        secondSpace = position;
                                        if (firstSpace == -1)
                                        {
                                            firstSpace = lastNonNumber;
                                        }
                                    }
                                    lastNonNumber = position;
                                    hadNonDigit = false;
                                }
                                position++;
                            }

                            // if everything didn't help we have to use "better safe than sorry" and re-set the
                            // split positions (this will lead to exploding zip fields, but that's better
                            // than removing everything wheteher needed or not
                            if (Math.Max(rawLine.Length - secondSpace, firstSpace) < 5)
                            {
                                firstSpace = 0;
                                secondSpace = city.Length;
                            }

                            // split city from zip using the selected split index
                            if (rawLine.Length - secondSpace > firstSpace)
                            {
                                city = rawLine.Substring(0, secondSpace).Trim();
                                zip = rawLine.Substring(secondSpace).Trim();
                            }
                            else
                            {
                                zip = rawLine.Substring(0, firstSpace).Trim();
                                city = rawLine.Substring(firstSpace).Trim();
                            }
                        }
                    }

                    //
                    // 4. set the rest of the lines
                    //

                    // country must be on last line
                    if (lines.Length - lastNumberLine > 1)
                    {
                        country = lines[lines.Length - 1].Trim();
                    }

                    // county must be one but last line and can only appear if a country exists
                    if (lines.Length - lastNumberLine > 2)
                    {
                        county = lines[lines.Length - 2].Trim();
                    }
                }
            }
            else // try to parse a label-based address
            {
                // Label-based parsing relies on each field's Length adding up to the length of
                // lastData.
                int position = 0;

                foreach (AddressField field in addressFields)
                {
                    string content = lastData.Substring(position, field.Length).Trim();
                    position += field.Length;

                    switch (field.FieldName)
                    {
                        case AddressFieldNames.City:
                            city = content;
                            break;
                        case AddressFieldNames.Country:
                            country = content;
                            break;
                        case AddressFieldNames.County:
                            county = content;
                            break;
                        case AddressFieldNames.MailingName:
                            mailingName = content;
                            break;
                        case AddressFieldNames.Street:
                            street = content;
                            break;
                        case AddressFieldNames.Zip:
                            zip = content;
                            break;
                    }
                }
            }
            // Line breaks go back to LF, the form the constructor read them in.
            return new ContactAddress(mailingName.Replace("\r\n", "\n"), street.Replace("\r\n", "\n"), city.Replace("\r\n", "\n"),
                county.Replace("\r\n", "\n"), country.Replace("\r\n", "\n"), zip.Replace("\r\n", "\n"), purpouse, string.Empty, geo, primary);
        }

        /// <summary>
        /// Gets the raw combined multi-line address.
        /// </summary>
        /// <returns>The address data.</returns>
        public string GetData()
        {
            return lastData;
        }

        /// <summary>
        /// Gets or sets the geographical position information.
        /// </summary>
        public string GEO
        {
            get
            {
                return geo;
            }
            set
            {
                if (geo != value)
                {
                    geo = value;
                    changed = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the address is the one preferred for mailing.
        /// </summary>
        public bool IsPrimary
        {
            get
            {
                return primary;
            }
            set
            {
                if (primary != value)
                {
                    primary = value;
                    changed = true;
                }
            }
        }

        /// <summary>
        /// Updates the data of the address. Any existing data will be discarded.
        /// </summary>
        /// <param name="update">The updated address data.</param>
        public void UpdateData(string update)
        {
            // An unchanged value leaves the changed flag as it was.
            if (update.Equals(lastData))
            {
                return;
            }

            // if the address was parsed and the changed portion is 
            // within a single-line field, try to stay compatible
            if (!IsAmbiguous())
            {
                // calculate the indices of the first and last different letters
                int firstIndex = 0;
                int lastIndex = 0;
                // firstIndex counts the common prefix, lastIndex the common suffix; for "abcXdef"
                // to "abcYdef" both are 3.
                int minLength = Math.Min(update.Length, lastData.Length);
                while (firstIndex < minLength && update[firstIndex] == lastData[firstIndex])
                {
                    firstIndex++;
                }
                while (lastIndex < minLength && update[update.Length - lastIndex - 1] == lastData[lastData.Length - lastIndex - 1])
                {
                    lastIndex++;
                }

                // find in which field the changes have occured (no fields can be empty)
                int index = -1;
                int length = 0;
                // Finds the first field whose running end reaches the first differing index; index
                // ends on the field with the edit.
                do
                {
                    length += addressFields[++index].Length;
                }
                while (length < firstIndex);

                // if the changed portion was in one field
                if (lastData.Length - lastIndex - 1 < length && lastData.Length - lastIndex - 1 >= length - addressFields[index].Length)
                {
                    // calculate the new length of the field
                    int oldLength = addressFields[index].Length;
                    // The field grows or shrinks by the change in total length, so the lengths
                    // still add up to the new data.
                    addressFields[index].Length += update.Length - lastData.Length;
                    // check if the new length for a single-line field contains a line break
                    if (addressFields[index].SingleLine)
                    {
                        string text = update.Substring(length - oldLength, addressFields[index].Length).Trim();
                        string breakText = Environment.NewLine;
                        int lineBreaks = 0;
                        // Counts CRLF pairs in the edited field; a line break in a single-line
                        // field makes the field borders unreliable.
                        for (int i = 0; i <= text.Length - breakText.Length; i++)
                        {
                            if (breakText.Equals(text.Substring(i, breakText.Length)))
                            {
                                lineBreaks++;
                            }
                        }
                        if (lineBreaks > 0)
                        {
                            ambiguous = true;
                        }
                    }
                }
                // change could not be localized, treat as if ambiguous
                else
                {
                    ambiguous = true;
                }
            }

            lastData = update;
            changed = true;
        }

        /// <summary>
        /// Returns whether the tracked address has changed.
        /// </summary>
        public bool HasChanged()
        {
            return changed;
        }

        /// <summary>
        /// Returns whether the address is ambiguous. (Certain parts may have been distorted.)
        /// </summary>
        public bool IsAmbiguous()
        {
            return ambiguous;
        }

        /// <summary>
        /// Internal representation of address fields.
        /// </summary>
        private class AddressField
        {
            /// <summary>
            /// Actual addres field.
            /// </summary>
            public readonly AddressFieldNames FieldName;
            /// <summary>
            /// Whether the next currently empty field is a potential alias for the same data as this field.
            /// </summary>
            public readonly bool AppendNext;
            /// <summary>
            /// Whether the field is single-lined (soft-wrapped only).
            /// </summary>
            public readonly bool SingleLine;
            /// <summary>
            /// Number of characters.
            /// </summary>
            public int Length;

            public AddressField(bool singleLine, AddressFieldNames field, bool appendNext)
            {
                SingleLine = singleLine;
                FieldName = field;
                AppendNext = appendNext;
            }
        }

        private enum AddressFieldNames
        {
            City,
            Country,
            County,
            MailingName,
            Street,
            Zip,
        }
    }
}
