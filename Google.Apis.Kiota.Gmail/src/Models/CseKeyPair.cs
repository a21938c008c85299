using Microsoft.Kiota.Abstractions.Extensions;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;

#pragma warning disable CS0618
namespace Google.Apis.Kiota.Gmail.Models
{
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    public partial class CseKeyPair : IAdditionalDataHolder, IParsable
    {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>An disable_time property</summary>
        public string DisableTime { get; private set; }
        /// <summary>An enablement_state property</summary>
        public CseKeyPair_enablementState? EnablementState { get; private set; }
        /// <summary>An key_pair_id property</summary>
        public string KeyPairId { get; private set; }
        /// <summary>An pem property</summary>
        public string Pem { get; private set; }
        /// <summary>An pkcs7 property</summary>
        public string Pkcs7 { get; set; }
        /// <summary>An private_key_metadata property</summary>
        public List<global::Google.Apis.Kiota.Gmail.Models.CsePrivateKeyMetadata> PrivateKeyMetadata { get; set; }
        /// <summary>An subject_email_addresses property</summary>
        public List<string> SubjectEmailAddresses { get; private set; }
        /// <summary>
        /// Instantiates a new <see cref="global::Google.Apis.Kiota.Gmail.Models.CseKeyPair"/> and sets the default values.
        /// </summary>
        public CseKeyPair()
        {
            // Starts empty so unmapped members are kept for serialization.
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::Google.Apis.Kiota.Gmail.Models.CseKeyPair CreateFromDiscriminatorValue(IParseNode parseNode)
        {
            // The node is only checked for null; a plain instance is returned.
            if (parseNode is null) throw new ArgumentNullException(nameof(parseNode));
            return new global::Google.Apis.Kiota.Gmail.Models.CseKeyPair();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers()
        {
            // Read-only members are filled here through their private setters, which is how a
            // parsed key pair gets its id, state, pem and subject addresses.
            return new Dictionary<string, Action<IParseNode>>
            {
                { "disableTime", n => { DisableTime = n.GetStringValue(); } },
                { "enablementState", n => { EnablementState = n.GetEnumValue<global::Google.Apis.Kiota.Gmail.Models.CseKeyPair_enablementState>(); } },
                { "keyPairId", n => { KeyPairId = n.GetStringValue(); } },
                { "pem", n => { Pem = n.GetStringValue(); } },
                { "pkcs7", n => { Pkcs7 = n.GetStringValue(); } },
                { "privateKeyMetadata", n => { PrivateKeyMetadata = n.GetCollectionOfObjectValues<global::Google.Apis.Kiota.Gmail.Models.CsePrivateKeyMetadata>(global::Google.Apis.Kiota.Gmail.Models.CsePrivateKeyMetadata.CreateFromDiscriminatorValue)?.AsList(); } },
                { "subjectEmailAddresses", n => { SubjectEmailAddresses = n.GetCollectionOfPrimitiveValues<string>()?.AsList(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer)
        {
            // Only pkcs7 and privateKeyMetadata are written; the private-set fields come from
            // parsing and are never sent back.
            if (writer is null) throw new ArgumentNullException(nameof(writer));
            writer.WriteStringValue("pkcs7", Pkcs7);
            writer.WriteCollectionOfObjectValues<global::Google.Apis.Kiota.Gmail.Models.CsePrivateKeyMetadata>("privateKeyMetadata", PrivateKeyMetadata);
            // Extra members come last, so a parsed read-only member kept in them would still be
            // written.
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
