/*
 * Special folder roles. Undefined is not listed first, so default(SpecialFolderType) is
 * AccountRoot (0).
 */
namespace MailClient.Storage.Application
{
	public enum SpecialFolderType
	{
		AccountRoot,

		Inbox,

		Outbox,

		Sent,

		Trash,

		Draft,

		Spam,

		DefaultCalendar,

		DefaultTasks,

		DefaultContacts,

		Undefined,

		SharedAccountRoot,

		UserRoot
	}
}
