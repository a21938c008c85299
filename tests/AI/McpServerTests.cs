/*
 * Runs the program's MCP server and checks it through its JSON-RPC interface. The server is
 * reached in two ways: as a child process on standard input and output with DISPLAY removed, and
 * in-process through McpServerHost.RunSessionAsync over a loopback TCP pair. Each test first fills
 * or prepares a fresh profile inside ProfileDomain.Run. The nested Client writes one request per
 * line and skips every line until the answer with its own id arrives. Each session starts with the
 * same handshake: initialize, then the initialized notification, before tools are listed or
 * called.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using MailClient.Mail;
using MailClient.MCP;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Mail;
using MailClient.Tests.Storage;
using Xunit;

namespace MailClient.Tests.AI
{
    public class McpServerTests
    {
        /// <summary>
        /// A minimal plain-text message, with headers ending at the empty line; its Subject is the
        /// word the search test looks for.
        /// </summary>
        private const string Message =
            "From: Alice <alice@example.org>\r\n" +
            "To: Bob <bob@example.org>\r\n" +
            "Subject: Quarterly figures\r\n" +
            "Date: Tue, 1 Jun 2021 10:00:00 +0000\r\n" +
            "Content-Type: text/plain; charset=utf-8\r\n" +
            "\r\n" +
            "The turnover rose.\r\n";

        [Fact]
        public void ProgramServesMcpOnStandardIOWithoutADisplayListsFoldersAndSearchesTheStore()
        {
            // The message is stored in a separate domain run first, so the child process opens a
            // profile that already holds one Inbox message.
            string profile = ProfileDomain.NewProfile();
            ProfileDomain.Run(profile, StoreMessage);

            // xunit runs a shadow copy of the assemblies; the program is started from its build folder.
            var start = new ProcessStartInfo("mono", "\"" + new Uri(typeof(Program).Assembly.CodeBase).LocalPath + "\" --mcp --profile \"" + profile + "\"")
            {
                // Redirecting the standard streams requires UseShellExecute to be false; standard
                // error is kept apart so it can be reported if the program dies.
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // An MCP client starts the server as a child, often where no display is.
            start.EnvironmentVariables.Remove("DISPLAY");
            using (Process program = Process.Start(start))
            {
                try
                {
                    // Requests go to the child's standard input and answers come back on its
                    // standard output.
                    var client = new Client(program.StandardInput.BaseStream, program.StandardOutput.BaseStream);
                    JsonElement init = client.Call("initialize", "{\"protocolVersion\":\"2025-06-18\",\"capabilities\":{},\"clientInfo\":{\"name\":\"test\",\"version\":\"1\"}}");
                    // The initialize result must advertise a tools capability; its contents are
                    // not checked.
                    Assert.True(init.GetProperty("capabilities").TryGetProperty("tools", out _));
                    // This is a notification without an id, so nothing is awaited.
                    client.Notify("notifications/initialized");

                    // ToolNames sorts the names, so this expected array is in alphabetical order.
                    Assert.Equal(new[] { "list_email_folders", "search_emails" }, client.ToolNames());

                    JsonElement folders = client.Call("tools/call", "{\"name\":\"list_email_folders\",\"arguments\":{}}");
                    // The folder list is returned as text in the first content item, with folders
                    // given as paths such as /Inbox.
                    Assert.Contains("/Inbox", folders.GetProperty("content")[0].GetProperty("text").GetString());

                    JsonElement result = client.Call("tools/call", "{\"name\":\"search_emails\",\"arguments\":{\"query\":\"Quarterly\"}}");
                    // The test passes whether isError is missing or present and false.
                    Assert.False(result.TryGetProperty("isError", out JsonElement isError) && isError.GetBoolean());
                    string text = result.GetProperty("content")[0].GetProperty("text").GetString();
                    Assert.Contains("Quarterly figures", text);
                    Assert.Contains("/Inbox", text);

                    // The server ends with its client's input.
                    program.StandardInput.Close();
                    // Closing stdin must make the server exit within 30 seconds, or the assertion
                    // fails.
                    Assert.True(program.WaitForExit(30000));
                }
                catch (Exception e) when (program.WaitForExit(1000))
                {
                    // The when filter waits up to a second before unwinding. The failure is
                    // wrapped with standard error only if the program has exited, so a crash shows
                    // its output; otherwise the original exception propagates.
                    throw new Exception("the program ended: " + program.StandardError.ReadToEnd(), e);
                }
                finally
                {
                    // Kills a child that is still running after a failure, so no server outlives
                    // the test.
                    if (!program.HasExited)
                        program.Kill();
                }
            }
        }

        [Fact]
        public void DisabledToolIsNotOfferedAndToolErrorsNameToolsInSnakeCase()
        {
            // The in-process tests need no stored mail, only a fresh profile in their own domain.
            ProfileDomain.Run(ProfileDomain.NewProfile(), DisabledAndError);
        }

        [Fact]
        public void ParameterDescriptionsNameToolsInSnakeCaseAndACallSaysWhatItLacks()
        {
            ProfileDomain.Run(ProfileDomain.NewProfile(), DescriptionsAndMissingArgument);
        }

        private static void StoreMessage()
        {
            Folder inbox = Local.Root.CreateFolder(new Folder(FolderType.Mail, "Inbox"));
            // The message is parsed from its ASCII bytes and added to a new Inbox under the local
            // root.
            inbox.MailItems.Add(new MailItem(new MailParser(new MemoryStream(Encoding.ASCII.GetBytes(Message)))));
        }

        private static void DisabledAndError()
        {
            // The setting key is McpToolEnabled_ followed by the snake_case tool name. It is set
            // before the session is created.
            MailClient.Settings.Settings.Instance.SetBoolValue("McpToolEnabled_list_email_folders", false);

            using (var connection = new Connection())
            {
                Client client = connection.Client;
                client.Call("initialize", "{\"protocolVersion\":\"2025-06-18\",\"capabilities\":{},\"clientInfo\":{\"name\":\"test\",\"version\":\"1\"}}");
                client.Notify("notifications/initialized");
                Assert.Equal(new[] { "search_emails" }, client.ToolNames());

                // An unknown folderId makes the call fail, and its error text must point to
                // list_email_folders by its snake_case name, even though that tool is disabled
                // here.
                JsonElement result = client.Call("tools/call", "{\"name\":\"search_emails\",\"arguments\":{\"query\":\"x\",\"folderId\":\"nowhere\"}}");
                Assert.True(result.GetProperty("isError").GetBoolean());
                string text = result.GetProperty("content")[0].GetProperty("text").GetString();
                Assert.Contains("list_email_folders", text);
                Assert.DoesNotContain("ListEmailFolders", text);
            }
        }

        private static void DescriptionsAndMissingArgument()
        {
            using (var connection = new Connection())
            {
                Client client = connection.Client;
                client.Call("initialize", "{\"protocolVersion\":\"2025-06-18\",\"capabilities\":{},\"clientInfo\":{\"name\":\"test\",\"version\":\"1\"}}");
                client.Notify("notifications/initialized");
                // Single throws if search_emails is missing or listed twice.
                JsonElement search = client.Call("tools/list").GetProperty("tools").EnumerateArray().Single(t => t.GetProperty("name").GetString() == "search_emails");
                Assert.Contains("list_email_folders", search.GetProperty("inputSchema").GetProperty("properties").GetProperty("folderId").GetProperty("description").GetString());

                // Empty arguments leave out the required query, and the error text must name it in
                // single quotes.
                JsonElement result = client.Call("tools/call", "{\"name\":\"search_emails\",\"arguments\":{}}");
                Assert.True(result.GetProperty("isError").GetBoolean());
                Assert.Contains("'query'", result.GetProperty("content")[0].GetProperty("text").GetString());
            }
        }

        /// <summary>
        /// A JSON-RPC client of the server, one message a line.
        /// </summary>
        private sealed class Client
        {
            private readonly StreamReader reader;
            private readonly StreamWriter writer;
            /// <summary>
            /// Request ids start at 1 and grow by one per Call, so each answer can be matched to
            /// its request.
            /// </summary>
            private int lastId;

            public Client(Stream toServer, Stream fromServer)
            {
                reader = new StreamReader(fromServer, new UTF8Encoding(false));
                // UTF-8 without a byte order mark keeps the first line pure JSON. AutoFlush sends
                // each request at once; without it a request could sit in the buffer while Call
                // waits for its answer.
                writer = new StreamWriter(toServer, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
            }

            public JsonElement Call(string method, string parameters = null)
            {
                int id = ++lastId;
                // The parameters string is inserted as raw JSON, so callers must pass valid JSON.
                writer.WriteLine("{\"jsonrpc\":\"2.0\",\"id\":" + id + ",\"method\":\"" + method + "\"" + (parameters == null ? "" : ",\"params\":" + parameters) + "}");
                // Lines that are not the answer, such as notifications or messages with another
                // id, are read and dropped.
                while (true)
                {
                    Task<string> line = reader.ReadLineAsync();
                    // Each line read is bounded at 60 seconds, and a timeout names the method that
                    // got no answer.
                    Assert.True(line.Wait(60000), "no answer to " + method);
                    // A null line means the server closed its output.
                    Assert.NotNull(line.Result);
                    JsonElement message = JsonDocument.Parse(line.Result).RootElement;
                    if (message.TryGetProperty("id", out JsonElement answerId) && answerId.GetInt32() == id)
                        return message.GetProperty("result");
                }
            }

            public void Notify(string method)
            {
                // Without an id the server sends no answer, so nothing is read.
                writer.WriteLine("{\"jsonrpc\":\"2.0\",\"method\":\"" + method + "\"}");
            }

            public string[] ToolNames()
            {
                // Sorting makes comparisons independent of the order the server lists its tools.
                return Call("tools/list").GetProperty("tools").EnumerateArray().Select(t => t.GetProperty("name").GetString()).OrderBy(n => n).ToArray();
            }
        }

        /// <summary>
        /// The server of this domain's profile, served in-process over a loopback socket.
        /// </summary>
        private sealed class Connection : System.IDisposable
        {
            /// <summary>
            /// Port 0 lets the system choose a free loopback port, read back after Start.
            /// </summary>
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            private readonly TcpClient tcp = new TcpClient();
            private readonly CancellationTokenSource stop = new CancellationTokenSource();
            private readonly Task server;

            public Connection()
            {
                listener.Start();
                Task<TcpClient> accepted = listener.AcceptTcpClientAsync();
                // The accept is pending before Connect, so the connection completes, and Result
                // then blocks until it is accepted.
                tcp.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
                NetworkStream serverStream = accepted.Result.GetStream();
                // The session runs on the thread pool and uses the same network stream for input
                // and output.
                server = Task.Run(() => McpServerHost.RunSessionAsync(serverStream, serverStream, stop.Token));
                Client = new Client(tcp.GetStream(), tcp.GetStream());
            }

            public Client Client { get; }

            public void Dispose()
            {
                // Cancel first, then close the client socket so the session's read ends. Wait up
                // to ten seconds for the session task, and stop the listener last.
                stop.Cancel();
                tcp.Close();
                server.Wait(10000);
                listener.Stop();
            }
        }
    }
}
