/*
 * Reads typed values from a shared SieveTokenizer and skips over Sieve tests, blocks and
 * semicolons without interpreting them. Each Read method consumes tokens and returns a value only
 * when the token kind matches; on a mismatch it throws a SieveException that carries the
 * tokenizer's script. IsNextTokenTaggedParameter and the argument loop in SkipTest use PeekToken,
 * so they can look ahead without consuming. Because every method advances the same tokenizer,
 * callers must call them in the order the script's grammar lays the tokens out.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SieveResources = MailClient.Resources.Filters.Sieve;

namespace MailClient.Filters.Sieve
{
    class SieveLexerHelper
    {
        /// <summary>
        /// The one tokenizer that every method reads from; each call moves its position forward.
        /// </summary>
        private SieveTokenizer tokenizer;

        public SieveLexerHelper(SieveTokenizer tokenizer)
        {
            this.tokenizer = tokenizer;
        }

        /// <summary>
        /// Accepts either a quoted or a multi-line string token and returns its value. Any other
        /// token is still consumed before the exception is thrown.
        /// </summary>
        public string ReadString()
        {
            SieveToken token = tokenizer.ReadToken();
            switch (token.Type)
            {
                case SieveToken.TokenType.MultiLineString:
                case SieveToken.TokenType.QuotedString:
                    return token.Value;
            }

            throw new SieveException(tokenizer.script, String.Format(SieveResources.ExpectedStringTokenBut, token.Type));
        }

        /// <summary>
        /// Accepts a bare string, which becomes a one-element array, or a bracketed list. For
        /// example, tokens [ "a" , "b" ] yield {"a","b"}. An empty list "[]" throws, because the
        /// first token after "[" must be a string.
        /// </summary>
        public string[] ReadStringList()
        {
            SieveToken token = tokenizer.ReadToken();
            switch (token.Type)
            {
                case SieveToken.TokenType.MultiLineString:
                case SieveToken.TokenType.QuotedString:
                    return new string[]{token.Value};
            }

            if (token.Type != SieveToken.TokenType.Separator || token.Value != "[")
                throw new SieveException(tokenizer.script, String.Format(SieveResources.ExpectedStringListToken, token.Type));

            List<string> values = new List<string>();
            do
            {
                // Each pass reads one string and then one separator. The loop ends only when that
                // separator is "]".
                token = tokenizer.ReadToken();
                if (token.Type != SieveToken.TokenType.MultiLineString &&
                    token.Type != SieveToken.TokenType.QuotedString)
                    throw new SieveException(tokenizer.script, SieveResources.UnexpectedTokenInString);

                values.Add(token.Value);

                token = tokenizer.ReadToken();
                if (token.Type != SieveToken.TokenType.Separator ||
                    (token.Value != "," && token.Value != "]"))
                        throw new SieveException(tokenizer.script, SieveResources.UnexpectedTokenInString2);

            } while (token.Value != "]");

            return values.ToArray();
        }

        /// <summary>
        /// Returns the value of an Identifier token; any other token kind throws.
        /// </summary>
        public string ReadIdentifier()
        {
            SieveToken token = tokenizer.ReadToken();
            if (token.Type == SieveToken.TokenType.Identifier)
                return token.Value;

            throw new SieveException(tokenizer.script, String.Format(SieveResources.ExpectedIdentifierToken, token.Type));
        }

        #region Skippping

        /// <summary>
        /// Consumes one test: its identifier, its arguments, and any nested test or test list. The
        /// token that ends the arguments is only peeked, so a following "{" or ";" stays unread for
        /// SkipBlock or SkipSemicolon. For example, header :is "Subject" "x" { reads the
        /// identifier, the tag and two strings, then peeks "{" and stops.
        /// </summary>
        public void SkipTest()
        {
            ReadIdentifier();

            while (true)
            {
                // Numbers, strings and tags are plain arguments, so they are read and the loop
                // goes on to the next token.
                SieveToken token = tokenizer.PeekToken();
                switch (token.Type)
                {
                    case SieveToken.TokenType.Number:
                    case SieveToken.TokenType.QuotedString:
                    case SieveToken.TokenType.MultiLineString:
                    case SieveToken.TokenType.Tag:
                        tokenizer.ReadToken();
                        continue;
                }

                // A "[" string list is consumed and the loop continues. A "(" test list, or a
                // single nested identifier test, is skipped recursively and then ends the test.
                // Any other separator ends the test without being consumed.
                switch (token.Type)
                {
                    case SieveToken.TokenType.Separator:
                        switch (token.Value)
                        {
                            // Same grammar as ReadStringList, but the values are thrown away; an
                            // empty list throws here too.
                            case "[":
                                tokenizer.ReadToken();
                                do
                                {
                                    token = tokenizer.ReadToken();
                                    if (token.Type != SieveToken.TokenType.MultiLineString &&
                                        token.Type != SieveToken.TokenType.QuotedString)
                                        throw new SieveException(tokenizer.script, SieveResources.UnexpectedTokenInString3);

                                    token = tokenizer.ReadToken();
                                    if (token.Type != SieveToken.TokenType.Separator ||
                                       (token.Value != "," && token.Value != "]"))
                                        throw new SieveException(tokenizer.script, SieveResources.UnexpectedTokenInString4);

                                } while (token.Value != "]");
                                continue;
                            // Skips each comma-separated test recursively; the closing ")" ends
                            // this test.
                            case "(":
                                tokenizer.ReadToken();
                                do
                                {
                                    SkipTest();

                                    token = tokenizer.ReadToken();
                                    if (token.Type != SieveToken.TokenType.Separator ||
                                        (token.Value != "," && token.Value != ")"))
                                        throw new SieveException(tokenizer.script, SieveResources.UnexpectedTokenInTest);

                                } while (token.Value != ")");
                                break;
                        }
                        break;
                    // A nested test, such as the one that follows a not-style identifier, is
                    // skipped by recursion.
                    case SieveToken.TokenType.Identifier:
                        SkipTest();
                        break;
                }
                // Reached by every path that does not continue, so the loop stops after one
                // non-argument token.
                break;
            }
        /*

        test_list:    "(" test *("," test) ")"
        test =        identifier arguments
                        (block / ";")
         */
        }

        /// <summary>
        /// Requires "{" and then reads tokens until the nesting depth returns to zero. For example,
        /// { a { b } } goes 1, 2, 1, 0. Only Separator tokens change the depth, so braces inside
        /// string tokens are not counted.
        /// </summary>
        public void SkipBlock()
        {
            int blockLevel = 1;
            SieveToken token = tokenizer.ReadToken();
            if (token.Type != SieveToken.TokenType.Separator || token.Value != "{")
                throw new SieveException(tokenizer.script, String.Format(SieveResources.ExpectedBlockStartToken, token.Type));

            do
            {
                token = tokenizer.ReadToken();
                if (token.Type == SieveToken.TokenType.Separator)
                    if (token.Value == "{")
                        blockLevel++;
                    else if (token.Value == "}")
                        blockLevel--;
            }
            while (blockLevel > 0);
        }

        /// <summary>
        /// Consumes exactly one token, which must be the ";" separator.
        /// </summary>
        public void SkipSemicolon()
        {
            SieveToken token = tokenizer.ReadToken();
            if (token.Type != SieveToken.TokenType.Separator || token.Value != ";")
                throw new SieveException(tokenizer.script, String.Format(SieveResources.ExpectedSemicolonToken, token.Type));
        }

        #endregion

        #region Tags

        /// <summary>
        /// Peeks only, so the tag is still there for ReadTaggedParameter.
        /// </summary>
        public bool IsNextTokenTaggedParameter()
        {
            SieveToken token = tokenizer.PeekToken();
            return token.Type == SieveToken.TokenType.Tag;
        }

        /// <summary>
        /// Consumes one token and returns its value if it is a Tag; otherwise it throws.
        /// </summary>
        public string ReadTaggedParameter()
        {
            SieveToken token = tokenizer.ReadToken();
            if (token.Type == SieveToken.TokenType.Tag)
                return token.Value;

            throw new SieveException(tokenizer.script, String.Format(SieveResources.ExpectedTagTokenButGot, token.Type));
        }

        #endregion

        /// <summary>
        /// Parses the number with the invariant culture. Convert.ToUInt32 throws OverflowException
        /// for values above 4294967295.
        /// </summary>
        public uint ReadNumber()
        {
            SieveToken token = tokenizer.ReadToken();
            if (token.Type == SieveToken.TokenType.Number)
                return Convert.ToUInt32(token.Value, CultureInfo.InvariantCulture);

            throw new SieveException(tokenizer.script, String.Format(SieveResources.ExpectedTagTokenButGot2, token.Type));
        }
    }
}
