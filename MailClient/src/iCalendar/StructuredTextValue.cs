/*
 * Holds a structured text value in two forms kept in step: the escaped string in data, and the
 * parsed components, each an array of fields. Semicolons separate components and commas separate
 * fields. A backslash escapes those two characters and itself, and a newline is written as
 * backslash n. Building from text parses it through CacheValue, while building from arrays or
 * setting them escapes back to text.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace MailClient.iCalendar
{
    public class StructuredTextValue : Value
    {
        private string[][] cachedValue;
        private static readonly char[] escapableChars = new char[] {
                '\\',
                ';',
                ',',
                '\n'
            };

        public StructuredTextValue(string data)
            : base()
        {
            this.data = data;
            CacheValue();
        }

        public StructuredTextValue(string[][] structuredData)
        {
            this.StructuredData = structuredData;
        }

        /// <summary>
        /// The getter returns the stored array itself, so editing its fields does not update data.
        /// </summary>
        public string[][] StructuredData
        {
            get
            {
                return this.cachedValue;
            }
            set
            {
                this.data = EscapeString(value);
                // Stores the caller's array without copying it; later changes to that array bypass
                // the escaped text.
                this.cachedValue = value;
            }
        }
        protected override void CacheValue()
        {
            this.cachedValue = UnescapeString(data);
        }
        /// <summary>
        /// Compares the escaped text, so equality and GetHashCode agree.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj as StructuredTextValue != null)
            {
                return ((StructuredTextValue)obj).Data.Equals(this.Data);
            }
            return base.Equals(obj);
        }
        public override int GetHashCode()
        {
            return Data.GetHashCode();
        }

        private static string[][] UnescapeString(string input)
        {
            // i indexes input while the edits happen in buffer. removedChars is the offset added
            // to an input index to get the buffer index; it drops by one for each removed
            // backslash.
            int i = 0;
            int removedChars = 0;//keeps track of how many chars were removed from the input string so far
            char[] tempArray = new char[] { '\\', ';', ',' };
            StringBuilder buffer = new StringBuilder(input);
            List<string> field = new List<string>();
            List<string[]> component = new List<string[]>();
            // Example: for "a,b;c", the comma yields field "a" and the semicolon yields "b" and
            // closes component {a,b}. The tail "c" then forms the last component, giving
            // {{a,b},{c}}.
            while ((i = input.IndexOfAny(tempArray, i)) != -1)
            {
                if (input[i] == ',')
                {
                    field.Add(buffer.ToString(0, i + removedChars));
                    buffer.Remove(0, (i + removedChars + 1));

                    // After a field and its separator are cut, the offset becomes -(i+1), so input
                    // position i+1 maps to buffer index 0.
                    removedChars -= i + removedChars + 1;
                    i++;
                }
                else
                    if (input[i] == ';')
                    {
                        field.Add(buffer.ToString(0, i + removedChars));
                        buffer.Remove(0, (i + removedChars + 1));

                        removedChars -= (i + removedChars + 1);
                        i++;
                        component.Add(field.ToArray());
                        field.Clear();
                    }
                    else
                    {
                        // A backslash followed by n or N turns that letter into a newline before
                        // the backslash is removed. Any other following character, including a
                        // separator or backslash, is kept as plain text.
                        if (i + 1 < input.Length)
                        {
                            if (input[i + 1] == 'n' || input[i + 1] == 'N')
                            {
                                buffer[i + removedChars + 1] = '\n';
                            }
                        }
                        buffer.Remove(i + removedChars, 1);
                        removedChars--;
                        // Skipping two positions steps over the escaped character so it is never
                        // read as a separator.
                        i += 2;
                    }
            }
            // The text after the last separator closes the final field and component, so empty
            // input gives one component holding one empty field.
            field.Add(buffer.ToString());
            component.Add(field.ToArray());
            return component.ToArray();
        }
        private static string EscapeString(string[][] structuredData)
        {
            if (structuredData.Length == 0)
            {
                return string.Empty;
            }
            StringBuilder escaped = new StringBuilder();
            // inserted is the offset from a field index to its place in escaped: the field's start
            // position plus the backslashes already added inside it.
            int inserted = 0;
            foreach (string[] component in structuredData)
            {
                foreach (string field in component)
                {
                    escaped.Append(field);
                    int index = field.IndexOfAny(escapableChars);
                    while (index != -1)
                    {
                        // A newline is first changed to the letter n, so the inserted backslash
                        // produces the two-character escape.
                        if (escaped[index + inserted] == '\n')
                        {
                            escaped[index + inserted] = 'n';
                        }
                        escaped.Insert(index + inserted, '\\');
                        inserted++;
                        index = field.IndexOfAny(escapableChars, index + 1);
                    }
                    // Adds the field length plus the comma appended next, so inserted points at
                    // the start of the next field.
                    inserted += field.Length + 1;
                    escaped.Append(',');
                }
                escaped.Remove(escaped.Length - 1, 1);//Remove the last comma
                // Swapping the last comma for a semicolon keeps the length unchanged, so inserted
                // stays correct across components.
                escaped.Append(';');
            }
            escaped.Remove(escaped.Length - 1, 1);//Remove the last semicolon
            // Carriage returns are removed after escaping, so CR LF in a field becomes backslash n
            // and a lone CR does not survive a round trip.
            escaped.Replace("\r", string.Empty);
            return escaped.ToString();
        }

        /// <summary>
        /// Re-parses the escaped text, so the clone gets its own parsed arrays.
        /// </summary>
        public override object Clone()
        {
            return new StructuredTextValue(this.data);
        }
    }
}
