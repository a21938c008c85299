/*
 * Runs an HttpListener on a free loopback port and serves it from a background loop. For each
 * request it records the method, path-and-query and body, then replies with the next status and
 * JSON queued by Answer, or with 204 and an empty body when nothing is queued. Adapter builds
 * Kiota request adapters aimed at this address. The answers queue also serves as the lock for the
 * recorded lists, because the serving loop fills them while tests read them. Dispose stops the
 * listener, which makes the pending accept throw and ends the loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Kiota.Abstractions.Authentication;
using Microsoft.Kiota.Http.HttpClientLibrary;
using Microsoft.Kiota.Serialization.Json;

namespace MailClient.Tests.Kiota
{
    /// <summary>
    /// A small HTTP listener on 127.0.0.1 that records each request and answers with the status and
    /// JSON body queued for it. It stands in for the Google hosts in the Kiota tests.
    /// </summary>
    internal sealed class LoopbackServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Answers are used first in, first out, one per request, whatever that request is.
        /// </summary>
        private readonly Queue<Tuple<int, string>> answers = new Queue<Tuple<int, string>>();

        /// <summary>
        /// Each entry has the form "GET /files/f1/approvals?alt=json&amp;pageSize=1".
        /// </summary>
        public readonly List<string> Requests = new List<string>();

        public readonly List<string> Bodies = new List<string>();

        public string Url { get; }

        public LoopbackServer()
        {
            // Binding port 0 lets the system choose a free port. The probe is stopped at once so
            // that HttpListener can bind the same port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port;
            // HttpListener requires each prefix to end with a slash.
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            // The serving loop runs on the thread pool and is never awaited. Requests sent before
            // it first accepts wait in the listener's queue.
            Task.Run(Serve);
        }

        /// <summary>
        /// The answer must be queued before the request it is meant for arrives; otherwise that
        /// request gets the 204 default and this answer moves on to the next request.
        /// </summary>
        public void Answer(int status, string json)
        {
            lock (answers)
            {
                answers.Enqueue(Tuple.Create(status, json));
            }
        }

        /// <summary>An adapter of the real HttpClientRequestAdapter whose base address is this listener.</summary>
        public HttpClientRequestAdapter Adapter(bool withJsonFactories = true)
        {
            // On net48 the adapter's default handler is WinHttpHandler, which Mono lacks, so the
            // Kiota handler chain is built over the managed HttpClientHandler.
            return new HttpClientRequestAdapter(new AnonymousAuthenticationProvider(),
                withJsonFactories ? new JsonParseNodeFactory() : null,
                withJsonFactories ? new JsonSerializationWriterFactory() : null,
                KiotaClientFactory.Create(new HttpClientHandler()))
            {
                // Url has no trailing slash, so builder paths such as /files/f1 are appended to it
                // directly.
                BaseUrl = Url
            };
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // GetContextAsync throws once Dispose stops the listener, and returning then
                    // ends the loop without an unobserved fault.
                    return;
                }
                // The body is read in full before the reply is written. GET and DELETE requests
                // are recorded with an empty body.
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    string body = reader.ReadToEnd();
                    lock (answers)
                    {
                        Requests.Add(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery);
                        Bodies.Add(body);
                    }
                }
                Tuple<int, string> answer;
                lock (answers)
                {
                    // With nothing queued, the reply is 204 with no content, which lets a call
                    // such as DeleteAsync finish without a queued answer.
                    answer = answers.Count > 0 ? answers.Dequeue() : Tuple.Create(204, "");
                }
                context.Response.StatusCode = answer.Item1;
                byte[] data = Encoding.UTF8.GetBytes(answer.Item2);
                // Content-Type is set only when there is a body, so an empty reply carries no JSON
                // media type.
                if (data.Length > 0)
                {
                    context.Response.ContentType = "application/json";
                }
                context.Response.ContentLength64 = data.Length;
                context.Response.OutputStream.Write(data, 0, data.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            // Stop makes the pending GetContextAsync fail, and Close releases the listener's
            // resources.
            listener.Stop();
            listener.Close();
        }
    }
}
