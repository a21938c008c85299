/*
 * Keeps the properties of one iCalendar component and offers typed get and set helpers over them.
 * Lookups take the first property whose name matches without regard to case. Most getters read
 * only that property's first value and return a fallback (null, 0, DateTime.MinValue or
 * TimeSpan.Zero) when the property is missing or holds another value type. Most setters treat that
 * same fallback as a request to remove the property; otherwise they replace the values of the
 * first match or append a new property. Setting a fallback and reading it back therefore give the
 * same result whether or not the property exists.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml.Serialization;

namespace MailClient.iCalendar
{
    public class PropertyCollection : List<IProperty>
    {
        #region Compose & Parse
        public string Compose()
        {
            StringBuilder sb = new StringBuilder();
            foreach (IProperty prop in this)
                sb.AppendFormat("{0}\r\n", prop.Compose());

            return sb.ToString();
        }
        #endregion

        #region Finding and Removing
        public IProperty Find(string name)
        {
            // The anonymous method makes this call bind to List.Find(Predicate) instead of
            // recursing into Find(string).
            return this.Find(
                    delegate(IProperty item)
                    {
                        if (item.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                            return true;

                        return false;
                    }
                );
        }

        public List<IProperty> FindAll(string name)
        {
            return this.FindAll(
                    delegate(IProperty item)
                    {
                        if (item.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                            return true;

                        return false;
                    }
                );
        }

        /// <summary>
        /// i advances only when nothing was removed, because a removal shifts the next item into
        /// slot i; every match goes, not just the first. Names are compared with case-sensitive ==,
        /// whereas Find and FindAll ignore case.
        /// </summary>
        public bool Remove(string name)
        {
            bool removed = false;
            int i = 0;
            while (i < this.Count)
            {
                if (this[i].Name == name)
                {
                    // this[i] is an IProperty, so this calls List.Remove(IProperty), not
                    // Remove(string).
                    Remove(this[i]);
                    removed = true;
                }
                else
                    ++i;
            }
            return removed;
        }

        public bool Contains(string name)
        {
            return (Find(name) != null);
        }
        #endregion

        #region Simple Property Access
        public DateTime GetDateTimeValueProperty(string name)
        {
            IProperty prop = Find(name);

            if (prop != null && prop.Values.Count > 0)
            {
                // An all-day DATE value is read as well and returned as a DateTime.
                if (prop.Values[0] is DateTimeValue)
                    return ((DateTimeValue)prop.Values[0]).DateTimeData;
                else if (prop.Values[0] is DateValue)
                    return ((DateValue)prop.Values[0]).DateData;
            }

            return DateTime.MinValue;
        }

        public void SetDateTimeValueProperty(string name, DateTime value)
        {
            // DateTime.MinValue stands for no date and removes the property.
            if (value != DateTime.MinValue)
            {
                IProperty prop = Find(name);
                // Only the first match is updated; further properties with the same name keep
                // their values.
                if (prop != null)
                {
                    // A VALUE parameter, as SetDateValueProperty adds for all-day dates, would no
                    // longer fit a date-time value, so it is dropped.
                    prop.Parameters.Remove("VALUE");
                    prop.Values.Clear();
                    prop.Values.Add(new DateTimeValue(value));
                }
                else
                    Add(new Property(name, new DateTimeValue(value)));
            }
            else
                Remove(name);
        }

        /// <summary>
        /// For all day dates
        /// </summary>
        public void SetDateValueProperty(string name, DateTime value)
        {
            if (value != DateTime.MinValue)
            {
                IProperty prop = Find(name);
                if (prop != null)
                {
                    prop.Values.Clear();
                    // An existing VALUE parameter is rewritten to DATE, otherwise one is added, so
                    // the property ends up marked VALUE=DATE.
                    IParameter param = prop.Parameters.Find("VALUE");
                    if (param != null)
                    {
                        param.Values.Clear();
                        param.Values.Add(new TextValue("DATE", true));
                    }
                    else
                        prop.Parameters.Add(new Parameter("VALUE", new Value("DATE")));

                    prop.Values.Add(new DateValue(value));
                }
                else
                {
                    prop = new Property(name, new DateValue(value));
                    prop.Parameters.Add(new Parameter("VALUE", new Value("DATE")));
                    this.Add(prop);
                }
            }
            else
                this.Remove(name);
        }

        public string GetTextValueProperty(string name)
        {
            IProperty prop = Find(name);

            if (prop != null && prop.Values.Count > 0)
                if (prop.Values[0] is TextValue)
                    return ((TextValue)prop.Values[0]).TextData;

            return null;
        }

        public void SetTextValueProperty(string name, string value)
        {
            // Both null and empty remove the property; GetTextValueProperty then returns null.
            if (!string.IsNullOrEmpty(value))
            {
                IProperty prop = Find(name);
                if (prop != null)
                {
                    prop.Values.Clear();
                    prop.Values.Add(new TextValue(value, false));
                }
                else
                    Add(new Property(name, new TextValue(value, false)));
            }
            else
                Remove(name);
        }

        public string[] GetAllTextValuesProperty(string name)
        {
            IProperty prop = Find(name);
            if (prop != null)
            {
                List<string> tmpList = new List<string>(prop.Values.Count);
                foreach (Value value in prop.Values)
                {
                    // Non-text values become null entries, so positions stay aligned with
                    // prop.Values.
                    TextValue textValue = value as TextValue;
                    if (textValue != null)
                        tmpList.Add(textValue.TextData);
                    else
                        tmpList.Add(null);
                }
                return tmpList.ToArray();
            }

            // null means there is no such property, while a property that has no values gives an
            // empty array.
            return null;
        }

        public void SetAllTextValuesProperty(string name, string[] values)
        {
            // A null or empty array removes the property.
            if (values != null && values.Length > 0)
            {
                IProperty prop = Find(name);

                if (prop != null)
                {
                    prop.Values.Clear();
                    foreach (string value in values)
                        prop.Values.Add(new TextValue(value, false));
                }
                else
                {
                    List<IValue> tmpList = new List<IValue>(values.Length);
                    foreach (string value in values)
                        tmpList.Add(new TextValue(value, false));

                    Add(new Property(name, tmpList));
                }
            }
            else
                Remove(name);
        }

        public string[][] GetStructuredTextValueProperty(string name)
        {
            IProperty prop = Find(name);

            if (prop != null && prop.Values.Count > 0)
                if (prop.Values[0] is StructuredTextValue)
                    return ((StructuredTextValue)prop.Values[0]).StructuredData;

            return null;
        }

        public void SetStructuredTextValueProperty(string name, string[][] value)
        {
            // Only null removes; an empty array is stored.
            if (value != null)
            {
                IProperty prop = Find(name);
                if (prop != null)
                {
                    prop.Values.Clear();
                    prop.Values.Add(new StructuredTextValue(value));
                }
                else
                    Add(new Property(name, new StructuredTextValue(value)));
            }
            else
                Remove(name);
        }

        public int GetIntegerValueProperty(string name)
        {
            IProperty prop = Find(name);

            if (prop != null && prop.Values.Count > 0)
                if (prop.Values[0] is IntegerValue)
                    return ((IntegerValue)prop.Values[0]).IntegerData;

            return 0;
        }

        public void SetIntegerValueProperty(string name, int value)
        {
            // 0 removes the property, matching the 0 that the getter returns when it is absent:
            // after SetIntegerValueProperty("SEQUENCE", 0), GetIntegerValueProperty("SEQUENCE")
            // returns 0 with no property stored.
            if (value != 0)
            {
                IProperty prop = Find(name);
                if (prop != null)
                {
                    prop.Values.Clear();
                    prop.Values.Add(new IntegerValue(value));
                }
                else
                    Add(new Property(name, new IntegerValue(value)));
            }
            else
                Remove(name);
        }

        public TimeSpan GetDurationValueProperty(string name)
        {
            IProperty prop = Find(name);

            if (prop != null && prop.Values.Count > 0)
                if (prop.Values[0] is DurationValue)
                    return ((DurationValue)prop.Values[0]).DurationData;

            return TimeSpan.Zero;
        }

        public void SetDurationValueProperty(string name, TimeSpan value)
        {
            // A zero duration removes the property, matching the getter's TimeSpan.Zero fallback.
            if (value != TimeSpan.Zero)
            {
                IProperty prop = Find(name);
                if (prop != null)
                {
                    prop.Values.Clear();
                    prop.Values.Add(new DurationValue(value));
                }
                else
                    Add(new Property(name, new DurationValue(value)));
            }
            else
                Remove(name);
        }

        public string GetUriValueProperty(string name)
        {
            IProperty prop = Find(name);

            if (prop != null && prop.Values.Count > 0)
                if (prop.Values[0] is URIValue)
                    return ((URIValue)prop.Values[0]).URIData;

            return null;
        }

        public void SetUriValueProperty(string name, string value)
        {
            // Only null removes, so an empty URI is stored, unlike in SetTextValueProperty.
            if (value != null)
            {
                IProperty prop = this.Find(name);
                if (prop != null)
                {
                    prop.Values.Clear();
                    prop.Values.Add(new URIValue(value));
                }
                else
                    this.Add(new Property(name, new URIValue(value)));
            }
            else
                this.Remove(name);
        }

        public MemoryStream GetBinaryValueProperty(string name)
        {
            IProperty prop = Find(name);

            if (prop != null && prop.Values.Count > 0)
                if (prop.Values[0] is BinaryValue)
                    return new MemoryStream(((BinaryValue)prop.Values[0]).BinaryData);

            return null;
        }

        public void SetBinaryValueProperty(string name, MemoryStream value)
        {
            if (value != null)
            {
                IProperty prop = Find(name);
                if (prop != null)
                {
                    prop.Values.Clear();
                    // ToArray copies the whole stream regardless of its Position.
                    prop.Values.Add(new BinaryValue(value.ToArray()));
                }
                else
                    Add(new Property(name, new BinaryValue(value.ToArray())));
            }
            else
                Remove(name);
        }
        #endregion

        #region Simple Parameter
        public string GetParameterValueParameter(string propertyName, string parameterName)
        {
            IProperty prop = Find(propertyName);
            // null when the property is missing; otherwise the property's parameter collection
            // supplies the value.
            if (prop != null)
                return prop.Parameters.GetParameterValueParameter(parameterName);

            return null;
        }

        public void SetParameterValueParameter(string propertyName, string parameterName, string value)
        {
            // Quotes the value by default.
            SetParameterValueParameter(propertyName, parameterName, value, true);
        }

        /// <summary>
        /// When the property does not exist, one is created with an empty value just to hold the
        /// parameter; removing a parameter (a null value) creates none.
        /// </summary>
        public void SetParameterValueParameter(string propertyName, string parameterName, string value, bool quote)
        {
            IProperty prop = Find(propertyName);
            if (prop != null)
            {
                prop.Parameters.SetParameterValueParameter(parameterName, value, quote);
            }
            else if (value != null)
            {
                IProperty newProp = new Property(propertyName, new Value(""));
                newProp.Parameters.SetParameterValueParameter(parameterName, value, quote);
                Add(newProp);
            }
        }
        #endregion
    }
}
