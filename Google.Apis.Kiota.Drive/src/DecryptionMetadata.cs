using Google.Apis.Kiota;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
namespace Google.Apis.Kiota.Drive.Models {
    // Metadata for decrypting client-side encrypted content; every field is read and written as a
    // plain string with no checks.
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    #pragma warning disable CS1591
    public class DecryptionMetadata : IAdditionalDataHolder, IParsable 
    #pragma warning restore CS1591
    {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>A chunk size that can be 5242880 (5 MB), 10485760 (10 MB), 16777216 (16 MB), or 20971520 (20 MB).</summary>
        public string? Aes256GcmChunkSize { get; set; }
        /// <summary>The SHA-256 hash of the encryption resource key.</summary>
        public string? EncryptionResourceKeyHash { get; set; }
        /// <summary>A JWT identifying the file and user authorized to decrypt the key.</summary>
        public string? Jwt { get; set; }
        /// <summary>The ID of the KACLS server that can decrypt the key. For standard Clouid KACL servers, this is the KACLS public key prefix.</summary>
        public string? KaclsId { get; set; }
        /// <summary>For example, 'kacls' for a Standard KACLS server.</summary>
        public string? KaclsName { get; set; }
        /// <summary>For accessing standard DECRYPTION_ONLY CSE keys, set to 'kaclsV1'.</summary>
        public string? KeyFormat { get; set; }
        /// <summary>The AES256 GCM encrypted key to be temporarily stored locally for future chunk decryption.</summary>
        public string? WrappedKey { get; set; }
        /// <summary>
        /// Instantiates a new DecryptionMetadata and sets the default values.
        /// </summary>
        public DecryptionMetadata() {
            // AdditionalData starts empty so fields not named here are still stored and written
            // back.
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="DecryptionMetadata"/></returns>
        public static DecryptionMetadata CreateFromDiscriminatorValue(IParseNode parseNode) {
            // Only a null check is done; a new DecryptionMetadata is always returned.
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new DecryptionMetadata();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A IDictionary&lt;string, Action&lt;IParseNode&gt;&gt;</returns>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers() {
            // Every entry reads a string, so a numeric chunk size in the payload is handled by the
            // parse node's string reading and is not turned into a number here.
            return new Dictionary<string, Action<IParseNode>> {
                {"aes256GcmChunkSize", n => { Aes256GcmChunkSize = n.GetStringValue(); } },
                {"encryptionResourceKeyHash", n => { EncryptionResourceKeyHash = n.GetStringValue(); } },
                {"jwt", n => { Jwt = n.GetStringValue(); } },
                {"kaclsId", n => { KaclsId = n.GetStringValue(); } },
                {"kaclsName", n => { KaclsName = n.GetStringValue(); } },
                {"keyFormat", n => { KeyFormat = n.GetStringValue(); } },
                {"wrappedKey", n => { WrappedKey = n.GetStringValue(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer) {
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            writer.WriteStringValue("aes256GcmChunkSize", Aes256GcmChunkSize);
            writer.WriteStringValue("encryptionResourceKeyHash", EncryptionResourceKeyHash);
            writer.WriteStringValue("jwt", Jwt);
            writer.WriteStringValue("kaclsId", KaclsId);
            writer.WriteStringValue("kaclsName", KaclsName);
            writer.WriteStringValue("keyFormat", KeyFormat);
            writer.WriteStringValue("wrappedKey", WrappedKey);
            // Unknown fields are written after the seven named ones.
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
