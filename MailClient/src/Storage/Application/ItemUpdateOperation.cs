/*
 * Kinds of item change: Add, Remove and Update, with the implicit values 0, 1 and 2.
 */
namespace MailClient.Storage.Application
{
	public enum ItemUpdateOperation
	{
		Add,

		Remove,

		Update
	}
}
