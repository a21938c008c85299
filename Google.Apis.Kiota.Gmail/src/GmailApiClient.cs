using Google.Apis.Kiota.Gmail.Gmail;
using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Serialization.Json;
using System.Collections.Generic;

#pragma warning disable CS0618
namespace Google.Apis.Kiota.Gmail
{
    /// <summary>
    /// The main entry point of the SDK, exposes the configuration and the fluent API.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    public partial class GmailApiClient : BaseRequestBuilder
    {
        /// <summary>
        /// The gmail property
        /// </summary>
        public global::Google.Apis.Kiota.Gmail.Gmail.GmailRequestBuilder Gmail
        {
            // Each access builds a fresh request builder over the same path parameters and
            // adapter, so nothing is cached between calls.
            get => new global::Google.Apis.Kiota.Gmail.Gmail.GmailRequestBuilder(PathParameters, RequestAdapter);
        }
        /// <summary>
        /// Instantiates a new <see cref="global::Google.Apis.Kiota.Gmail.GmailApiClient"/> and sets the default values.
        /// </summary>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public GmailApiClient(IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}", new Dictionary<string, object>())
        {
            // Registering the JSON writer and parser factories here lets models serialize without
            // the caller configuring anything.
            ApiClientBuilder.RegisterDefaultSerializer<JsonSerializationWriterFactory>();
            ApiClientBuilder.RegisterDefaultDeserializer<JsonParseNodeFactory>();
            // A base address the caller already set on the adapter wins; the default applies only
            // when it is null or empty.
            if (string.IsNullOrEmpty(RequestAdapter.BaseUrl))
            {
                RequestAdapter.BaseUrl = "https://gmail.googleapis.com";
            }
            // TryAdd keeps an existing "baseurl" entry, and the value is copied at construction,
            // so later changes to the adapter's address are not picked up.
            PathParameters.TryAdd("baseurl", RequestAdapter.BaseUrl);
        }
    }
}
