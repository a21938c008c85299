namespace MailClient.Dictionaries
{
	/// <summary>
	/// Culture follows the system culture; File names one dictionary file.
	/// </summary>
	public enum DictionarySettingType
	{
		Culture,
		File
	}
}
