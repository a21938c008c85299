using System;
using System.Globalization;
using System.IO;

namespace MailClient.Dictionaries
{
	/// <summary>
	/// Finds the spell-check dictionaries: ".dic" files in one directory, each named after the
	/// culture it is for (for example "en-US.dic").
	/// </summary>
	public sealed class DictionaryManager
	{
		private static readonly DictionaryManager instance = new DictionaryManager();

		private string directory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dictionaries");

		private DictionaryManager()
		{
		}

		public static DictionaryManager Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// The directory holding the dictionary files; by default "Dictionaries" beside the
		/// program.
		/// </summary>
		public string Directory
		{
			get { return directory; }
			set { directory = value; }
		}

		/// <summary>
		/// The dictionaries present, one per file.
		/// </summary>
		public DictionaryFile[] Dictionaries
		{
			get
			{
				if (!System.IO.Directory.Exists(directory))
					return new DictionaryFile[0];

				string[] files = System.IO.Directory.GetFiles(directory, "*.dic");
				Array.Sort(files, StringComparer.OrdinalIgnoreCase);

				return Array.ConvertAll(files, file => new DictionaryFile(Path.GetFileName(file)));
			}
		}

		/// <summary>
		/// The dictionary for the culture itself ("de-AT"), else for its neutral culture ("de"),
		/// else for another culture of the same language ("de-DE"); null when there is none.
		/// </summary>
		public DictionaryFile FindBestDictionary(CultureInfo culture)
		{
			DictionaryFile[] dictionaries = Dictionaries;
			string language = culture.TwoLetterISOLanguageName;

			foreach (string name in new string[] { culture.Name, language })
			{
				foreach (DictionaryFile dictionary in dictionaries)
				{
					if (string.Equals(Path.GetFileNameWithoutExtension(dictionary.FileName), name, StringComparison.OrdinalIgnoreCase))
						return dictionary;
				}
			}

			foreach (DictionaryFile dictionary in dictionaries)
			{
				string name = Path.GetFileNameWithoutExtension(dictionary.FileName);
				if (name.StartsWith(language + "-", StringComparison.OrdinalIgnoreCase) || name.StartsWith(language + "_", StringComparison.OrdinalIgnoreCase))
					return dictionary;
			}

			return null;
		}
	}
}
