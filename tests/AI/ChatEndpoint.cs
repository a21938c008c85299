using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace MailClient.Tests.AI
{
    /// <summary>
    /// Stand-in for an OpenAI-style chat endpoint on 127.0.0.1: it answers POST /v1/chat/completions
    /// with the number of messages it was sent and the text of the last one, refuses a request
    /// without the expected API key, and fails the first <see cref="FailuresToGive"/> requests with
    /// HTTP 503.
    /// </summary>
    internal sealed class ChatEndpoint : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string apiKey;
        private int failuresToGive;

        public ChatEndpoint(string apiKey)
        {
            this.apiKey = apiKey;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/v1";
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            Task.Run(Serve);
        }

        public string Url { get; }

        public int FailuresToGive
        {
            set { failuresToGive = value; }
        }

        private async Task Serve()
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
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();

            int status = 200;
            string reply;
            if (context.Request.Headers["Authorization"] != "Bearer " + apiKey)
            {
                status = 401;
                reply = "{\"error\":{\"message\":\"Incorrect API key\",\"type\":\"invalid_request_error\"}}";
            }
            else if (Interlocked.Decrement(ref failuresToGive) >= 0)
            {
                status = 503;
                reply = "{\"error\":{\"message\":\"overloaded\",\"type\":\"server_error\"}}";
            }
            else
            {
                JsonElement request = JsonDocument.Parse(body).RootElement;
                JsonElement[] messages = request.GetProperty("messages").EnumerateArray().ToArray();
                string answer = messages.Length + " messages; you asked: " + FirstText(messages.Last().GetProperty("content"));
                reply = "{\"id\":\"chatcmpl-" + Guid.NewGuid().ToString("N") + "\",\"object\":\"chat.completion\",\"created\":1700000000,\"model\":" +
                    JsonSerializer.Serialize(request.GetProperty("model").GetString()) +
                    ",\"choices\":[{\"index\":0,\"message\":{\"role\":\"assistant\",\"content\":" + JsonSerializer.Serialize(answer) +
                    "},\"finish_reason\":\"stop\"}],\"usage\":{\"prompt_tokens\":" + body.Length / 4 + ",\"completion_tokens\":" + answer.Length / 4 + ",\"total_tokens\":" + (body.Length + answer.Length) / 4 + "}}";
            }

            byte[] bytes = Encoding.UTF8.GetBytes(reply);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static string FirstText(JsonElement content)
        {
            if (content.ValueKind == JsonValueKind.String)
                return content.GetString();
            return content.EnumerateArray().First(part => part.GetProperty("type").GetString() == "text").GetProperty("text").GetString();
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
