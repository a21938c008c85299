/*
 * Disposable result of a protocol command with a success flag, HTTP status code and message.
 */
using System;
using System.Net;

namespace MailClient.CalDav.ProtocolCommands
{
    internal interface IResponse : IDisposable
    {
        bool Success { get; }
        HttpStatusCode StatusCode { get; }
        string StatusMessage { get; }
    }
}
