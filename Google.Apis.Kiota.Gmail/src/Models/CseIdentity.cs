using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;

#pragma warning disable CS0618
namespace Google.Apis.Kiota.Gmail.Models
{
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    public partial class CseIdentity : IAdditionalDataHolder, IParsable
    {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>An email_address property</summary>
        public string EmailAddress { get; set; }
        /// <summary>An primary_key_pair_id property</summary>
        public string PrimaryKeyPairId { get; set; }
        /// <summary>An sign_and_encrypt_key_pairs property</summary>
        public global::Google.Apis.Kiota.Gmail.Models.SignAndEncryptKeyPairs SignAndEncryptKeyPairs { get; set; }
        /// <summary>
        /// Instantiates a new <see cref="global::Google.Apis.Kiota.Gmail.Models.CseIdentity"/> and sets the default values.
        /// </summary>
        public CseIdentity()
        {
            // Starts empty so unknown members are kept when parsing.
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::Google.Apis.Kiota.Gmail.Models.CseIdentity CreateFromDiscriminatorValue(IParseNode parseNode)
        {
            // No subtype selection happens; the node only has to be non-null.
            if (parseNode is null) throw new ArgumentNullException(nameof(parseNode));
            return new global::Google.Apis.Kiota.Gmail.Models.CseIdentity();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers()
        {
            return new Dictionary<string, Action<IParseNode>>
            {
                { "emailAddress", n => { EmailAddress = n.GetStringValue(); } },
                { "primaryKeyPairId", n => { PrimaryKeyPairId = n.GetStringValue(); } },
                { "signAndEncryptKeyPairs", n => { SignAndEncryptKeyPairs = n.GetObjectValue<global::Google.Apis.Kiota.Gmail.Models.SignAndEncryptKeyPairs>(global::Google.Apis.Kiota.Gmail.Models.SignAndEncryptKeyPairs.CreateFromDiscriminatorValue); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer)
        {
            if (writer is null) throw new ArgumentNullException(nameof(writer));
            // All three known fields are written, unlike CseKeyPair, which omits its read-only
            // ones.
            writer.WriteStringValue("emailAddress", EmailAddress);
            writer.WriteStringValue("primaryKeyPairId", PrimaryKeyPairId);
            // The nested object is handed to the writer as is, including when null.
            writer.WriteObjectValue<global::Google.Apis.Kiota.Gmail.Models.SignAndEncryptKeyPairs>("signAndEncryptKeyPairs", SignAndEncryptKeyPairs);
            // Extra members go after the known fields.
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
