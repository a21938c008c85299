/*
 * Holds a text condition for a query, made of a match string, a collation name and a negate flag.
 * The constructor sets all three as given, without checks, and plain properties can change them
 * later.
 */
using MailClient.Storage.Query;

namespace MailClient.CalDav.QueryObjects
{
    public class TextQuery : QueryCondition
    {
        private string match;
        private string collation;
        private bool negate;

        public string Collation
        {
            get { return collation; }
            set { collation = value; }
        }

        public string Match
        {
            get { return match; }
            set { match = value; }
        }

        public bool Negate
        {
            get { return negate; }
            set { negate = value; }
        }

        /// <summary>
        /// Stores the arguments unchanged, so null values are kept as null.
        /// </summary>
        public TextQuery(string match, string collation, bool negate)
        {
            this.match = match;
            this.collation = collation;
            this.negate = negate;
        }
    }
}
