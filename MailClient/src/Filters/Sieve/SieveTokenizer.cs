/*
 * Splits Sieve script text into tokens: tags, quoted and multi-line strings, numbers with size
 * suffixes, identifiers and single-character separators. Small character helpers wrap one
 * TextReader, built from either a stream or a string. ParseToken first calls SkipWhitespace to
 * drop blanks and comments, then classifies the next character. ReadToken and PeekToken share a
 * one-token cache, so a parser can look ahead without consuming. Errors raise SieveException
 * carrying the script text, which is null when the stream constructor was used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MailClient.Utils;

namespace MailClient.Filters.Sieve
{
	public sealed class SieveTokenizer
	{
		private TextReader reader = null;
		private SieveToken currentToken = null;
		/// <summary>
		/// One-character buffer reused by SkipChar and ReadChar, so single reads allocate nothing.
		/// </summary>
		private readonly char[] temporaryBuffer = new char[1];
		internal string script;

		public SieveTokenizer(Stream stream)
		{
			this.reader = new StreamReader(stream);
			this.currentToken = null;
		}

		public SieveTokenizer(string script)
		{
			this.script = script;
			this.reader = new StringReader(script);
			this.currentToken = null;
		}

		private int PeekChar()
		{
			return this.reader.Peek();
		}

		private void SkipChar()
		{
			this.reader.Read(temporaryBuffer, 0, 1);
		}

		/// <summary>
		/// Returns -1 once the reader yields no characters, the end marker tested by the callers
		/// below.
		/// </summary>
		private int ReadChar()
		{
			if (this.reader.Read(temporaryBuffer, 0, 1) == 0)
			{
				return -1;
			}
			return temporaryBuffer[0];
		}

		private string ReadLine()
		{
			return this.reader.ReadLine();
		}

		/// <summary>
		/// With includeCrlf false only spaces and tabs count, so a line break ends the skip.
		/// </summary>
		private bool IsWhitespace(int character, bool includeCrlf)
		{
			if (character == ' ' || character == '\t' || ((character == '\r' || character == '\n') && includeCrlf != false))
				return true;
			return false;
		}

		public void SkipWhitespace(bool skipHashComments, bool skipBracketComments, bool skipCrlf)
		{
			int ch, next;
			bool skipped;

			// Repeats while anything was skipped, so runs such as blank, comment, blank, comment
			// are all consumed in one call.
			do
			{
				skipped = false;
				next = this.PeekChar();
				while (this.IsWhitespace(next, skipCrlf))
				{
					skipped = true;
					this.SkipChar();
					next = this.PeekChar();
				}

				if (next == -1 || (!skipHashComments && !skipBracketComments))
					return;

				if (skipHashComments && next == '#')
				{
					skipped = true;
					this.ReadChar();
					// Reads up to the CR of a CRLF and stops there, leaving the LF to be skipped
					// as whitespace on the next pass; a bare LF does not end the comment.
					do
					{
						ch = this.ReadChar();
						next = this.PeekChar();
						if (ch == '\r' && next == '\n')
							break;
					}
					while (ch != -1 && next != -1);
				}
				// When bracket comments are enabled, as ParseToken always asks, a slash that does
				// not start a comment throws instead of becoming a separator token.
				if (skipBracketComments && next == '/')
				{
					skipped = true;
					this.SkipChar();
					ch = this.ReadChar();
					if (ch != '*')
					{
						throw new SieveException(this.script, MailClient.Resources.Filters.Sieve.InvalidCharacterOrUnexpected);
					}
					do
					{
						ch = this.ReadChar();
						next = this.PeekChar();
						if (ch == '*' && next == '/')
							break;
					} while (ch != -1 && next != -1);
					if (ch == -1 || next == -1)
					{
						throw new SieveException(this.script, MailClient.Resources.Filters.Sieve.UnterminatedMultiline);
					}
					// Consumes the closing slash; the star was already read by the loop.
					this.SkipChar();
				}
			} while (skipped);
		}

		private SieveToken ParseToken()
		{
			StringBuilder builder;
			int ch, next;

			this.SkipWhitespace(true, true, true);

			ch = this.ReadChar();
			if (ch == -1)
				return new SieveToken(SieveToken.TokenType.EndOfFile, null);

			// A tag is a colon, then a letter or underscore, then letters, digits or underscores;
			// ":Is" yields "is".
			if (ch == ':')
			{
				ch = this.ReadChar();
				if (ch != '_' && !Char.IsLetter((char)ch))
				{
					throw new SieveException(this.script, MailClient.Resources.Filters.Sieve.InvalidTagName);
				}
				builder = new StringBuilder();
				builder.Append((char)ch);

				while (true)
				{
					next = this.PeekChar();
					ch = next;
					if (Char.IsLetterOrDigit((char)next) || ch == '_')
					{
						builder.Append((char)ch);
						this.SkipChar();
					}
					else
						break;
				}
				return new SieveToken(SieveToken.TokenType.Tag, builder.ToString().ToLowerInvariant());
			}

			if (ch == '"')
			{
				builder = new StringBuilder();

				while (true)
				{
					ch = this.ReadChar();
					if (ch == -1 || ch == '"')
						break;
					// Only backslash and double quote are escapes: backslash-n stays as a
					// backslash plus n, while backslash-quote gives a quote.
					if (ch != '\\')
					{
						builder.Append((char)ch);
						continue;
					}
					ch = this.ReadChar();
					if (ch == -1)
						break;
					if ((ch != '\\') && (ch != '\"'))
					{
						builder.Append("\\");
					}
					builder.Append((char)ch);
				}
				if (ch == -1)
				{
					throw new SieveException(this.script, MailClient.Resources.Filters.Sieve.UnexpectedEndOfScript);
				}
				return new SieveToken(SieveToken.TokenType.QuotedString, builder.ToString());
			}

			if (Char.IsDigit((char)ch))
			{
				uint value = (uint)(ch - '0');

				next = this.PeekChar();
				while (next != -1 && Char.IsDigit((char)next))
				{
					value *= 10;
					value += (uint)(next - '0');
					this.SkipChar();
					next = this.PeekChar();
				}

				// A suffix scales by powers of two: "2K" gives 2 shifted left by 10, that is 2048,
				// and "1M" gives 1048576.
				switch (next)
				{
					case 'k':
					case 'K':
						value <<= 10;
						this.SkipChar();
						break;

					case 'm':
					case 'M':
						value <<= 20;
						this.SkipChar();
						break;

					case 'g':
					case 'G':
						value <<= 30;
						this.SkipChar();
						break;
				}
				return new SieveToken(SieveToken.TokenType.Number, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
			}

			// Any other character that is not a letter or underscore becomes a one-character
			// separator such as "{" or ";".
			if (ch != '_' && !Char.IsLetter((char)ch))
				return new SieveToken(SieveToken.TokenType.Separator, new string((char)ch, 1));

			builder = new StringBuilder();
			builder.Append((char)ch);
			while (true)
			{
				next = this.PeekChar();
				ch = next;
				if (next != -1 && (Char.IsLetterOrDigit((char)ch) || ch == '_'))
				{
					builder.Append((char)ch);
					this.SkipChar();
				}
				else
					break;
			}
			// "text" followed directly by a colon opens a multi-line string; without the colon it
			// stays an ordinary identifier.
			if (String.Compare(builder.ToString(), "text", StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				if (ch == ':')
				{
					this.SkipChar();
					builder.Remove(0, builder.Length);
					// Skips blanks and a hash comment on the opening line, then ReadLine discards
					// whatever remains of that line.
					this.SkipWhitespace(true, false, false);
					this.ReadLine();
					string str;

					while (true)
					{
						str = this.ReadLine();
						// The body ends at a line holding a single dot; a leading dot on other
						// lines is removed as dot-stuffing, and each line ends with CRLF.
						if (str != null && str != ".")
						{
							if (str.StartsWith("."))
								builder.Append(str.Substring(1)).Append("\r\n");
							else
								builder.Append(str).Append("\r\n");
							continue;
						}
						break;
					}
					// Null means the input ended before the terminating dot line.
					if (str == null)
					{
						throw new SieveException(this.script, MailClient.Resources.Filters.Sieve.UnexpectedEndOfScript2);
					}
					return new SieveToken(SieveToken.TokenType.MultiLineString, builder.ToString());
				}
			}
			return new SieveToken(SieveToken.TokenType.Identifier, builder.ToString().ToLowerInvariant());
		}

		/// <summary>
		/// Returns the cached peeked token if there is one and clears the cache, so the next call
		/// parses afresh.
		/// </summary>
		public SieveToken ReadToken()
		{
			SieveToken token = this.currentToken ?? this.ParseToken();
			this.currentToken = null;
			return token;
		}

		/// <summary>
		/// Repeated calls return the same token until ReadToken consumes it.
		/// </summary>
		public SieveToken PeekToken()
		{
			if (this.currentToken == null)
			{
				this.currentToken = this.ParseToken();
			}
			return this.currentToken;
		}
	}
}
