/*
 * Combinable profile flags with no zero member, where SignOutgoingMessage | EncryptOutgoingMessage
 * = 6.
 */
using System;

namespace MailClient.Storage
{
	[Flags]
	[Serializable]
	public enum SecurityProfileObjectFlags
	{
		DefaultProfile = 1,

		SignOutgoingMessage = 2,

		EncryptOutgoingMessage = 4,

		SendCertificatesWithSignedMessage = 8
	}
}
