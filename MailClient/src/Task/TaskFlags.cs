using System;

namespace MailClient.Task
{
	/// <summary>
	/// Flags of a task.
	/// </summary>
	[Serializable]
	[Flags]
	public enum TaskFlags
	{
		/// <summary>
		/// Each value is a single bit, so the flags combine with bitwise OR.
		/// </summary>
		HasAttachments = 0x01,
		Flagged = 0x04,
		Deleted = 0x40,
	}
}
