/*
 * Describes dictionary settings: the abstract base exposes a DictionaryFile and a setting type.
 * DictionaryFile, the file-based kind, returns itself as its own file. It resolves its path under
 * DictionaryManager.Instance.Directory and shows the culture named by its file name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace MailClient.Dictionaries
{
	public abstract class DictionarySetting
	{
		public abstract DictionaryFile File
		{
			get;
		}
		
		public abstract DictionarySettingType Type
		{
			get;
		}
	}

	public class DictionaryFile: DictionarySetting
	{
		string fileName;

		public DictionaryFile(string fileName)
		{
			this.fileName = fileName;
		}

		public string FileName => fileName;

	    /// <summary>
		/// Dictionary file's file info
		/// </summary>
		public FileInfo FileInfo => new FileInfo(Path.Combine(DictionaryManager.Instance.Directory, FileName));

	    /// <summary>
		/// <see cref="MailClient.Dictionaries.DictionarySetting.Type"/>
		/// </summary> 
		public override DictionarySettingType Type => DictionarySettingType.File;

	    /// <summary>
		/// returns this
		/// </summary>
		public override DictionaryFile File => this;

	    /// <summary>
		/// <see cref="System.Object.ToString"/>
		/// </summary>
		public override string ToString()
		{ 
			// The file name without its extension is taken as a culture name, so "en-US.dic" is
			// shown as the display name of the en-US culture.
			return new CultureInfo(Path.GetFileNameWithoutExtension(FileName)).DisplayName;
		}

		/// <summary>
		/// <see cref="System.Object.GetHashCode"/>
		/// </summary>
		public override int GetHashCode()
		{
			// Type is the same for every DictionaryFile, so the hash depends only on FileName,
			// which keeps it consistent with Equals.
			return Type.GetHashCode() ^ FileName.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			DictionaryFile dictionaryFile = obj as DictionaryFile;
			if (dictionaryFile == null)
				return false;

			// Equality uses only the file name, compared ordinally and case-sensitively, so
			// "en-US.dic" and "EN-US.dic" are different settings.
			return FileName.Equals(dictionaryFile.FileName);
		}
	}
}
