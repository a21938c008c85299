using System.Text;
using MailClient.Imap.Base;
using Xunit;

namespace MailClient.Tests.Accounts
{
	/// <summary>
	/// The encoding of IMAP folder names that folder lists and STATUS are read with.
	/// </summary>
	public class FolderNameEncodingTests
	{
		[Fact]
		public void ImapFolderNamesUseModifiedUtf7()
		{
			// RFC 3501 5.1.3.
			WTF7Encoding encoding = new WTF7Encoding();
			string name = "~peter/mail/\u53f0\u5317/\u65e5\u672c\u8a9e";
			Assert.Equal("~peter/mail/&U,BTFw-/&ZeVnLIqe-", Encoding.ASCII.GetString(encoding.GetBytes(name)));
			Assert.Equal(name, encoding.GetString(Encoding.ASCII.GetBytes("~peter/mail/&U,BTFw-/&ZeVnLIqe-")));
			Assert.Equal("Tom &- Jerry &AOQ-", Encoding.ASCII.GetString(encoding.GetBytes("Tom & Jerry \u00e4")));
			Assert.Equal("Tom & Jerry \u00e4", encoding.GetString(Encoding.ASCII.GetBytes("Tom &- Jerry &AOQ-")));
		}
	}
}
