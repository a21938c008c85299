using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;

#pragma warning disable CS0618
namespace Google.Apis.Kiota.Gmail.Models
{
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    public partial class DelegateObject : IAdditionalDataHolder, IParsable
    {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>An delegate_email property</summary>
        public string DelegateEmail { get; set; }
        /// <summary>An verification_status property</summary>
        public Delegate_verificationStatus? VerificationStatus { get; set; }
        /// <summary>
        /// Instantiates a new <see cref="global::Google.Apis.Kiota.Gmail.Models.DelegateObject"/> and sets the default values.
        /// </summary>
        public DelegateObject()
        {
            // Starts empty so unmapped members are kept for a round trip.
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::Google.Apis.Kiota.Gmail.Models.DelegateObject CreateFromDiscriminatorValue(IParseNode parseNode)
        {
            // The node only has to be non-null; a plain instance is returned.
            if (parseNode is null) throw new ArgumentNullException(nameof(parseNode));
            return new global::Google.Apis.Kiota.Gmail.Models.DelegateObject();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers()
        {
            // The status enum is read through its own type; a missing member leaves it null.
            return new Dictionary<string, Action<IParseNode>>
            {
                { "delegateEmail", n => { DelegateEmail = n.GetStringValue(); } },
                { "verificationStatus", n => { VerificationStatus = n.GetEnumValue<global::Google.Apis.Kiota.Gmail.Models.Delegate_verificationStatus>(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer)
        {
            if (writer is null) throw new ArgumentNullException(nameof(writer));
            // Both fields are settable and both are written, including null ones.
            writer.WriteStringValue("delegateEmail", DelegateEmail);
            writer.WriteEnumValue<global::Google.Apis.Kiota.Gmail.Models.Delegate_verificationStatus>("verificationStatus", VerificationStatus);
            // Extra members are written last.
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
