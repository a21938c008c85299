/*
 * Protocol command contract: a target URI, executing an HTTP request, and wrapping the reply.
 */
using System;
using System.Net;

namespace MailClient.CalDav.ProtocolCommands
{
    internal interface ICommand
    {
        Uri Uri { get; }

        HttpWebResponse Execute(HttpWebRequest request);

        IResponse CreateResponse(HttpWebResponse response);
    }
}
