/*
 * A dictionary setting that follows the current thread culture, asking the dictionary manager for
 * the best matching file on every read of File. All instances compare equal, and they hash by
 * their constant setting type.
 */
using System;
using System.Globalization;

using MailClient.Resources;

namespace MailClient.Dictionaries
{
	/// <summary>
	/// Indicates the dictionary setting that follows the system culture.
	/// </summary>
	public class DictionaryCulture : DictionarySetting
	{
		public DictionaryCulture()
		{}
		
		public override DictionarySettingType Type
		{
			get { return DictionarySettingType.Culture; }
		}
		
		public override DictionaryFile File
		{
			get { return DictionaryManager.Instance.FindBestDictionary(CultureInfo.CurrentCulture); }
		}

		public override string ToString()
		{ 
			return Dictionaries_base.SystemSettings;
		}
		
		public override int GetHashCode()
		{
			return Type.GetHashCode();
		}
		
		public override bool Equals(object obj)
		{
			// Any two instances are equal, which matches the hash built only from the constant
			// Type.
			DictionaryCulture otherDictionary = obj as DictionaryCulture;
			return otherDictionary != null;
		}
	}
}
