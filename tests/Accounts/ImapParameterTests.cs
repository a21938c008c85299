/*
 * Checks three IMAP value codecs in isolation: quoted strings written and read back, the
 * capability line split into extensions and SASL mechanisms, and folder names in modified UTF-7.
 * No server or profile is involved.
 */
using System.IO;
using System.Text;
using MailClient.Imap;
using MailClient.Imap.Base;
using Xunit;

namespace MailClient.Tests.Accounts
{
	/// <summary>
	/// The small IMAP values the connection writes and reads: quoted strings, folder names and
	/// the capability list.
	/// </summary>
	public class ImapParameterTests
	{
		[Fact]
		public void QuotedStringsEscapeQuotesAndBackslashesBothWays()
		{
			StringWriter written = new StringWriter();
			new QuotedParameter("pa\"ss\\word").Output(written, null);
			// Quotes and backslashes each gain a leading backslash, and the whole is wrapped in
			// quotes.
			Assert.Equal("\"pa\\\"ss\\\\word\"", written.ToString());

			string line = written + " rest";
			// FromStream consumes the quoted string from the ref line and leaves the rest in it.
			Assert.Equal("pa\"ss\\word", QuotedParameter.FromStream(null, ref line).ToString());
			Assert.Equal(" rest", line);
		}

		[Fact]
		public void CapabilitiesNameTheExtensionsAndTheSaslMechanisms()
		{
			// The lowercase auth= item must be recognised too; mechanism names come back
			// upper-cased.
			ImapCapabilities capabilities = new ImapCapabilities("IMAP4rev1 SASL-IR IDLE auth=cram-md5 AUTH=LOGIN STARTTLS");
			Assert.True(capabilities.HasCapability(ImapCapabilities.BasicCapabilities.SaslIr));
			Assert.True(capabilities.HasCapability(ImapCapabilities.BasicCapabilities.Idle));
			// LOGINDISABLED is absent from the line, so this capability reads false.
			Assert.False(capabilities.HasCapability(ImapCapabilities.BasicCapabilities.LoginDisabled));
			Assert.Equal(new[] { "CRAM-MD5", "LOGIN" }, capabilities.AuthenticationSchemes);
			// Given these two mechanisms, the factory selects CRAM-MD5.
			Assert.Equal("CRAM-MD5", global::Sasl.SaslFactory.GetMechanism(capabilities.AuthenticationSchemes).Name);
		}

		[Fact]
		public void ImapFolderNamesUseModifiedUtf7()
		{
			// RFC 3501 5.1.3.
			WTF7Encoding encoding = new WTF7Encoding();
			string name = "~peter/mail/\u53f0\u5317/\u65e5\u672c\u8a9e";
			// Non-ASCII runs become &…- blocks, and the string must decode back unchanged.
			Assert.Equal("~peter/mail/&U,BTFw-/&ZeVnLIqe-", Encoding.ASCII.GetString(encoding.GetBytes(name)));
			Assert.Equal(name, encoding.GetString(Encoding.ASCII.GetBytes("~peter/mail/&U,BTFw-/&ZeVnLIqe-")));
			// A literal ampersand is written as &-.
			Assert.Equal("Tom &- Jerry &AOQ-", Encoding.ASCII.GetString(encoding.GetBytes("Tom & Jerry \u00e4")));
			Assert.Equal("Tom & Jerry \u00e4", encoding.GetString(Encoding.ASCII.GetBytes("Tom &- Jerry &AOQ-")));
		}
	}
}
