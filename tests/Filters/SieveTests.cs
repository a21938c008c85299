/*
 * Runs Sieve scripts against two fixed messages and checks the actions they produce, compared as
 * strings. Scripts either come from a UIRule's ToSieve output or are written inline. For each
 * script, Run builds a new SieveInterpreter, registers an "aliases" list, parses the message,
 * renders each action with ToString and reports whether the script asked to stop. A match shows in
 * the action text: inline tests file into "hit" and rule-model rules add a flag, while a miss
 * leaves only the implicit "keep". Malformed scripts must throw SieveException, and the tokenizer
 * is checked directly for multi-line strings.
 */
using System.IO;
using System.Linq;
using System.Text;
using MailClient.Filters.Sieve;
using MailClient.Filters.UserRules;
using MailClient.Mail;
using Xunit;

namespace MailClient.Tests.Filters
{
	/// <summary>
	/// The Sieve interpreter on parsed messages: the tests and actions of the rules the rule
	/// model writes, the control commands, and script errors. The actions are compared by their
	/// text ("fileinto -> folder", "redirect -> address", "keep").
	/// </summary>
	public class SieveTests
	{
		/// <summary>
		/// Its non-ASCII text is carried as an encoded-word subject and a quoted-printable body, so
		/// the ASCII encoding in Parse loses nothing. It has one To, one Cc, an X-Priority of 1 and
		/// a PDF attachment.
		/// </summary>
		private const string Invoice =
			"From: Alice <alice@example.com>\r\n" +
			"To: Me <me@example.org>\r\n" +
			"Cc: bob@example.net\r\n" +
			"Subject: =?UTF-8?Q?Invoice_f=C3=BCr_May?=\r\n" +
			"X-Priority: 1 (Highest)\r\n" +
			"MIME-Version: 1.0\r\n" +
			"Content-Type: multipart/mixed; boundary=\"b1\"\r\n" +
			"\r\n" +
			"--b1\r\n" +
			"Content-Type: text/plain; charset=utf-8\r\n" +
			"Content-Transfer-Encoding: quoted-printable\r\n" +
			"\r\n" +
			"Please pay the amount =E2=82=AC 100 soon.\r\n" +
			"--b1\r\n" +
			"Content-Type: application/pdf; name=\"invoice.pdf\"\r\n" +
			"Content-Disposition: attachment; filename=\"invoice.pdf\"\r\n" +
			"Content-Transfer-Encoding: base64\r\n" +
			"\r\n" +
			"JVBERi0xLjQK\r\n" +
			"--b1--\r\n";

		/// <summary>
		/// A single-part message with two To recipients and no Cc; most conditions below are
		/// expected to miss it.
		/// </summary>
		private const string Lunch =
			"From: carol@example.com\r\n" +
			"To: me@example.org, dave@example.com\r\n" +
			"Subject: Lunch\r\n" +
			"\r\n" +
			"Shall we meet?\r\n";

		private static IMail Parse(string message)
		{
			return new MailParser(new MemoryStream(Encoding.ASCII.GetBytes(message)));
		}

		private static string[] Run(string script, string message, out bool stop)
		{
			SieveInterpreter interpreter = new SieveInterpreter(script);
			// The :list test in the theory below looks up this list. Its only entry is the To
			// address of both messages, so a look-up against the invoice's Cc, which holds bob,
			// finds nothing.
			interpreter.AddList("aliases", new[] { "me@example.org" });
			return interpreter.Process(Parse(message), out stop).Select(action => action.ToString()).ToArray();
		}

		/// <summary>
		/// For tests that do not care whether the script stopped.
		/// </summary>
		private static string[] Run(string script, string message)
		{
			bool stop;
			return Run(script, message, out stop);
		}

		[Fact]
		public void ARuleOfTheRuleModelFilesFlagsRedirectsAndStops()
		{
			UIRule rule = new UIRule();
			rule.wordsInSubject = true;
			rule.wordsInSubjectData = new[] { "invoice", "bill" };
			rule.hasAttachment = true;
			rule.unlessFromPeople = true;
			rule.unlessFromPeopleData = new[] { "spam" };
			rule.markAsRead = true;
			rule.moveToFolder = true;
			rule.moveToFolderData = "Local/Invoices";
			rule.moveCopyToFolder = true;
			rule.moveCopyToFolderData = "Local/Archive";
			rule.forwardToPeople = true;
			rule.forwardToPeopleData = new[] { "accounts@example.com" };
			rule.terminateProcessing = true;
			// The invoice meets every condition: its decoded subject holds "Invoice", it has an
			// attachment, and its sender does not contain "spam". So markAsRead puts \Seen on both
			// fileinto actions, the forward becomes a redirect, and terminateProcessing sets stop.
			string script = rule.ToSieve(SieveConversionOptions.NoSpam);

			bool stop;
			Assert.Equal(new[] { "fileinto with flags \\Seen -> Local/Invoices", "fileinto with flags \\Seen -> Local/Archive", "redirect -> accounts@example.com" },
				Run(script, Invoice, out stop));
			Assert.True(stop);

			// Another message is kept where it is and the rules after this one run.
			Assert.Equal(new[] { "keep" }, Run(script, Lunch, out stop));
			Assert.False(stop);
		}

		[Fact]
		public void TheConditionsOfTheRuleModelMatchTheirMessagesOnly()
		{
			UIRule[] rules =
			{
				new UIRule { fromPeople = true, fromPeopleData = new[] { "alice@" } },
				new UIRule { sentOnlyToMe = true },
				new UIRule { meInTo = true },
				new UIRule { meInCc = true },
				new UIRule { meNotInTo = true },
				new UIRule { sentToPeople = true, sentToPeopleData = new[] { "BOB@example.net" } },
				new UIRule { wordsInBody = true, wordsInBodyData = new[] { "€ 100" } },
				new UIRule { wordsInSubjectOrBody = true, wordsInSubjectOrBodyData = new[] { "für" } },
				new UIRule { wordsInHeader = true, wordsInHeaderData = new[] { "X-Priority: highest" } },
				new UIRule { withSize = true, withSizeMin = 0, withSizeMax = 1 },
				new UIRule { isImportant = true },
			};
			// Entry i is the expected result of rules[i] on each message. For example,
			// sentOnlyToMe matches the invoice, sent to me alone, but not the lunch mail, which
			// also goes to dave. meInCc misses both, because only the invoice has a Cc and that Cc
			// is bob.
			bool[] invoiceMatches = { true, true, true, false, false, true, true, true, true, true, true };
			bool[] lunchMatches = { false, false, true, false, false, false, false, false, false, true, false };

			for (int i = 0; i < rules.Length; i++)
			{
				// Each rule also flags the message, so a match shows up as "Flagged" in the first
				// action and a miss leaves the plain "keep".
				rules[i].markAsFlagged = true;
				string script = rules[i].ToSieve();
				Assert.True(invoiceMatches[i] == Run(script, Invoice)[0].Contains("Flagged"), "invoice, rule " + i + ":\n" + script);
				Assert.True(lunchMatches[i] == Run(script, Lunch)[0].Contains("Flagged"), "lunch, rule " + i + ":\n" + script);
			}
		}

		/// <summary>
		/// Worked cases: :is needs the whole decoded subject, so "invoice" fails. i;octet compares
		/// case-sensitively, so "ALICE" misses "Alice". The invoice has one To and one Cc, so
		/// :count "ge" 2 holds. Under i;octet, "alice@..." sorts above "Bob@..." because lower-case
		/// letters come after upper-case ones.
		/// </summary>
		[Theory]
		[InlineData("header :is \"subject\" \"Invoice für May\"", true)]
		[InlineData("header :is \"subject\" \"invoice\"", false)]
		[InlineData("header :matches \"subject\" \"inv*f?r*\"", true)]
		[InlineData("header :contains :comparator \"i;octet\" \"from\" \"ALICE\"", false)]
		[InlineData("header :matches :comparator \"i;octet\" \"from\" \"ALICE*\"", false)]
		[InlineData("header :mime :anychild :contenttype \"Content-Type\" \"application/pdf\"", true)]
		[InlineData("header :mime :anychild :param [\"filename\"] :is \"Content-Disposition\" \"invoice.pdf\"", true)]
		[InlineData("header :mime :type \"Content-Type\" \"multipart\"", true)]
		[InlineData("address :domain :is \"from\" \"EXAMPLE.com\"", true)]
		[InlineData("address :localpart :matches \"to\" \"m?\"", true)]
		[InlineData("address :count \"ge\" :comparator \"i;ascii-numeric\" [\"to\", \"cc\"] \"2\"", true)]
		[InlineData("address :value \"gt\" :all \"from\" \"alice@example.b\"", true)]
		[InlineData("address :value \"gt\" :comparator \"i;octet\" :all \"from\" \"Bob@example.com\"", true)]
		[InlineData("address :is :all :list \"cc\" \"aliases\"", false)]
		[InlineData("addressme :is :all [\"to\", \"cc\"]", true)]
		[InlineData("size :under 1K", true)]
		[InlineData("size :over 1K", false)]
		[InlineData("body :contains \"amount\"", true)]
		[InlineData("body :contains \"JVBER\"", false)]
		[InlineData("body :raw :contains \"JVBER\"", true)]
		[InlineData("body :content \"application\" :contains \"%PDF\"", true)]
		[InlineData("exists [\"cc\", \"x-priority\"]", true)]
		[InlineData("not exists \"reply-to\"", true)]
		[InlineData("anyof(false, header :contains \"subject\" \"may\")", true)]
		[InlineData("allof(true, header :contains \"subject\" \"june\")", false)]
		public void EachTestMatchesAsTheStandardSays(string test, bool matches)
		{
			// Each test is wrapped in an if that files into "hit", after requiring every extension
			// the cases use; a miss leaves only the implicit keep.
			string[] actions = Run("require [\"fileinto\", \"body\", \"mime\", \"relational\", \"comparator-i;ascii-numeric\", \"x-matchlist\"];\r\nif " + test + " { fileinto \"hit\"; }", Invoice);
			Assert.Equal(matches ? "fileinto -> hit" : "keep", actions[0]);
		}

		[Fact]
		public void ControlCommandsChooseOneBranchAndDecideOnTheKeep()
		{
			// The doubled backslashes in C# leave \\Seen in the script, which Sieve reads as
			// \Seen. For the lunch mail the first elsif matches, so "c" and "d" are never filed.
			// After removeflag its flags end as \Flagged, the later setflag replaces them with
			// \Answered for the keep, and stop means discard is never reached.
			string script =
				"require [\"fileinto\", \"copy\", \"imap4flags\"];\r\n" +
				"if header :contains \"subject\" \"nothing\" { fileinto \"a\"; }\r\n" +
				"elsif header :contains \"subject\" \"lunch\" { addflag [\"\\\\Seen \\\\Flagged\"]; removeflag \"\\\\Seen\"; fileinto :copy \"b\"; }\r\n" +
				"elsif true { fileinto \"c\"; }\r\n" +
				"else { fileinto \"d\"; }\r\n" +
				"if true { setflag \"\\\\Answered\"; keep; stop; }\r\n" +
				"discard;\r\n";
			bool stop;
			Assert.Equal(new[] { "fileinto with flags \\Flagged -> b", "keep with flags \\Answered" }, Run(script, Lunch, out stop));
			Assert.True(stop);

			// discard alone cancels the implicit keep and leaves no action. redirect cancels it
			// too unless :copy is given, in which case the keep follows the redirect.
			Assert.Empty(Run("discard;", Lunch));
			Assert.Equal(new[] { "redirect -> x@example.com" }, Run("redirect \"x@example.com\";", Lunch));
			Assert.Equal(new[] { "redirect -> x@example.com", "keep" }, Run("require \"copy\"; redirect :copy \"x@example.com\";", Lunch));
		}

		/// <summary>
		/// The cases in order: a missing semicolon, an unknown command, an unknown test, a required
		/// extension the interpreter rejects, an unclosed block, an unknown match type, an unknown
		/// relational operator, a comparator used without being required, and an else with no
		/// block.
		/// </summary>
		[Theory]
		[InlineData("if true { keep }")]
		[InlineData("frobnicate;")]
		[InlineData("if frobnicate { keep; }")]
		[InlineData("require \"vacation\";")]
		[InlineData("if true { keep;")]
		[InlineData("if header :sometimes \"subject\" \"x\" { keep; }")]
		[InlineData("if address :count \"about\" \"to\" \"1\" { keep; }")]
		[InlineData("if header :contains :comparator \"i;ascii-numeric\" \"subject\" \"1\" { keep; }")]
		[InlineData("if header :contains \"subject\" \"lunch\" { fileinto \"x\"; } else")]
		public void AScriptErrorIsReported(string script)
		{
			Assert.Throws<SieveException>(() => Run(script, Lunch));
		}

		[Fact]
		public void AMultiLineStringKeepsItsLinesAndLeavesOutItsOpeningLine()
		{
			// The opening line and its # comment are dropped. The lines up to the lone dot are
			// kept with their line breaks, and a leading doubled dot loses one dot.
			SieveToken token = new SieveTokenizer("text: # greeting\r\nHello\r\n..and bye\r\n.\r\n;").ReadToken();
			Assert.Equal(SieveToken.TokenType.MultiLineString, token.Type);
			Assert.Equal("Hello\r\n.and bye\r\n", token.Value);
		}
	}
}
