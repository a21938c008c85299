/*
 * Feeds sample addresses to MailClient.IM.Common.GuessIMType and GetDisplayName. A resource after
 * '/' is ignored, a bare host still names its gateway's network, and an empty string gives
 * Unknown. A '%' in the user part turns back into '@' for display.
 */
using MailClient.Contact;
using Xunit;

namespace MailClient.Tests.Jabber
{
	/// <summary>
	/// How an address names its network and its contact (gateways write uin@icq.host and escape a
	/// foreign '@' as '%').
	/// </summary>
	public class CommonTests
	{
		[Theory]
		[InlineData("bob@jabber.test", IMType.Jabber)]
		[InlineData("bob@jabber.test/home", IMType.Jabber)]
		[InlineData("123456@icq.jabber.test", IMType.ICQ)]
		[InlineData("icq.jabber.test", IMType.ICQ)]
		[InlineData("bob%hotmail.com@msn.jabber.test", IMType.MSN)]
		[InlineData("someone@gmail.com", IMType.GoogleTalk)]
		[InlineData("", IMType.Unknown)]
		public void TheNetworkIsGuessedFromTheAddress(string jid, IMType expected)
		{
			Assert.Equal(expected, MailClient.IM.Common.GuessIMType(jid));
		}

		[Theory]
		[InlineData("bob@jabber.test/home", "bob")]
		[InlineData("bob%hotmail.com@msn.jabber.test", "bob@hotmail.com")]
		[InlineData("icq.jabber.test", "icq.jabber.test")]
		public void TheDisplayNameIsTheUserPartOrTheHost(string jid, string expected)
		{
			Assert.Equal(expected, MailClient.IM.Common.GetDisplayName(jid));
		}
	}
}
