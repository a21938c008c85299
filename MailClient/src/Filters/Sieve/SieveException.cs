/*
 * Exception for Sieve failures; the script-taking constructors put the script source into the
 * message.
 */
using System.Runtime.Serialization;
using System;

namespace MailClient.Filters.Sieve
{
    [Serializable]
    public class SieveException : Exception
    {
        public SieveException(string str)
            : base(str) { }

        public SieveException(string str, Exception e)
            : base(str, e) { }

        /// <summary>
        /// "bad" with script "stop;" yields "bad(code: ", newline, "stop;", newline, ")".
        /// </summary>
        public SieveException(string script, string str, Exception e)
            : base(str + "(code: \n" + script + "\n)", e) { }

        public SieveException(string script, string str)
            : base(str + "(code: \n" + script + "\n)") { }

        protected SieveException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
