using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using MailClient.Mail;
using MailClient.Storage;
using MailClient.Storage.Application.Mail;
using SieveResources = MailClient.Resources.Filters.Sieve;

namespace MailClient.Filters.Sieve
{
	/// <summary>
	/// Runs a Sieve script (RFC 5228) on one message and gives the actions it decides on.
	/// </summary>
	/// <remarks>
	/// The script is read and run in one pass over the tokenizer: a test is evaluated where it
	/// stands, and what is not run (the other branches of an if, the rest of an allof or anyof
	/// once its result is known) is skipped with the lexer helper. Besides the base language it
	/// knows the extensions the rule composer writes: fileinto, copy, body, mime (:anychild,
	/// :param), relational (:count, :value), imap4flags (addflag, setflag, removeflag), the
	/// i;ascii-numeric comparator, the :list match of named lists (x-matchlist) and the
	/// "addressme" test, which matches addresses against the "aliases" list.
	/// </remarks>
	public class SieveInterpreter
	{
		/// <summary>
		/// The tagged arguments of one test.
		/// </summary>
		private class TestArguments
		{
			public string Comparator = "i;ascii-casemap";
			public string MatchType = "is";
			public string Relation;
			public string AddressPart = "all";
			public bool List;
			public bool Mime;
			public bool AnyChild;
			public string MimeOption;
			public string[] Parameters;
			public string BodyTransform = "text";
			public string[] ContentTypes;
		}

		private static readonly string[] Capabilities = new string[]
		{
			"fileinto", "copy", "body", "mime", "relational", "imap4flags", "x-matchlist",
			"comparator-i;ascii-numeric", "comparator-i;ascii-casemap", "comparator-i;octet"
		};

		/// <summary>
		/// The system flags of imap4flags and the keywords the client stores as flags.
		/// </summary>
		private static readonly Dictionary<string, MailFlags> FlagNames = new Dictionary<string, MailFlags>(StringComparer.OrdinalIgnoreCase)
		{
			{ "\\Seen", MailFlags.HasBeenRead },
			{ "\\Answered", MailFlags.RepliedTo },
			{ "\\Flagged", MailFlags.Flagged },
			{ "\\Deleted", MailFlags.Deleted },
			{ "$Forwarded", MailFlags.Forwarded },
			{ "$MDNSent", MailFlags.DispositionNotified },
		};

		private const MailFlags SieveFlags = MailFlags.HasBeenRead | MailFlags.RepliedTo | MailFlags.Flagged |
			MailFlags.Deleted | MailFlags.Forwarded | MailFlags.DispositionNotified;

		private readonly string script;
		private readonly Dictionary<string, string[]> lists = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);

		// The state of one run of Process.
		private SieveTokenizer tokenizer;
		private SieveLexerHelper lexer;
		private IMail mail;
		private List<ISieveAction> actions;
		private MailFlags flags;
		private bool implicitKeep;
		private bool stopped;

		public SieveInterpreter(string script)
		{
			this.script = script ?? String.Empty;
		}

		/// <summary>
		/// Adds a named list that ":list" keys refer to, e.g. "aliases" with the addresses of the
		/// account.
		/// </summary>
		public void AddList(string name, string[] values)
		{
			this.lists[name] = values;
		}

		/// <summary>
		/// Runs the script on the message. Unless the script discards, files or redirects the
		/// message, the actions end with a keep. <paramref name="stop"/> is set when the script ran
		/// a "stop" command. A script error raises a SieveException.
		/// </summary>
		public IEnumerable<ISieveAction> Process(IMail mail, out bool stop)
		{
			this.tokenizer = new SieveTokenizer(this.script);
			this.lexer = new SieveLexerHelper(this.tokenizer);
			this.mail = mail;
			this.actions = new List<ISieveAction>();
			// The flag actions change the flags the message already has; the file and keep
			// actions write them back whole.
			MailItem mailItem = mail as MailItem;
			this.flags = mailItem != null ? mailItem.Flags : MailFlags.None;
			this.implicitKeep = true;
			this.stopped = false;

			this.ExecuteCommands(false);

			if (this.implicitKeep)
				this.actions.Add(new KeepAction(mail, this.flags));

			stop = this.stopped;
			return this.actions;
		}

		#region Commands

		/// <summary>
		/// Runs commands up to the end of the script, or of the block when inBlock is set (the
		/// opening brace has been read). A "stop" ends every level at once.
		/// </summary>
		private void ExecuteCommands(bool inBlock)
		{
			while (!this.stopped)
			{
				SieveToken token = this.tokenizer.PeekToken();
				if (token.Type == SieveToken.TokenType.EndOfFile)
				{
					if (inBlock)
						throw new SieveException(this.script, SieveResources.UnexpectedEndOfScript);
					return;
				}
				if (inBlock && token.Type == SieveToken.TokenType.Separator && token.Value == "}")
				{
					this.tokenizer.ReadToken();
					return;
				}
				this.ExecuteCommand(this.lexer.ReadIdentifier());
			}
		}

		private void ExecuteCommand(string name)
		{
			switch (name)
			{
				case "require":
					foreach (string capability in this.lexer.ReadStringList())
					{
						if (Array.IndexOf(Capabilities, capability.ToLowerInvariant()) == -1)
							throw new SieveException(this.script, String.Format(SieveResources.UnsupportedExtension, capability));
					}
					this.lexer.SkipSemicolon();
					break;

				case "if":
					this.ExecuteIf();
					break;

				case "stop":
					this.lexer.SkipSemicolon();
					this.stopped = true;
					break;

				case "keep":
					this.lexer.SkipSemicolon();
					this.actions.Add(new KeepAction(this.mail, this.flags));
					this.implicitKeep = false;
					break;

				case "discard":
					this.lexer.SkipSemicolon();
					this.implicitKeep = false;
					break;

				case "fileinto":
				{
					bool copy = this.ReadCopyTag();
					string folder = this.lexer.ReadString();
					this.lexer.SkipSemicolon();
					this.actions.Add(new FileIntoAction(this.mail, folder, this.flags));
					if (!copy)
						this.implicitKeep = false;
					break;
				}

				case "redirect":
				{
					bool copy = this.ReadCopyTag();
					string address = this.lexer.ReadString();
					this.lexer.SkipSemicolon();
					this.actions.Add(new RedirectAction(this.mail, address));
					if (!copy)
						this.implicitKeep = false;
					break;
				}

				case "addflag":
				case "setflag":
				case "removeflag":
				{
					MailFlags named = MailFlags.None;
					foreach (string list in this.lexer.ReadStringList())
					{
						// A string may hold several flags separated by spaces; keywords the
						// client has no flag for are left out.
						foreach (string flag in list.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
						{
							MailFlags value;
							if (FlagNames.TryGetValue(flag, out value))
								named |= value;
						}
					}
					this.lexer.SkipSemicolon();
					if (name == "addflag")
						this.flags |= named;
					else if (name == "removeflag")
						this.flags &= ~named;
					else
						this.flags = (this.flags & ~SieveFlags) | named;
					break;
				}

				default:
					throw new SieveException(this.script, String.Format(SieveResources.UnknownCommand, name));
			}
		}

		private bool ReadCopyTag()
		{
			bool copy = false;
			while (this.lexer.IsNextTokenTaggedParameter())
			{
				string tag = this.lexer.ReadTaggedParameter();
				if (tag != "copy")
					throw new SieveException(this.script, String.Format(SieveResources.UnexpectedTaggedArgument, tag));
				copy = true;
			}
			return copy;
		}

		/// <summary>
		/// "if" test block *("elsif" test block) ["else" block]: runs the first block whose test
		/// holds and skips the others without evaluating their tests.
		/// </summary>
		private void ExecuteIf()
		{
			bool matched = this.EvaluateTest();
			this.ExecuteBlock(matched);

			while (!this.stopped)
			{
				SieveToken token = this.tokenizer.PeekToken();
				if (token.Type != SieveToken.TokenType.Identifier || (token.Value != "elsif" && token.Value != "else"))
					return;
				this.tokenizer.ReadToken();

				if (token.Value == "else")
				{
					this.ExecuteBlock(!matched);
					return;
				}

				if (matched)
				{
					this.lexer.SkipTest();
					this.ExecuteBlock(false);
				}
				else
				{
					matched = this.EvaluateTest();
					this.ExecuteBlock(matched);
				}
			}
		}

		private void ExecuteBlock(bool run)
		{
			if (!run)
			{
				this.lexer.SkipBlock();
				return;
			}

			SieveToken token = this.tokenizer.ReadToken();
			if (token.Type != SieveToken.TokenType.Separator || token.Value != "{")
				throw new SieveException(this.script, String.Format(SieveResources.ExpectedBlockStartToken, token.Type));
			this.ExecuteCommands(true);
		}

		#endregion

		#region Tests

		private bool EvaluateTest()
		{
			string name = this.lexer.ReadIdentifier();
			switch (name)
			{
				case "true":
					return true;

				case "false":
					return false;

				case "not":
					return !this.EvaluateTest();

				case "allof":
					return this.EvaluateTestList(true);

				case "anyof":
					return this.EvaluateTestList(false);

				case "size":
				{
					string tag = this.lexer.ReadTaggedParameter();
					uint limit = this.lexer.ReadNumber();
					if (tag == "over")
						return this.mail.Size > limit;
					if (tag == "under")
						return this.mail.Size < limit;
					throw new SieveException(this.script, String.Format(SieveResources.UnexpectedTaggedArgument, tag));
				}

				case "exists":
					foreach (string header in this.lexer.ReadStringList())
					{
						if (this.mail.Headers[header] == null)
							return false;
					}
					return true;

				case "header":
				{
					TestArguments arguments = this.ReadTestArguments();
					string[] headers = this.lexer.ReadStringList();
					string[] keys = this.lexer.ReadStringList();
					return this.Match(arguments, this.GetHeaderValues(arguments, headers), keys);
				}

				case "address":
				{
					TestArguments arguments = this.ReadTestArguments();
					string[] headers = this.lexer.ReadStringList();
					string[] keys = this.lexer.ReadStringList();
					return this.Match(arguments, this.GetAddressValues(arguments, headers), keys);
				}

				case "addressme":
				{
					// As "address", with the user's own addresses as keys.
					TestArguments arguments = this.ReadTestArguments();
					string[] headers = this.lexer.ReadStringList();
					arguments.List = true;
					return this.Match(arguments, this.GetAddressValues(arguments, headers), new string[] { "aliases" });
				}

				case "body":
				{
					TestArguments arguments = this.ReadTestArguments();
					string[] keys = this.lexer.ReadStringList();
					return this.Match(arguments, this.GetBodyValues(arguments), keys);
				}
			}

			throw new SieveException(this.script, String.Format(SieveResources.UnknownTest, name));
		}

		/// <summary>
		/// "(" test *("," test) ")": allof holds when every test holds, anyof when one does. Once
		/// the result is known, the remaining tests are skipped.
		/// </summary>
		private bool EvaluateTestList(bool all)
		{
			SieveToken token = this.tokenizer.ReadToken();
			if (token.Type != SieveToken.TokenType.Separator || token.Value != "(")
				throw new SieveException(this.script, SieveResources.UnexpectedTokenInTest);

			bool result = all;
			bool decided = false;
			do
			{
				if (decided)
				{
					this.lexer.SkipTest();
				}
				else if (this.EvaluateTest() != all)
				{
					result = !all;
					decided = true;
				}

				token = this.tokenizer.ReadToken();
				if (token.Type != SieveToken.TokenType.Separator || (token.Value != "," && token.Value != ")"))
					throw new SieveException(this.script, SieveResources.UnexpectedTokenInTest);
			}
			while (token.Value != ")");

			return result;
		}

		private TestArguments ReadTestArguments()
		{
			TestArguments arguments = new TestArguments();
			while (this.lexer.IsNextTokenTaggedParameter())
			{
				string tag = this.lexer.ReadTaggedParameter();
				switch (tag)
				{
					case "comparator":
						arguments.Comparator = this.lexer.ReadString();
						break;
					case "is":
					case "contains":
					case "matches":
						arguments.MatchType = tag;
						break;
					case "count":
					case "value":
						arguments.MatchType = tag;
						arguments.Relation = this.lexer.ReadString().ToLowerInvariant();
						break;
					case "all":
					case "localpart":
					case "domain":
						arguments.AddressPart = tag;
						break;
					case "list":
						arguments.List = true;
						break;
					case "mime":
						arguments.Mime = true;
						break;
					case "anychild":
						arguments.AnyChild = true;
						break;
					case "type":
					case "subtype":
					case "contenttype":
						arguments.MimeOption = tag;
						break;
					case "param":
						arguments.MimeOption = tag;
						arguments.Parameters = this.lexer.ReadStringList();
						break;
					case "raw":
					case "text":
						arguments.BodyTransform = tag;
						break;
					case "content":
						arguments.BodyTransform = tag;
						arguments.ContentTypes = this.lexer.ReadStringList();
						break;
					default:
						throw new SieveException(this.script, String.Format(SieveResources.UnexpectedTaggedArgument, tag));
				}
			}
			return arguments;
		}

		/// <summary>
		/// Compares the values with the keys by the match type. ":count" compares the number of
		/// values; with ":list" the keys name lists added with AddList.
		/// </summary>
		private bool Match(TestArguments arguments, List<string> values, string[] keys)
		{
			ISieveComparator comparator = this.CreateComparator(arguments.Comparator);

			if (arguments.List)
			{
				List<string> listed = new List<string>();
				foreach (string key in keys)
				{
					string[] list;
					if (this.lists.TryGetValue(key, out list))
						listed.AddRange(list);
				}
				keys = listed.ToArray();
			}

			if (arguments.MatchType == "count")
			{
				string count = values.Count.ToString(CultureInfo.InvariantCulture);
				foreach (string key in keys)
				{
					if (this.Relate(comparator.Compare(count, key), arguments.Relation))
						return true;
				}
				return false;
			}

			foreach (string value in values)
			{
				foreach (string key in keys)
				{
					bool matches;
					switch (arguments.MatchType)
					{
						case "contains":
							matches = comparator.Contains(value, key);
							break;
						case "matches":
							matches = comparator.Matches(value, key);
							break;
						case "value":
							matches = this.Relate(comparator.Compare(value, key), arguments.Relation);
							break;
						default:
							matches = comparator.Compare(value, key) == 0;
							break;
					}
					if (matches)
						return true;
				}
			}
			return false;
		}

		private bool Relate(int comparison, string relation)
		{
			switch (relation)
			{
				case "gt": return comparison > 0;
				case "ge": return comparison >= 0;
				case "lt": return comparison < 0;
				case "le": return comparison <= 0;
				case "eq": return comparison == 0;
				case "ne": return comparison != 0;
			}
			throw new SieveException(this.script, String.Format(SieveResources.InvalidRelationalOperator, relation));
		}

		/// <summary>
		/// A comparator name is "i;" and the comparator, e.g. "i;ascii-numeric".
		/// </summary>
		private ISieveComparator CreateComparator(string name)
		{
			int index = name.IndexOf(';');
			string code = index == -1 ? name : name.Substring(0, index);
			try
			{
				switch (index == -1 ? String.Empty : name.Substring(index + 1).ToLowerInvariant())
				{
					case "ascii-casemap":
						return new AsciiCasemapComparator(code);
					case "octet":
						return new OctetComparator(code);
					case "ascii-numeric":
						return new AsciiNumericComparator(code);
				}
			}
			catch (ArgumentException ex)
			{
				throw new SieveException(this.script, ex.Message, ex);
			}
			throw new SieveException(this.script, String.Format(SieveResources.InvalidOrUnsupportedComparator, name));
		}

		#endregion

		#region Values

		/// <summary>
		/// The decoded values of the header fields; with ":mime" those of the top-level part, or
		/// with ":anychild" of every part, or only a part of a Content-Type or
		/// Content-Disposition value (:type, :subtype, :contenttype, :param).
		/// </summary>
		private List<string> GetHeaderValues(TestArguments arguments, string[] headers)
		{
			List<IMimePart> parts = new List<IMimePart>();
			if (arguments.Mime && arguments.AnyChild)
				CollectParts(this.mail.MimeStructure, parts);
			else if (arguments.Mime)
				parts.Add(this.mail.MimeStructure);

			List<string> values = new List<string>();
			foreach (string header in headers)
			{
				if (parts.Count == 0)
				{
					AddDecoded(values, this.mail.Headers[header]);
					continue;
				}
				foreach (IMimePart part in parts)
				{
					if (arguments.MimeOption == null)
						AddDecoded(values, part.Headers[header]);
					else
						AddMimeValues(values, part, header, arguments);
				}
			}
			return values;
		}

		private static void AddDecoded(List<string> values, string value)
		{
			if (value != null)
				values.Add(MailHeaderDictionary.DecodeRfc2047Value(value));
		}

		private static void CollectParts(IMimePart part, List<IMimePart> parts)
		{
			parts.Add(part);
			foreach (IMimePart subpart in part.Subparts)
				CollectParts(subpart, parts);
		}

		private static void AddMimeValues(List<string> values, IMimePart part, string header, TestArguments arguments)
		{
			string value = part.Headers[header];
			if (value == null)
				return;

			ParameterDictionary parameters = null;
			string type = value.Split(';')[0].Trim();
			if (String.Equals(header, "Content-Type", StringComparison.OrdinalIgnoreCase))
			{
				parameters = part.ContentType.Parameters;
				type = part.ContentType.MediaType;
			}
			else if (String.Equals(header, "Content-Disposition", StringComparison.OrdinalIgnoreCase) && part.ContentDisposition != null)
			{
				parameters = part.ContentDisposition.Parameters;
			}

			int slash = type.IndexOf('/');
			switch (arguments.MimeOption)
			{
				case "type":
					values.Add(slash == -1 ? type : type.Substring(0, slash));
					break;
				case "subtype":
					if (slash != -1)
						values.Add(type.Substring(slash + 1));
					break;
				case "contenttype":
					values.Add(type);
					break;
				case "param":
					if (parameters != null)
					{
						foreach (string name in arguments.Parameters)
						{
							if (parameters[name] != null)
								values.Add(parameters[name]);
						}
					}
					break;
			}
		}

		/// <summary>
		/// The addresses of the header fields, whole or their local part or domain.
		/// </summary>
		private List<string> GetAddressValues(TestArguments arguments, string[] headers)
		{
			List<string> values = new List<string>();
			foreach (string header in headers)
			{
				foreach (MailClient.Mail.MailAddress address in MailAddressCollection.FromEncodedString(this.mail.Headers[header]))
				{
					string value = address.Address ?? String.Empty;
					int at = value.LastIndexOf('@');
					if (arguments.AddressPart == "localpart")
						value = at == -1 ? value : value.Substring(0, at);
					else if (arguments.AddressPart == "domain")
						value = at == -1 ? String.Empty : value.Substring(at + 1);
					values.Add(value);
				}
			}
			return values;
		}

		/// <summary>
		/// The body as ":text" (the decoded text parts, the default), ":content" (the decoded
		/// parts of the given types) or ":raw" (the undecoded body) gives it.
		/// </summary>
		private List<string> GetBodyValues(TestArguments arguments)
		{
			List<string> values = new List<string>();
			if (arguments.BodyTransform == "raw")
			{
				values.Add(ReadText(this.mail.MimeStructure.EncodedStream, null));
				return values;
			}

			string[] types = arguments.BodyTransform == "content" ? arguments.ContentTypes : new string[] { "text" };
			List<IMimePart> parts = new List<IMimePart>();
			CollectParts(this.mail.MimeStructure, parts);
			foreach (IMimePart part in parts)
			{
				// The parts of a multipart are taken one by one, not the multipart itself.
				if (part.Subparts.Count > 0)
					continue;
				foreach (string type in types)
				{
					string partType = type.IndexOf('/') == -1 ? part.ContentType.Type : part.ContentType.MediaType;
					if (type.Length == 0 || String.Equals(type, partType, StringComparison.OrdinalIgnoreCase))
					{
						values.Add(ReadText(part.ContentStream, part.ContentType.CharSet));
						break;
					}
				}
			}
			return values;
		}

		private static string ReadText(Stream stream, string charset)
		{
			MemoryStream buffer = new MemoryStream();
			if (stream != null)
				stream.CopyTo(buffer);
			byte[] content = buffer.ToArray();
			return CharsetEncoding.GetEncoding(charset, content).GetString(content);
		}

		#endregion
	}
}
