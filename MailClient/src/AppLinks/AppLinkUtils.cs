using System;
using MailClient.Utils;

namespace MailClient.AppLinks
{
	/// <summary>
	/// App links: the links the program opens itself instead of leaving them to the system, a
	/// "mailto:" link (the program is the mail handler) and a link of the program's own command
	/// scheme.
	/// </summary>
	public static class AppLinkUtils
	{
		public static bool IsAppLink(string url)
		{
			Uri uri;
			return Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeMailto || uri.Scheme == Integration.RegisteredUriScheme);
		}
	}
}
