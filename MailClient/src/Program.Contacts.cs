/*
 * Supplies the contacts step that OpenProfile runs after the database and categories open, before
 * the filters.
 */
namespace MailClient
{
	public static partial class Program
	{
		static partial void InitializeContacts()
		{
			ContactManager.Initialize();
		}
	}
}
