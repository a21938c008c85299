/*
 * Flags enum of folder kinds in which each member is its own bit, so kinds combine: for example
 * Mail | Contact = 6.
 */
using System;

namespace MailClient.Storage.Application
{
	[Flags]
	public enum FolderType
	{
		Undefined = 0,
		Root = 1,

		Mail = 2,

		Contact = 4,

		Event = 8,

		Task = 16,
		Generic = 32
	}
}
