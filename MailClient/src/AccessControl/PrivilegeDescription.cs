namespace MailClient.AccessControl {
	/// <summary>
	/// Represents privilege description in given language.
	/// </summary>
	public sealed class PrivilegeDescription {
		/// <summary>
		/// The string constructor resolves its IETF tag through GetCultureInfoByIetfLanguageTag,
		/// which throws for a tag it cannot resolve, so no instance is created then.
		/// </summary>
		private readonly System.Globalization.CultureInfo culture;
		private readonly string description;

		/// <summary>
		/// Initializes privilege description in given language.
		/// </summary>
		/// <param name="language">The language in which the description of given privilege is written. Must be of IETF language tag format.</param>
		/// <param name="description">The privilege description.</param>
		public PrivilegeDescription(string language, string description)
			:this(System.Globalization.CultureInfo.GetCultureInfoByIetfLanguageTag(language), description) {
		}

		/// <summary>
		/// Initialize privilege description in given culture
		/// </summary>
		/// <param name="culture">Item language</param>
		/// <param name="description">Description</param>
		public PrivilegeDescription(System.Globalization.CultureInfo culture, string description) {
			// Both values are stored as given, without null checks; the fields are readonly, so an
			// instance never changes after construction.
			this.culture = culture;
			this.description = description;
		}

		/// <summary>
		/// Gets the item culture.
		/// </summary>
		public System.Globalization.CultureInfo Culture {
			get { return culture; }
		}
		
		/// <summary>
		/// Gets the privilege description.
		/// </summary>
		public string Description {
			get { return description; }
		}
	}
}
