/*
 * Holds one Sieve token as a kind from TokenType plus its string value; both are public, writable
 * fields that the constructor sets together.
 */
using System;

namespace MailClient.Filters.Sieve
{
    public class SieveToken
    {
        public enum TokenType
        {
            Identifier,
            Tag,
            Number,
            QuotedString,
            MultiLineString,
            Separator,
            EndOfFile
        }

        public TokenType Type;
        public string Value;

        public SieveToken(TokenType type, string value)
        {
            Type = type;
            Value = value;
        }
    }
}
