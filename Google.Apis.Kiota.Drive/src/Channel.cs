using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
namespace Google.Apis.Kiota.Drive.Models {
    /// <summary>
    /// An notification channel used to watch for resource changes.
    /// </summary>
    #pragma warning disable CS1591
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    public class Channel : IAdditionalDataHolder, IParsable
    #pragma warning restore CS1591
    {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>The address where notifications are delivered for this channel.</summary>
        #nullable enable
        public string? Address { get; set; }
        #nullable restore
        /// <summary>Date and time of notification channel expiration, expressed as a Unix timestamp, in milliseconds. Optional.</summary>
        #nullable enable
        public string? Expiration { get; set; }
        #nullable restore
        /// <summary>A UUID or similar unique string that identifies this channel.</summary>
        #nullable enable
        public string? Id { get; set; }
        #nullable restore
        /// <summary>Identifies this as a notification channel used to watch for changes to a resource, which is "api#channel".</summary>
        public string Kind { get; set; }
        /// <summary>Additional parameters controlling delivery channel behavior. Optional.</summary>
        #nullable enable
        public Channel_params? Params { get; set; }
        #nullable restore
        /// <summary>A Boolean value to indicate whether payload is wanted. Optional.</summary>
        #nullable enable
        public bool? Payload { get; set; }
        #nullable restore
        /// <summary>An opaque ID that identifies the resource being watched on this channel. Stable across different API versions.</summary>
        #nullable enable
        public string? ResourceId { get; set; }
        #nullable restore
        /// <summary>A version-specific identifier for the watched resource.</summary>
        #nullable enable
        public string? ResourceUri { get; set; }
        #nullable restore
        /// <summary>An arbitrary string delivered to the target address with each notification delivered over this channel. Optional.</summary>
        #nullable enable
        public string? Token { get; set; }
        #nullable restore
        /// <summary>The type of delivery mechanism used for this channel. Valid values are "web_hook" (or "webhook").</summary>
        #nullable enable
        public string? Type { get; set; }
        #nullable restore
        /// <summary>
        /// Instantiates a new <see cref="global::Google.Apis.Kiota.Drive.Models.Channel"/> and sets the default values.
        /// </summary>
        public Channel() {
            // Empty map for unknown fields. Kind defaults to "api#channel", so a channel built in
            // code already carries the kind the service expects.
            AdditionalData = new Dictionary<string, object>();
            Kind = "api#channel";
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::Google.Apis.Kiota.Drive.Models.Channel CreateFromDiscriminatorValue(IParseNode parseNode) {
            // The node is ignored. Every input yields a plain Channel.
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new global::Google.Apis.Kiota.Drive.Models.Channel();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers()
        {
            // "expiration" is read as a string, not a number, so its millisecond value is kept
            // exactly as text. For example, "1700000000000" stays unchanged and is never converted
            // to a DateTimeOffset. Callers must parse it themselves.
            return new Dictionary<string, Action<IParseNode>> {
                {"address", n => { Address = n.GetStringValue(); } },
                {"expiration", n => { Expiration = n.GetStringValue(); } },
                {"id", n => { Id = n.GetStringValue(); } },
                {"kind", n => { Kind = n.GetStringValue(); } },
                {"params", n => { Params = n.GetObjectValue<Channel_params>(global::Google.Apis.Kiota.Drive.Models.Channel_params.CreateFromDiscriminatorValue); } },
                {"payload", n => { Payload = n.GetBoolValue(); } },
                {"resourceId", n => { ResourceId = n.GetStringValue(); } },
                {"resourceUri", n => { ResourceUri = n.GetStringValue(); } },
                {"token", n => { Token = n.GetStringValue(); } },
                {"type", n => { Type = n.GetStringValue(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer)
        {
            // Fail fast on a missing writer.
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            writer.WriteStringValue("address", Address);
            writer.WriteStringValue("expiration", Expiration);
            writer.WriteStringValue("id", Id);
            writer.WriteStringValue("kind", Kind);
            // Params is nested as an object. Its own entries live only in that object's
            // AdditionalData.
            writer.WriteObjectValue<Channel_params>("params", Params);
            writer.WriteBoolValue("payload", Payload);
            writer.WriteStringValue("resourceId", ResourceId);
            writer.WriteStringValue("resourceUri", ResourceUri);
            writer.WriteStringValue("token", Token);
            writer.WriteStringValue("type", Type);
            // Unknown channel fields are written last.
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
