using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using Google.Apis.Kiota.Drive.Models;
namespace Google.Apis.Kiota.Drive.Models {
    #pragma warning disable CS1591
    /// <summary>
    /// Holds the client-side encryption state of a file together with its nested decryption
    /// metadata. Unknown keys are kept in AdditionalData.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    public class ClientEncryptionDetails : IAdditionalDataHolder, IParsable
    #pragma warning restore CS1591
    {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        #nullable enable
        /// <summary>
        /// Read and written as a nested object. It stays null when the JSON has no
        /// "decryptionMetadata" key.
        /// </summary>
        public DecryptionMetadata? DecryptionMetadata { get; set; }
        #nullable restore
        #nullable enable
        /// <summary>
        /// Kept as a plain string. No set of allowed values is checked here.
        /// </summary>
        public string? EncryptionState { get; set; }
        #nullable restore
        /// <summary>
        /// Instantiates a new <see cref="global::Google.Apis.Kiota.Drive.Models.ClientEncryptionDetails"/> and sets the default values.
        /// </summary>
        public ClientEncryptionDetails() {
            // Empty map for unknown fields. This type has no Kind default.
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::Google.Apis.Kiota.Drive.Models.ClientEncryptionDetails CreateFromDiscriminatorValue(IParseNode parseNode) {
            // The node is ignored. Every input yields a plain ClientEncryptionDetails.
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new global::Google.Apis.Kiota.Drive.Models.ClientEncryptionDetails();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers()
        {
            // Only these two keys are bound to properties. Any other key goes to AdditionalData.
            return new Dictionary<string, Action<IParseNode>> {
                {"decryptionMetadata", n => { DecryptionMetadata = n.GetObjectValue<DecryptionMetadata>(global::Google.Apis.Kiota.Drive.Models.DecryptionMetadata.CreateFromDiscriminatorValue); } },
                {"encryptionState", n => { EncryptionState = n.GetStringValue(); } },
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
            writer.WriteObjectValue<DecryptionMetadata>("decryptionMetadata", DecryptionMetadata);
            writer.WriteStringValue("encryptionState", EncryptionState);
            // Unknown fields are written after the two named ones.
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
