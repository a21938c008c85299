using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;

#pragma warning disable CS0618
namespace Google.Apis.Kiota.Gmail.Models
{
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    public partial class CsePrivateKeyMetadata : IAdditionalDataHolder, IParsable
    {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>An hardware_key_metadata property</summary>
        public global::Google.Apis.Kiota.Gmail.Models.HardwareKeyMetadata HardwareKeyMetadata { get; set; }
        /// <summary>An kacls_key_metadata property</summary>
        public global::Google.Apis.Kiota.Gmail.Models.KaclsKeyMetadata KaclsKeyMetadata { get; set; }
        /// <summary>An private_key_metadata_id property</summary>
        public string PrivateKeyMetadataId { get; private set; }
        /// <summary>
        /// Instantiates a new <see cref="global::Google.Apis.Kiota.Gmail.Models.CsePrivateKeyMetadata"/> and sets the default values.
        /// </summary>
        public CsePrivateKeyMetadata()
        {
            // Starts empty so unmapped members survive parsing.
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::Google.Apis.Kiota.Gmail.Models.CsePrivateKeyMetadata CreateFromDiscriminatorValue(IParseNode parseNode)
        {
            // The node is only checked for null; no discriminator is read.
            if (parseNode is null) throw new ArgumentNullException(nameof(parseNode));
            return new global::Google.Apis.Kiota.Gmail.Models.CsePrivateKeyMetadata();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers()
        {
            return new Dictionary<string, Action<IParseNode>>
            {
                { "hardwareKeyMetadata", n => { HardwareKeyMetadata = n.GetObjectValue<global::Google.Apis.Kiota.Gmail.Models.HardwareKeyMetadata>(global::Google.Apis.Kiota.Gmail.Models.HardwareKeyMetadata.CreateFromDiscriminatorValue); } },
                { "kaclsKeyMetadata", n => { KaclsKeyMetadata = n.GetObjectValue<global::Google.Apis.Kiota.Gmail.Models.KaclsKeyMetadata>(global::Google.Apis.Kiota.Gmail.Models.KaclsKeyMetadata.CreateFromDiscriminatorValue); } },
                { "privateKeyMetadataId", n => { PrivateKeyMetadataId = n.GetStringValue(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer)
        {
            // Both nested metadata objects are written, even when null; the id is never written.
            if (writer is null) throw new ArgumentNullException(nameof(writer));
            writer.WriteObjectValue<global::Google.Apis.Kiota.Gmail.Models.HardwareKeyMetadata>("hardwareKeyMetadata", HardwareKeyMetadata);
            writer.WriteObjectValue<global::Google.Apis.Kiota.Gmail.Models.KaclsKeyMetadata>("kaclsKeyMetadata", KaclsKeyMetadata);
            // Extra members follow the two nested objects.
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
