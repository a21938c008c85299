// Part of the small working replacement for the jabber-net XMPP library: the delegate types and
// exceptions of its bedrock and stringprep layers that the program uses.
using System;

namespace bedrock
{
    /// <summary>An event with no data beyond its sender.</summary>
    public delegate void ObjectHandler(object sender);

    /// <summary>An error of a connection.</summary>
    public delegate void ExceptionHandler(object sender, Exception ex);

    /// <summary>Text read from or written to the wire.</summary>
    public delegate void TextHandler(object sender, string txt);
}

namespace bedrock.net
{
    /// <summary>
    /// The server could not be reached (name look-up or TCP connection failed).
    /// </summary>
    public class AsyncSocketConnectionException : Exception
    {
        public AsyncSocketConnectionException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}

namespace stringprep.steps
{
    /// <summary>
    /// A part of an address holds a character that its profile forbids.
    /// </summary>
    public class ProhibitedCharacterException : Exception
    {
        public ProhibitedCharacterException(string profile, char c)
            : base(string.Format("Character U+{0:X4} is not allowed in {1}", (int)c, profile))
        {
        }
    }
}
