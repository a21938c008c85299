/*
 * MIME part interface that adds one call returning a Uri for the part.
 */
using System;
using MailClient.Mail;

namespace MailClient.Storage.Application.Mail
{
	public interface IMimePartWithUrl : IMimePart
	{
		Uri GetUrl();
	}
}
