using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
namespace Google.Apis.Kiota.Calendar.Models {
    [GeneratedCode("Kiota", "1.0.0")]
    #pragma warning disable CS1591
    public class Channel : IAdditionalDataHolder, IParsable {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>The address where notifications are delivered for this channel.</summary>
        public string? Address { get; set; }
        /// <summary>Date and time of notification channel expiration, expressed as a Unix timestamp, in milliseconds. Optional.</summary>
        public string? Expiration { get; set; }
        /// <summary>A UUID or similar unique string that identifies this channel.</summary>
        public string? Id { get; set; }
        /// <summary>Identifies this as a notification channel used to watch for changes to a resource, which is "api#channel".</summary>
        public string? Kind { get; set; }
        /// <summary>Additional parameters controlling delivery channel behavior. Optional.</summary>
        public Channel_params? Params { get; set; }
        /// <summary>A Boolean value to indicate whether payload is wanted. Optional.</summary>
        public bool? Payload { get; set; }
        /// <summary>An opaque ID that identifies the resource being watched on this channel. Stable across different API versions.</summary>
        public string? ResourceId { get; set; }
        /// <summary>A version-specific identifier for the watched resource.</summary>
        public string? ResourceUri { get; set; }
        /// <summary>An arbitrary string delivered to the target address with each notification delivered over this channel. Optional.</summary>
        public string? Token { get; set; }
        /// <summary>The type of delivery mechanism used for this channel. The value should be set to "web_hook".</summary>
        public string? Type { get; set; }
        /// <summary>
        /// Instantiates a new <see cref="global::Google.Apis.Kiota.Calendar.Models.Channel"/> and sets the default values.
        /// </summary>
        public Channel() {
            AdditionalData = new Dictionary<string, object>();
            Kind = "api#channel";
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::Google.Apis.Kiota.Calendar.Models.Channel CreateFromDiscriminatorValue(IParseNode parseNode) {
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new global::Google.Apis.Kiota.Calendar.Models.Channel();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers() {
            return new Dictionary<string, Action<IParseNode>> {
                {"address", n => { Address = n.GetStringValue(); } },
                {"expiration", n => { Expiration = n.GetStringValue(); } },
                {"id", n => { Id = n.GetStringValue(); } },
                {"kind", n => { Kind = n.GetStringValue(); } },
                {"params", n => { Params = n.GetObjectValue<Channel_params>(global::Google.Apis.Kiota.Calendar.Models.Channel_params.CreateFromDiscriminatorValue); } },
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
        public virtual void Serialize(ISerializationWriter writer) {
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            writer.WriteStringValue("address", Address);
            writer.WriteStringValue("expiration", Expiration);
            writer.WriteStringValue("id", Id);
            writer.WriteStringValue("kind", Kind);
            writer.WriteObjectValue<Channel_params>("params", Params);
            writer.WriteBoolValue("payload", Payload);
            writer.WriteStringValue("resourceId", ResourceId);
            writer.WriteStringValue("resourceUri", ResourceUri);
            writer.WriteStringValue("token", Token);
            writer.WriteStringValue("type", Type);
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
#pragma warning restore CS1591
