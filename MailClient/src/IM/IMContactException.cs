/*
 * Exception that carries only a caller-supplied message, passed to the base Exception.
 */
using System;

namespace MailClient.IM
{
    public class IMContactException : Exception
    {
        public IMContactException(String message)
            : base(message)
        { }
    }
}
