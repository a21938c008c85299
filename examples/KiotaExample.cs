using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Google.Apis.Kiota.Gmail;
using Google.Apis.Kiota.Gmail.Models;
using Microsoft.Kiota.Abstractions.Authentication;
using Microsoft.Kiota.Http.HttpClientLibrary;

namespace Examples
{
    /// <summary>
    /// Google.Apis.Kiota.Gmail: creates a server filter (as the rule wizard builds one) and lists the
    /// filters, through the Kiota request adapter, against a listener on 127.0.0.1 that this example
    /// starts itself and that keeps the filters in memory.
    /// </summary>
    internal static class KiotaExample
    {
        public static void Run()
        {
            HttpListener listener = StartLoopbackListener(out string url);
            List<string> stored = new List<string>();
            Task.Run(() => Serve(listener, stored));

            // On net48 the adapter would default to WinHttpHandler, which Mono lacks.
            HttpClientRequestAdapter adapter = new HttpClientRequestAdapter(new AnonymousAuthenticationProvider(), httpClient: KiotaClientFactory.Create(new HttpClientHandler()));
            adapter.BaseUrl = url;
            GmailApiClient client = new GmailApiClient(adapter);
            var filters = client.Gmail.V1.Users["me"].Settings.Filters;

            Filter filter = new Filter
            {
                Criteria = new FilterCriteria { From = "news@example.org" },
                Action = new FilterAction { RemoveLabelIds = new List<string> { "UNREAD" } }
            };
            Filter created = filters.PostAsync(filter).GetAwaiter().GetResult();
            Console.WriteLine("created filter " + created.Id + " for mail from " + created.Criteria.From);
            foreach (Filter each in filters.GetAsync().GetAwaiter().GetResult().Filter)
            {
                Console.WriteLine("listed filter " + each.Id + ": remove labels " + string.Join(",", each.Action.RemoveLabelIds));
            }
            listener.Stop();
        }

        /// <summary>
        /// A listener on a free port of 127.0.0.1, at the url given back.
        /// </summary>
        internal static HttpListener StartLoopbackListener(out string url)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(url + "/");
            listener.Start();
            return listener;
        }

        private static async Task Serve(HttpListener listener, List<string> stored)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                string answer;
                if (context.Request.HttpMethod == "POST")
                {
                    // Stores the posted filter under a new id and answers with it, as the service does.
                    string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    answer = "{\"id\":\"f" + (stored.Count + 1) + "\"," + body.TrimStart().Substring(1);
                    stored.Add(answer);
                }
                else
                {
                    answer = "{\"filter\":[" + string.Join(",", stored) + "]}";
                }
                byte[] data = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = data.Length;
                context.Response.OutputStream.Write(data, 0, data.Length);
                context.Response.Close();
            }
        }
    }
}
