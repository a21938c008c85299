#pragma warning disable CS0618
using Google.Apis.Kiota.Drive.Files.Item.Approvals.Item;
using Google.Apis.Kiota.Drive.Files.Item.Approvals.WithApprovalIdApprove;
using Google.Apis.Kiota.Drive.Files.Item.Approvals.WithApprovalIdCancel;
using Google.Apis.Kiota.Drive.Files.Item.Approvals.WithApprovalIdComment;
using Google.Apis.Kiota.Drive.Files.Item.Approvals.WithApprovalIdDecline;
using Google.Apis.Kiota.Drive.Files.Item.Approvals.WithApprovalIdReassign;
using Google.Apis.Kiota.Drive.Models;
using Google.Apis.Kiota.Models;
using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Extensions;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
namespace Google.Apis.Kiota.Drive.Files.Item.Approvals
{
    /// <summary>
    /// Builds and executes requests for operations under \files\{fileId}\approvals{?%24%2Exgafv*,access_token*,alt*,callback*,fields*,key*,oauth_token*,pageSize*,pageToken*,prettyPrint*,quotaUser*,uploadType*,upload_protocol*}
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    public partial class ApprovalsRequestBuilder : BaseRequestBuilder
    {
        /// <summary>
        /// Gets an item from the Google.Apis.Kiota.Drive.files.item.approvals.item collection
        /// </summary>
        /// <param name="position">ID of the Approval.</param>
        /// <returns>A <see cref="global::Google.Apis.Kiota.Drive.Files.Item.Approvals.Item.WithApprovalItemRequestBuilder"/></returns>
#nullable disable
        public global::Google.Apis.Kiota.Drive.Files.Item.Approvals.Item.WithApprovalItemRequestBuilder this[string position]
#nullable enable
        {
            get
            {
                var urlTplParams = new Dictionary<string, object>(PathParameters);
                urlTplParams.Add("approvalId", position);
                return new global::Google.Apis.Kiota.Drive.Files.Item.Approvals.Item.WithApprovalItemRequestBuilder(urlTplParams, RequestAdapter);
            }
        }
        /// <summary>
        /// Instantiates a new <see cref="global::Google.Apis.Kiota.Drive.Files.Item.Approvals.ApprovalsRequestBuilder"/> and sets the default values.
        /// </summary>
        /// <param name="pathParameters">Path parameters for the request</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
#pragma warning disable CS8604 // Possible null reference argument.
        public ApprovalsRequestBuilder(Dictionary<string, object> pathParameters, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/files/{fileId}/approvals{?%24%2Exgafv*,access_token*,alt*,callback*,fields*,key*,oauth_token*,pageSize*,pageToken*,prettyPrint*,quotaUser*,uploadType*,upload_protocol*}", pathParameters)
        {
        }
        /// <summary>
        /// Instantiates a new <see cref="global::Google.Apis.Kiota.Drive.Files.Item.Approvals.ApprovalsRequestBuilder"/> and sets the default values.
        /// </summary>
        /// <param name="rawUrl">The raw URL to use for the request builder.</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public ApprovalsRequestBuilder(string rawUrl, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/files/{fileId}/approvals{?%24%2Exgafv*,access_token*,alt*,callback*,fields*,key*,oauth_token*,pageSize*,pageToken*,prettyPrint*,quotaUser*,uploadType*,upload_protocol*}", rawUrl)
        {
        }
#pragma warning restore CS8604 // Possible null reference argument.
        /// <summary>
        /// Lists the approvals on a file.
        /// </summary>
        /// <returns>A <see cref="global::Google.Apis.Kiota.Drive.Models.ApprovalList"/></returns>
        /// <param name="requestConfiguration">Configuration for the request such as headers, query parameters, and middleware options.</param>
        /// <param name="cancellationToken">Cancellation token to use when cancelling requests</param>
        /// <exception cref="global::Google.Apis.Kiota.Models.GoogleApiException">When receiving a 4XX or 5XX status code</exception>
#if NETSTANDARD2_1_OR_GREATER || NETCOREAPP3_1_OR_GREATER
#nullable enable
        public async Task<global::Google.Apis.Kiota.Drive.Models.ApprovalList?> GetAsync(Action<RequestConfiguration<global::Google.Apis.Kiota.Drive.Files.Item.Approvals.ApprovalsRequestBuilder.ApprovalsRequestBuilderGetQueryParameters>>? requestConfiguration = default, CancellationToken cancellationToken = default)
#nullable restore
#else
        public async Task<global::Google.Apis.Kiota.Drive.Models.ApprovalList> GetAsync(Action<RequestConfiguration<global::Google.Apis.Kiota.Drive.Files.Item.Approvals.ApprovalsRequestBuilder.ApprovalsRequestBuilderGetQueryParameters>> requestConfiguration = default, CancellationToken cancellationToken = default)
#endif
        {
            var requestInfo = ToGetRequestInformation(requestConfiguration);
            var errorMapping = new Dictionary<string, ParsableFactory<IParsable>> {
                {"XXX", global::Google.Apis.Kiota.Models.GoogleApiException.CreateFromDiscriminatorValue},
            };
            return await this.RequestAdapter.SendAsync<global::Google.Apis.Kiota.Drive.Models.ApprovalList>(requestInfo, global::Google.Apis.Kiota.Drive.Models.ApprovalList.CreateFromDiscriminatorValue, errorMapping, cancellationToken).ConfigureAwait(false);
        }
        /// <summary>
        /// Lists the approvals on a file.
        /// </summary>
        /// <returns>A <see cref="RequestInformation"/></returns>
        /// <param name="requestConfiguration">Configuration for the request such as headers, query parameters, and middleware options.</param>
        public RequestInformation ToGetRequestInformation(Action<RequestConfiguration<global::Google.Apis.Kiota.Drive.Files.Item.Approvals.ApprovalsRequestBuilder.ApprovalsRequestBuilderGetQueryParameters>>? requestConfiguration = default)
        {
            var requestInfo = new RequestInformation(Method.GET, UrlTemplate, PathParameters);
            requestInfo.Configure(requestConfiguration);
            requestInfo.Headers.TryAdd("Accept", "application/json");
            return requestInfo;
        }
        /// <summary>
        /// Gets an item from the Google.Apis.Kiota.Drive.files.item.approvals.withApprovalId_Approve collection
        /// </summary>
        /// <param name="approvalId">ID of the Approval.</param>
        /// <returns>A <see cref="global::Google.Apis.Kiota.Drive.Files.Item.Approvals.WithApprovalIdApprove.WithApprovalIdApproveRequestBuilder"/></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public global::Google.Apis.Kiota.Drive.Files.Item.Approvals.WithApprovalIdApprove.WithApprovalIdApproveRequestBuilder WithApprovalIdApprove(string approvalId)
        {
            if(string.IsNullOrEmpty(approvalId)) throw new ArgumentNullException(nameof(approvalId));
            return new global::Google.Apis.Kiota.Drive.Files.Item.Approvals.WithApprovalIdApprove.WithApprovalIdApproveRequestBuilder(PathParameters, RequestAdapter, approvalId);
        }
        /// <summary>
        /// Gets an item from the Google.Apis.Kiota.Drive.files.item.approvals.withApprovalId_Cancel collection
        /// </summary>
        /// <param name="approvalId">ID of the Approval.</param>
        /// <returns>A <see cref="global::Google.Apis.Kiota.Drive.Files.Item.Approvals.WithApprovalIdCancel.WithApprovalIdCancelRequestBuilder"/></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public global::Google.Apis.Kiota.Drive.Files.Item.Approvals.WithApprovalIdCancel.WithApprovalIdCancelRequestBuilder WithApprovalIdCancel(string approvalId)
        {
            if(string.IsNullOrEmpty(approvalId)) throw new ArgumentNullException(nameof(approvalId));
            return new global::Google.Apis.Kiota.Drive.Files.Item.Approvals.WithApprovalIdCancel.WithApprovalIdCancelRequestBuilder(PathParameters, RequestAdapter, approvalId);
        }
        /// <summary>
        /// Gets an item from the Google.Apis.Kiota.Drive.files.item.approvals.withApprovalId_Comment collection
        /// </summary>
        /// <param name="approvalId">ID of the Approval.</param>
        /// <returns>A <see cref="global::Google.Apis.Kiota.Drive.Files.Item.Approvals.WithApprovalIdComment.WithApprovalIdCommentRequestBuilder"/></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public global::Google.Apis.Kiota.Drive.Files.Item.Approvals.WithApprovalIdComment.WithApprovalIdCommentRequestBuilder WithApprovalIdComment(string approvalId)
        {
            if(string.IsNullOrEmpty(approvalId)) throw new ArgumentNullException(nameof(approvalId));
            return new global::Google.Apis.Kiota.Drive.Files.Item.Approvals.WithApprovalIdComment.WithApprovalIdCommentRequestBuilder(PathParameters, RequestAdapter, approvalId);
        }
        /// <summary>
        /// Gets an item from the Google.Apis.Kiota.Drive.files.item.approvals.withApprovalId_Decline collection
        /// </summary>
        /// <param name="approvalId">ID of the Approval.</param>
        /// <returns>A <see cref="global::Google.Apis.Kiota.Drive.Files.Item.Approvals.WithApprovalIdDecline.WithApprovalIdDeclineRequestBuilder"/></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public global::Google.Apis.Kiota.Drive.Files.Item.Approvals.WithApprovalIdDecline.WithApprovalIdDeclineRequestBuilder WithApprovalIdDecline(string approvalId)
        {
            if(string.IsNullOrEmpty(approvalId)) throw new ArgumentNullException(nameof(approvalId));
            return new global::Google.Apis.Kiota.Drive.Files.Item.Approvals.WithApprovalIdDecline.WithApprovalIdDeclineRequestBuilder(PathParameters, RequestAdapter, approvalId);
        }
        /// <summary>
        /// Gets an item from the Google.Apis.Kiota.Drive.files.item.approvals.withApprovalId_Reassign collection
        /// </summary>
        /// <param name="approvalId">ID of the Approval.</param>
        /// <returns>A <see cref="global::Google.Apis.Kiota.Drive.Files.Item.Approvals.WithApprovalIdReassign.WithApprovalIdReassignRequestBuilder"/></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public global::Google.Apis.Kiota.Drive.Files.Item.Approvals.WithApprovalIdReassign.WithApprovalIdReassignRequestBuilder WithApprovalIdReassign(string approvalId)
        {
            if(string.IsNullOrEmpty(approvalId)) throw new ArgumentNullException(nameof(approvalId));
            return new global::Google.Apis.Kiota.Drive.Files.Item.Approvals.WithApprovalIdReassign.WithApprovalIdReassignRequestBuilder(PathParameters, RequestAdapter, approvalId);
        }
        /// <summary>
        /// Returns a request builder with the provided arbitrary URL. Using this method means any other path or query parameters are ignored.
        /// </summary>
        /// <returns>A <see cref="global::Google.Apis.Kiota.Drive.Files.Item.Approvals.ApprovalsRequestBuilder"/></returns>
        /// <param name="rawUrl">The raw URL to use for the request builder.</param>
        public ApprovalsRequestBuilder WithUrl(string rawUrl)
        {
            return new global::Google.Apis.Kiota.Drive.Files.Item.Approvals.ApprovalsRequestBuilder(rawUrl, RequestAdapter);
        }
        /// <summary>
        /// Lists the approvals on a file.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
        public partial class ApprovalsRequestBuilderGetQueryParameters
        {
            /// <summary>
            /// OAuth access token.
            /// </summary>
            [QueryParameter("access_token")]
            public string? AccessToken { get; set; }
#nullable enable
            /// <summary>
            /// Data format for the response.
            /// </summary>
            [Obsolete("This property is deprecated, use AltAsGetAltQueryParameterType instead")]
            [QueryParameter("alt")]
            public string? Alt { get; set; }
#nullable restore
            /// <summary>
            /// Data format for the response.
            /// </summary>
            [QueryParameter("alt")]
            public global::Google.Apis.Kiota.Drive.Files.Item.Approvals.GetAltQueryParameterType? AltAsGetAltQueryParameterType { get; set; }
#nullable enable
            /// <summary>
            /// JSONP
            /// </summary>
            [QueryParameter("callback")]
            public string? Callback { get; set; }
            /// <summary>
            /// Selector specifying which fields to include in a partial response.
            /// </summary>
            [QueryParameter("fields")]
            public string? Fields { get; set; }
            /// <summary>
            /// API key. Your API key identifies your project and provides you with API access, quota, and reports. Required unless you provide an OAuth 2.0 token.
            /// </summary>
            [QueryParameter("key")]
            public string? Key { get; set; }
            /// <summary>
            /// OAuth 2.0 token for the current user.
            /// </summary>
            [QueryParameter("oauth_token")]
            public string? OauthToken { get; set; }
#nullable restore
            /// <summary>
            /// The maximum number of approvals to return per page.
            /// </summary>
            [QueryParameter("pageSize")]
            public int? PageSize { get; set; }
#nullable enable
            /// <summary>
            /// The token for continuing a previous list request on the next page. This should be set to the value of nextPageToken from the previous response.
            /// </summary>
            [QueryParameter("pageToken")]
            public string? PageToken { get; set; }
#nullable restore
            /// <summary>
            /// Returns response with indentations and line breaks.
            /// </summary>
            [QueryParameter("prettyPrint")]
            public bool? PrettyPrint { get; set; }
            /// <summary>
            /// Available to use for quota purposes for server-side applications. Can be any arbitrary string assigned to a user, but should not exceed 40 characters.
            /// </summary>
            [QueryParameter("quotaUser")]
            public string? QuotaUser { get; set; }
#nullable enable
            /// <summary>
            /// Upload protocol for media (e.g. "raw", "multipart").
            /// </summary>
            [QueryParameter("upload_protocol")]
            public string? UploadProtocol { get; set; }
            /// <summary>
            /// Legacy upload protocol for media (e.g. "media", "multipart").
            /// </summary>
            [QueryParameter("uploadType")]
            public string? UploadType { get; set; }
            /// <summary>
            /// V1 error format.
            /// </summary>
            [Obsolete("This property is deprecated, use XgafvAsGetXgafvQueryParameterType instead")]
            [QueryParameter("%24%2Exgafv")]
            public string? Xgafv { get; set; }
#nullable restore
            /// <summary>
            /// V1 error format.
            /// </summary>
            [QueryParameter("%24%2Exgafv")]
            public global::Google.Apis.Kiota.Drive.Files.Item.Approvals.GetXgafvQueryParameterType? XgafvAsGetXgafvQueryParameterType { get; set; }
        }
        /// <summary>
        /// Configuration for the request such as headers, query parameters, and middleware options.
        /// </summary>
        [Obsolete("This class is deprecated. Please use the generic RequestConfiguration class generated by the generator.")]
        [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
        public partial class ApprovalsRequestBuilderGetRequestConfiguration : RequestConfiguration<global::Google.Apis.Kiota.Drive.Files.Item.Approvals.ApprovalsRequestBuilder.ApprovalsRequestBuilderGetQueryParameters>
        {
        }
    }
}
#pragma warning restore CS0618
