using System;
using System.Collections.Generic;
using Microsoft.Kiota.Abstractions.Serialization;
namespace MailClient.Sync.Client.Generated.Models {
    /// <summary>
    /// An RSA public key (base64-encoded DER SPKI) with the private key encrypted (base64-encoded JWE) under the UMK.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    public class ProtectedAsymmetricKeyDto : IParsable {
        /// <summary>The EncryptedAsymmetricKey property</summary>
        public string? EncryptedAsymmetricKey { get; set; }
        /// <summary>The PublicKey property</summary>
        public string? PublicKey { get; set; }
        /// <summary>Rotation version; must be ≥ 1.</summary>
        public int? Version { get; set; }
        /// <summary>
        /// Instantiates a new <see cref="global::MailClient.Sync.Client.Generated.Models.ProtectedAsymmetricKeyDto"/> and sets the default values.
        /// </summary>
        public ProtectedAsymmetricKeyDto() {
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="global::MailClient.Sync.Client.Generated.Models.ProtectedAsymmetricKeyDto"/></returns>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::MailClient.Sync.Client.Generated.Models.ProtectedAsymmetricKeyDto CreateFromDiscriminatorValue(IParseNode parseNode) {
            // The parse node is not read. This model has no discriminator, so every payload yields
            // a plain instance, which is then filled through GetFieldDeserializers.
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new global::MailClient.Sync.Client.Generated.Models.ProtectedAsymmetricKeyDto();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A IDictionary&lt;string, Action&lt;IParseNode&gt;&gt;</returns>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers() {
            // Keys are the camelCase wire names and must stay in step with Serialize. A JSON
            // member whose key is missing here is skipped. A member absent from the payload leaves
            // its property null, so a missing version reads as null rather than 0.
            return new Dictionary<string, Action<IParseNode>> {
                { "encryptedAsymmetricKey", n => { EncryptedAsymmetricKey = n.GetStringValue(); } },
                { "publicKey", n => { PublicKey = n.GetStringValue(); } },
                { "version", n => { Version = n.GetIntValue(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer) {
            // Fields are written as they stand, with no check of the documented version ≥ 1 rule.
            // The two key strings are passed through as opaque base64 and JWE text, not decoded
            // here.
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            writer.WriteStringValue("encryptedAsymmetricKey", EncryptedAsymmetricKey);
            writer.WriteStringValue("publicKey", PublicKey);
            // A null version is passed to the writer as null rather than defaulted, so the caller
            // must set it before pushing.
            writer.WriteIntValue("version", Version);
        }
    }
}
