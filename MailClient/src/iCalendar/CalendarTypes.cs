/*
 * Defines iCalendar value types and a parameter list. TextValue keeps the escaped form in data and
 * the unescaped form in cachedValue. FloatValue keeps round-trip invariant text alongside the
 * double. ParameterCollection composes its parameters and looks them up by name, ignoring case.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Text;

using MailClient;

#endregion

namespace MailClient.iCalendar
{
	#region Value
	public class TextValue : Value {
		
		private string cachedValue;
		
		#region Constructor
		/// <summary>
		/// When isEscaped is true, data is taken as escaped text and unescaped into the cache.
		/// Otherwise it is plain text, and the TextData setter escapes it.
		/// </summary>
		public TextValue(string data, bool isEscaped) {
			if (isEscaped) {
				this.data = data;
				CacheValue();
			} else {
				TextData = data;
			}
		}
		#endregion
		
		#region Properties
		public string TextData {
			get {
				return cachedValue;
			}
			set {
				data = EscapeString(value);
				cachedValue = value;
			}
		}
		#endregion
		
		#region Private methods
		protected override void CacheValue() {
			cachedValue = UnescapeString(data);
		}
		#endregion
		
		public override bool Equals(object obj) {
			TextValue val = obj as TextValue;
			if (val != null) {
				return val.TextData.Equals(this.TextData);
			}
			return base.Equals (obj);
		}

		public override int GetHashCode() {
			return TextData.GetHashCode();
		}
		
		#region Static methods
		/// <summary>
		/// Each backslash is dropped and the character after it is kept literally, except that n or
		/// N becomes a newline. sum counts the removals so that positions in input still map onto
		/// result. For example, for a\nb the backslash at 1 is found, result[2] becomes a newline
		/// and the backslash is removed, giving a, newline, b. A doubled backslash gives one
		/// backslash, because start skips past the escaped character.
		/// </summary>
		private static string UnescapeString(string input) {
			int start = 0;
			int sum = 0;
			System.Text.StringBuilder result = new System.Text.StringBuilder(input);
			while ((start = input.IndexOf('\\', start)) != -1) {
				if (start + 1 < input.Length) {
					if (input[start + 1] == 'n' || input[start + 1] == 'N') {
						result[start + sum + 1] = '\n';
					}
				}
				result.Remove(start + sum, 1);
				sum--;
				start += 2;
			}
			return result.ToString();
		}

		private static readonly char[] escapableChars = new char[] { '\\', ';', ',', '\n' };
		
		/// <summary>
		/// Puts a backslash before each backslash, semicolon, comma and newline, and turns each
		/// newline into n; sum counts the inserted backslashes. For example, a,b becomes a\,b, and
		/// x, newline, y becomes x\ny. Carriage returns are then dropped and other control
		/// characters except tab become spaces. Null stays null.
		/// </summary>
		private static string EscapeString(string input) {
			if (input == null) {
				return null;
			}
			
			StringBuilder sb = new StringBuilder(input);

			int indexOfChar = input.IndexOfAny(escapableChars);
			int sum = 0;
			while (indexOfChar != -1) {
				// substitute \n with \\n
				if (sb[indexOfChar + sum] == '\n') {
					sb[indexOfChar + sum] = 'n';
				}

				sb.Insert(indexOfChar + sum, '\\');
				sum++;
				indexOfChar = input.IndexOfAny(escapableChars, indexOfChar + 1);
			}
			
			// remove '\r'
			sb.Replace("\r", String.Empty);
			
			// remove control characters
			for (int i = 0; i < sb.Length; i++) {
				// This runs after escaping, so newlines have already become \n and only other
				// control characters are replaced.
				char c = sb[i];
				if (Char.IsControl(c) && c != '\t') {
					sb[i] = ' ';
				}
			}

			return sb.ToString();
		}
		#endregion
		
		#region Cloning
		public override object Clone() {
			// Builds the clone from the escaped data with isEscaped set, so its cache is rebuilt
			// from that same text.
			return new TextValue(this.data, true);
		}
		#endregion
	}
	
	/// <summary>
	/// Represents the Value of floating point type.
	/// </summary>
	public class FloatValue : Value {
		#region Fileds
		protected double cachedValue;
		#endregion
		
		#region Constructors
		/// <summary>
		/// Setting FloatData writes data in round-trip form with the invariant culture, so the text
		/// keeps the full double, as does the cache.
		/// </summary>
		public FloatValue(double data) {
			FloatData = data;
		}

		public FloatValue(string data) : base(data) {
		}
		#endregion
		
		#region Properties
		public double FloatData {
			get {
				return cachedValue;
			}
			set {
				data = value.ToString("R", System.Globalization.CultureInfo.InvariantCulture);
				cachedValue = value;
			}
		}
		#endregion
		
		#region Overrides
		protected override void CacheValue() {
			// Parses with the invariant culture, so "1.5" reads as 1.5 whatever the current locale
			// is.
			cachedValue = Convert.ToDouble(data, System.Globalization.CultureInfo.InvariantCulture);
		}
		#endregion
		
		public override bool Equals(object obj) {
			FloatValue val = obj as FloatValue;
			if (val != null) {
				return val.FloatData == this.FloatData;
			}
			return base.Equals (obj);
		}

		public override int GetHashCode() {
			return FloatData.GetHashCode();
		}
		#region Cloning		
		public override object Clone() {
			// The clone starts from the stored text, not from the cached double.
			return new FloatValue(this.data);
		}
		#endregion
	}
	#endregion

	/// <summary>
	/// Provides a list of Parameter Objects.
	/// </summary>
	public class ParameterCollection : List<IParameter> {
		#region Public methods
		/// <summary>
		/// Prefixes each parameter's own text with a semicolon, so an empty collection yields an
		/// empty string.
		/// </summary>
		public string Compose() {
			System.Text.StringBuilder retVal = new System.Text.StringBuilder();
			foreach (IParameter param in this) {
				retVal.AppendFormat(";{0}", param.Compose());
			}
			return retVal.ToString();
		}

		/// <summary>
		/// When no parameter has the name, Find returns null and the removal returns false.
		/// </summary>
		public bool Remove(string name) {
			return Remove(this.Find(name));
		}

		/// <summary>
		/// Matches names case-insensitively with the invariant culture and returns the first match,
		/// or null.
		/// </summary>
		public IParameter Find(string name) {
			return Find(item => {
				if (item.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase)) {
					return true;
				}
				return false;
			});
		}
		#endregion
		#region Parameter value
		/// <summary>
		/// Returns null when the parameter is missing, has no values, or its first value is not a
		/// ParameterValue.
		/// </summary>
		public string GetParameterValueParameter(string name) {
			IParameter parameter = Find(name);
			if (parameter != null && parameter.Values.Count > 0) {
				ParameterValue ev = parameter.Values[0] as ParameterValue;
				if (ev != null) {
					return ev.ParameterData;
				}
			}
			return null;
		}
		/// <summary>
		/// A null value removes the parameter. Otherwise double quotes are stripped, so "\"Bob\""
		/// becomes Bob. An existing parameter has its first value updated in place, and a missing
		/// parameter is added. The quote flag is passed negated as the second argument in both
		/// cases.
		/// </summary>
		public void SetParameterValueParameter(string name, string value, bool quote) {
			if (value != null) {
				value = value.Replace("\"", "");
				IParameter parameter = Find(name);
				if (parameter != null) {
					((ParameterValue)parameter.Values[0]).SetParameterData(value, !quote);
				} else {
					Add(new Parameter(name, new ParameterValue(value, !quote)));
				}
			} else {
				Remove(name);
			}
		}
		#endregion
	}
}
