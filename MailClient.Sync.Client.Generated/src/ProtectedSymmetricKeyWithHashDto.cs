using System;
using System.Collections.Generic;
using Microsoft.Kiota.Abstractions.Serialization;
namespace MailClient.Sync.Client.Generated.Models {
    /// <summary>
    /// A <see cref="global::MailClient.Sync.Client.Generated.Models.ProtectedSymmetricKeyDto"/> paired with an optional hash of its decrypted bytes. The hash is populated only for blob-referenced keys (folder, tag), so the client can verify the blob it downloads against an untrusted transport.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    public class ProtectedSymmetricKeyWithHashDto : IParsable {
        /// <summary>Optional SHA-256 of the decrypted bytes, base64-encoded.</summary>
        public string? Hash { get; set; }
        /// <summary>User-key-encrypted content, so the server only ever stores ciphertext.</summary>
        public global::MailClient.Sync.Client.Generated.Models.ProtectedSymmetricKeyDto? Value { get; set; }
        /// <summary>
        /// Instantiates a new <see cref="global::MailClient.Sync.Client.Generated.Models.ProtectedSymmetricKeyWithHashDto"/> and sets the default values.
        /// </summary>
        public ProtectedSymmetricKeyWithHashDto() {
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="global::MailClient.Sync.Client.Generated.Models.ProtectedSymmetricKeyWithHashDto"/></returns>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::MailClient.Sync.Client.Generated.Models.ProtectedSymmetricKeyWithHashDto CreateFromDiscriminatorValue(IParseNode parseNode) {
            // The node is only null-checked. The instance is created empty, and hash and value are
            // filled afterwards from their own keys.
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new global::MailClient.Sync.Client.Generated.Models.ProtectedSymmetricKeyWithHashDto();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A IDictionary&lt;string, Action&lt;IParseNode&gt;&gt;</returns>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers() {
            // The value is parsed through ProtectedSymmetricKeyDto's own factory. If the "value"
            // member is absent, Value stays null even when a hash is present, so callers must
            // check both.
            return new Dictionary<string, Action<IParseNode>> {
                { "hash", n => { Hash = n.GetStringValue(); } },
                { "value", n => { Value = n.GetObjectValue<global::MailClient.Sync.Client.Generated.Models.ProtectedSymmetricKeyDto>(global::MailClient.Sync.Client.Generated.Models.ProtectedSymmetricKeyDto.CreateFromDiscriminatorValue); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer) {
            // The hash is written as given. Comparing it with the SHA-256 of the decrypted bytes
            // is left to the caller after decryption, since this model only carries it.
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            writer.WriteStringValue("hash", Hash);
            // The nested key object is delegated to its own Serialize.
            writer.WriteObjectValue<global::MailClient.Sync.Client.Generated.Models.ProtectedSymmetricKeyDto>("value", Value);
        }
    }
}
