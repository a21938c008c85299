using System;
using System.Collections.Generic;
using Microsoft.Kiota.Abstractions.Serialization;
namespace MailClient.Sync.Client.Generated.Models {
    /// <summary>
    /// User-key-encrypted content, so the server only ever stores ciphertext.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    public class ProtectedSymmetricKeyDto : IParsable {
        /// <summary>The EncryptedSymmetricKey property</summary>
        public string? EncryptedSymmetricKey { get; set; }
        /// <summary>Rotation version; must be ≥ 1.</summary>
        public int? Version { get; set; }
        /// <summary>
        /// Instantiates a new <see cref="global::MailClient.Sync.Client.Generated.Models.ProtectedSymmetricKeyDto"/> and sets the default values.
        /// </summary>
        public ProtectedSymmetricKeyDto() {
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="global::MailClient.Sync.Client.Generated.Models.ProtectedSymmetricKeyDto"/></returns>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::MailClient.Sync.Client.Generated.Models.ProtectedSymmetricKeyDto CreateFromDiscriminatorValue(IParseNode parseNode) {
            // There is no discriminator for this type, so the node is ignored beyond the null
            // check and a fresh instance is always returned.
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new global::MailClient.Sync.Client.Generated.Models.ProtectedSymmetricKeyDto();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A IDictionary&lt;string, Action&lt;IParseNode&gt;&gt;</returns>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers() {
            // Only two members are recognised. Any other key in the JSON is dropped, because this
            // class keeps no AdditionalData.
            return new Dictionary<string, Action<IParseNode>> {
                { "encryptedSymmetricKey", n => { EncryptedSymmetricKey = n.GetStringValue(); } },
                { "version", n => { Version = n.GetIntValue(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer) {
            // The encrypted key text is written verbatim. This model never holds or produces the
            // plaintext key, only the ciphertext and its rotation version.
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            writer.WriteStringValue("encryptedSymmetricKey", EncryptedSymmetricKey);
            // The version is sent as received or set, with null left to the writer. The ≥ 1 rule
            // in the property summary is not checked on this side.
            writer.WriteIntValue("version", Version);
        }
    }
}
