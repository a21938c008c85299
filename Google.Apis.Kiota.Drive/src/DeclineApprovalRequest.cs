using Google.Apis.Kiota;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
namespace Google.Apis.Kiota.Drive.Models {
    // Body sent when declining an approval request; it carries only an optional message, and
    // anything else goes to AdditionalData.
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    #pragma warning disable CS1591
    public class DeclineApprovalRequest : IAdditionalDataHolder, IParsable 
    #pragma warning restore CS1591
    {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>A message to include with the request.</summary>
        public string? Message { get; set; }
        /// <summary>
        /// Instantiates a new DeclineApprovalRequest and sets the default values.
        /// </summary>
        public DeclineApprovalRequest() {
            // The empty dictionary is what makes unknown fields survive a read followed by a
            // write.
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="DeclineApprovalRequest"/></returns>
        public static DeclineApprovalRequest CreateFromDiscriminatorValue(IParseNode parseNode) {
            // Only a null check; this type has no subtypes to choose between, so the same class
            // always comes back.
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new DeclineApprovalRequest();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A IDictionary&lt;string, Action&lt;IParseNode&gt;&gt;</returns>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers() {
            // Only "message" is mapped; every other field of the payload is kept in
            // AdditionalData.
            return new Dictionary<string, Action<IParseNode>> {
                {"message", n => { Message = n.GetStringValue(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer) {
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            writer.WriteStringValue("message", Message);
            // Extra fields are written after the message so they make the round trip with the
            // request.
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
