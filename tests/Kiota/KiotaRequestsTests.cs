/*
 * Drives the generated Gmail and Drive request builders through a real HttpClientRequestAdapter
 * pointed at a LoopbackServer. The tests check the method and path-and-query each call sends, the
 * JSON bodies, how queued answers are deserialized, and how error responses become exceptions.
 * Each test queues answers with server.Answer before the call that uses them, because the server
 * pops one answer per request in arrival order and replies 204 with no body once the queue is
 * empty. Recorded requests are compared as strings; bodies are compared through KiotaJson.Same, so
 * member order does not matter.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Google.Apis.Kiota.Drive.Files.Item.Approvals;
using Google.Apis.Kiota.Drive.Files.Item.ApprovalsStart;
using Google.Apis.Kiota.Drive.Models;
using Google.Apis.Kiota.Gmail;
using Google.Apis.Kiota.Gmail.Models;
using Google.Apis.Kiota.Models;
using Microsoft.Kiota.Abstractions;
using Xunit;

namespace MailClient.Tests.Kiota
{
    /// <summary>
    /// The Gmail client and the Drive approval builders send their requests through the real
    /// HttpClientRequestAdapter to a listener on 127.0.0.1.
    /// </summary>
    public class KiotaRequestsTests
    {
        /// <summary>
        /// One approval serves as the answer for the list, get and action calls. Its status and
        /// reviewer response are enum wire values that must parse.
        /// </summary>
        private const string ApprovalJson = "{\"approvalId\":\"a1\",\"status\":\"IN_PROGRESS\",\"targetFileId\":\"f1\",\"initiator\":{\"emailAddress\":\"ann@example.org\"}," +
            "\"reviewerResponses\":[{\"reviewer\":{\"emailAddress\":\"bob@example.org\"},\"response\":\"NO_RESPONSE\"}]}";

        /// <summary>
        /// Builds the path-parameter dictionary the Drive builders take. The fileId entry fills the
        /// file segment of the path, which gives paths starting with /files/f1.
        /// </summary>
        private static Dictionary<string, object> File(string fileId)
        {
            return new Dictionary<string, object> { { "fileId", fileId } };
        }

        [Fact]
        public async Task GmailClientCreatesListsAndDeletesFilters()
        {
            using (LoopbackServer server = new LoopbackServer())
            {
                // The adapter gets no JSON factories of its own: the client registers them.
                GmailApiClient client = new GmailApiClient(server.Adapter(withJsonFactories: false));
                // Indexing Users with me puts that segment into the path, as the recorded requests
                // show.
                var filters = client.Gmail.V1.Users["me"].Settings.Filters;

                server.Answer(200, "{\"id\":\"ANe1Bmj\",\"criteria\":{\"from\":\"boss@example.org\"},\"action\":{\"addLabelIds\":[\"STARRED\"]}}");
                // The answer queued just above is what the POST returns, so created.Id comes from
                // the server's JSON rather than from the sent filter.
                Filter created = await filters.PostAsync(new Filter
                {
                    Criteria = new FilterCriteria { From = "boss@example.org", HasAttachment = false },
                    Action = new FilterAction { AddLabelIds = new List<string> { "STARRED" } }
                });
                server.Answer(200, "{\"filter\":[{\"id\":\"ANe1Bmj\"},{\"id\":\"ANe1Bmk\"}]}");
                ListFiltersResponse list = await filters.GetAsync();
                // The DELETE path is built from the id parsed out of the POST answer, so it proves
                // that answer was read. No answer is queued for it, so it receives the 204
                // default.
                await filters[created.Id].DeleteAsync();

                Assert.Equal(new[] { "POST /gmail/v1/users/me/settings/filters", "GET /gmail/v1/users/me/settings/filters", "DELETE /gmail/v1/users/me/settings/filters/ANe1Bmj" }, server.Requests);
                // The sent body must hold hasAttachment false, which shows that a boolean
                // explicitly set to false is written. Properties left unset must not appear,
                // because Same requires the same member set.
                Assert.True(KiotaJson.Same("{\"criteria\":{\"from\":\"boss@example.org\",\"hasAttachment\":false},\"action\":{\"addLabelIds\":[\"STARRED\"]}}", server.Bodies[0]), server.Bodies[0]);
                Assert.Equal(new[] { "ANe1Bmj", "ANe1Bmk" }, list.Filter.Select(f => f.Id));
            }
        }

        [Fact]
        public async Task DriveApprovalsAreListedAndRead()
        {
            using (LoopbackServer server = new LoopbackServer())
            {
                // The builder is made directly from path parameters and an adapter. No client
                // registers JSON factories here, so the default Adapter() call supplies them.
                var approvals = new ApprovalsRequestBuilder(File("f1"), server.Adapter());
                server.Answer(200, "{\"kind\":\"drive#approvalList\",\"items\":[" + ApprovalJson + "],\"nextPageToken\":\"p2\"}");
                // The configuration callback sets query parameters; the enum value must be written
                // in its wire form.
                ApprovalList list = await approvals.GetAsync(c =>
                {
                    c.QueryParameters.PageSize = 1;
                    c.QueryParameters.AltAsGetAltQueryParameterType = GetAltQueryParameterType.Json;
                });
                server.Answer(200, ApprovalJson);
                Approval approval = await approvals["a1"].GetAsync();

                // The expected strings fix the query order and the json wire value. In the second
                // request the indexer puts a1 into the path as one more segment.
                Assert.Equal(new[] { "GET /files/f1/approvals?alt=json&pageSize=1", "GET /files/f1/approvals/a1" }, server.Requests);
                Assert.Equal("p2", list.NextPageToken);
                Assert.Equal(Approval_status.IN_PROGRESS, list.Items.Single().Status);
                Assert.Equal("f1", approval.TargetFileId);
            }
        }

        [Theory]
        [InlineData("start")]
        [InlineData("approve")]
        [InlineData("cancel")]
        [InlineData("comment")]
        [InlineData("decline")]
        [InlineData("reassign")]
        public async Task DriveApprovalActionsPostTheirBodies(string action)
        {
            using (LoopbackServer server = new LoopbackServer())
            {
                IRequestAdapter adapter = server.Adapter();
                var approvals = new ApprovalsRequestBuilder(File("f1"), adapter);
                // Every action is answered with the same approval, so the awaited result always
                // carries id a1.
                server.Answer(200, ApprovalJson);
                Task<Approval> sent;
                // The defaults fit approve, cancel, comment and decline: the approval id followed
                // by a colon and the verb, with only a message in the body. The start case
                // replaces both values, and reassign replaces only the body.
                string path = "/files/f1/approvals/a1:" + action, body = "{\"message\":\"Please look\"}";
                switch (action)
                {
                    case "start":
                        // Start is addressed to the approvals collection rather than to one
                        // approval, so its path has no approval id.
                        path = "/files/f1/approvals:start";
                        body = "{\"reviewerEmails\":[\"bob@example.org\"],\"message\":\"Please look\",\"lockFile\":true}";
                        sent = new ApprovalsStartRequestBuilder(File("f1"), adapter).PostAsync(new StartApprovalRequest { ReviewerEmails = new List<string> { "bob@example.org" }, Message = "Please look", LockFile = true });
                        break;
                    case "approve": sent = approvals.WithApprovalIdApprove("a1").PostAsync(new ApproveApprovalRequest { Message = "Please look" }); break;
                    case "cancel": sent = approvals.WithApprovalIdCancel("a1").PostAsync(new CancelApprovalRequest { Message = "Please look" }); break;
                    case "comment": sent = approvals.WithApprovalIdComment("a1").PostAsync(new CommentApprovalRequest { Message = "Please look" }); break;
                    case "decline": sent = approvals.WithApprovalIdDecline("a1").PostAsync(new DeclineApprovalRequest { Message = "Please look" }); break;
                    default:
                        body = "{\"addReviewers\":[{\"addedReviewerEmail\":\"cy@example.org\"}]}";
                        sent = approvals.WithApprovalIdReassign("a1").PostAsync(new ReassignApprovalRequest { AddReviewers = new List<AddReviewer> { new AddReviewer { AddedReviewerEmail = "cy@example.org" } } });
                        break;
                }
                // Awaiting once after the switch serves all six branches alike.
                Approval approval = await sent;

                // Single also fails if the action sent more than one request.
                Assert.Equal("POST " + path, server.Requests.Single());
                Assert.True(KiotaJson.Same(body, server.Bodies.Single()), server.Bodies.Single());
                Assert.Equal("a1", approval.ApprovalId);
            }
        }

        [Fact]
        public async Task DriveErrorBodyBecomesGoogleApiException()
        {
            using (LoopbackServer server = new LoopbackServer())
            {
                // The answer only has to be queued before the request reaches the server, so it
                // can be set before the builder exists.
                server.Answer(404, "{\"error\":{\"code\":404,\"message\":\"Approval not found: a9.\",\"status\":\"NOT_FOUND\",\"errors\":[{\"reason\":\"notFound\"}]}}");
                var approvals = new ApprovalsRequestBuilder(File("f1"), server.Adapter());
                // ThrowsAsync demands the exact type. The error body's message becomes the
                // exception Message, and its status is parsed into Error.
                GoogleApiException error = await Assert.ThrowsAsync<GoogleApiException>(() => approvals["a9"].GetAsync());
                Assert.Equal(404, error.ResponseStatusCode);
                Assert.Equal("Approval not found: a9.", error.Message);
                Assert.Equal("NOT_FOUND", error.Error.Status);
            }
        }

        [Fact]
        public async Task GmailErrorWithoutMappingKeepsItsStatus()
        {
            using (LoopbackServer server = new LoopbackServer())
            {
                server.Answer(403, "{\"error\":{\"code\":403,\"message\":\"Insufficient Permission\"}}");
                GmailApiClient client = new GmailApiClient(server.Adapter());
                // Because the type must match exactly, this passes only if the adapter throws a
                // plain ApiException and not a derived type. Only the HTTP status is checked.
                ApiException error = await Assert.ThrowsAsync<ApiException>(() => client.Gmail.V1.Users["me"].Settings.Filters.GetAsync());
                Assert.Equal(403, error.ResponseStatusCode);
            }
        }

        [Fact]
        public void GmailClientKeepsTheAdaptersBaseUrlAndDefaultsToGmail()
        {
            using (LoopbackServer server = new LoopbackServer())
            {
                // A base URL already set on the adapter is left as it is by the client
                // constructor.
                var kept = server.Adapter();
                new GmailApiClient(kept);
                Assert.Equal(server.Url, kept.BaseUrl);

                var unset = server.Adapter();
                // When the base URL is cleared, the constructor fills in the public Gmail host.
                unset.BaseUrl = null;
                new GmailApiClient(unset);
                Assert.Equal("https://gmail.googleapis.com", unset.BaseUrl);
            }
        }
    }
}
