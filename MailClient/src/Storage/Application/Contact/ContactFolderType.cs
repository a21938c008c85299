/*
 * Enum with the single member Undefined, whose value 0 is also the default.
 */
namespace MailClient.Storage.Application.Contact
{
	public enum ContactFolderType
	{
		Undefined
	}
}
