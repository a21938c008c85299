using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Google.Apis.Kiota.Drive.Files.Item.ApprovalsStart;
using Google.Apis.Kiota.Drive.Models;
using Microsoft.Kiota.Abstractions.Authentication;
using Microsoft.Kiota.Abstractions.Serialization;
using Microsoft.Kiota.Http.HttpClientLibrary;

namespace Examples
{
    /// <summary>
    /// Asks the reviewers (the arguments after the file id) to approve a Drive file (the first
    /// argument) through the file-approval request builder, against a listener on 127.0.0.1 that
    /// answers as the service does, and reads the approval it answers with.
    /// </summary>
    internal static class DriveExample
    {
        public static void Run(string[] args)
        {
            string fileId = args.Length > 0 ? args[0] : "report-2025";
            List<string> reviewers = args.Length > 1 ? args.Skip(1).ToList() : new List<string> { "bob@example.org" };
            CalendarExample.RegisterJson();

            HttpListener listener = KiotaExample.StartLoopbackListener(out string url);
            Task<string> served = Task.Run(() =>
            {
                HttpListenerContext context = listener.GetContext();
                string request = context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " " + new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                // The new approval, in progress, with each reviewer's response still open.
                byte[] answer = Encoding.UTF8.GetBytes("{\"kind\":\"drive#approval\",\"approvalId\":\"ap1\",\"targetFileId\":\"" + fileId + "\",\"status\":\"IN_PROGRESS\",\"reviewerResponses\":[" +
                    string.Join(",", reviewers.Select(reviewer => "{\"reviewer\":{\"emailAddress\":\"" + reviewer + "\"},\"response\":\"NO_RESPONSE\"}")) + "]}");
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
                return request;
            });

            // On net48 the adapter would default to WinHttpHandler, which Mono lacks.
            HttpClientRequestAdapter adapter = new HttpClientRequestAdapter(new AnonymousAuthenticationProvider(), httpClient: KiotaClientFactory.Create(new HttpClientHandler()));
            adapter.BaseUrl = url;
            ApprovalsStartRequestBuilder start = new ApprovalsStartRequestBuilder(new Dictionary<string, object> { { "fileId", fileId } }, adapter);
            Approval approval = start.PostAsync(new StartApprovalRequest { ReviewerEmails = reviewers, Message = "Please review", LockFile = true }).GetAwaiter().GetResult();
            Console.WriteLine("sent: " + served.Result);
            Console.WriteLine("approval " + approval.ApprovalId + " of " + approval.TargetFileId + ": " + approval.Status);
            foreach (ReviewerResponse response in approval.ReviewerResponses)
                Console.WriteLine("  " + KiotaJsonSerializer.SerializeAsString(response));
            listener.Stop();
        }
    }
}
