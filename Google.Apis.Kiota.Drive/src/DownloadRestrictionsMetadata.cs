using Google.Apis.Kiota;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
namespace Google.Apis.Kiota.Drive.Models {
    // Data model pairing the item's own download restriction with the effective one; both use the
    // DownloadRestriction model.
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    #pragma warning disable CS1591
    public class DownloadRestrictionsMetadata : IAdditionalDataHolder, IParsable 
    #pragma warning restore CS1591
    {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>The effective download restriction applied to this file.</summary>
        public DownloadRestriction? EffectiveDownloadRestrictionWithContext { get; set; }
        /// <summary>The download restriction for this item.</summary>
        public DownloadRestriction? ItemDownloadRestriction { get; set; }
        /// <summary>
        /// Instantiates a new DownloadRestrictionsMetadata and sets the default values.
        /// </summary>
        public DownloadRestrictionsMetadata() {
            // Starting empty lets unknown fields from the payload be stored here.
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="DownloadRestrictionsMetadata"/></returns>
        public static DownloadRestrictionsMetadata CreateFromDiscriminatorValue(IParseNode parseNode) {
            // Only a null check; the same class is always built.
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new DownloadRestrictionsMetadata();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A IDictionary&lt;string, Action&lt;IParseNode&gt;&gt;</returns>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers() {
            // Both nested objects are built through DownloadRestriction's factory, so each keeps
            // its own unknown fields.
            return new Dictionary<string, Action<IParseNode>> {
                {"effectiveDownloadRestrictionWithContext", n => { EffectiveDownloadRestrictionWithContext = n.GetObjectValue<DownloadRestriction>(DownloadRestriction.CreateFromDiscriminatorValue); } },
                {"itemDownloadRestriction", n => { ItemDownloadRestriction = n.GetObjectValue<DownloadRestriction>(DownloadRestriction.CreateFromDiscriminatorValue); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer) {
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            // Nested objects are written through their own Serialize methods, one after the other,
            // in the same order they are declared.
            writer.WriteObjectValue<DownloadRestriction>("effectiveDownloadRestrictionWithContext", EffectiveDownloadRestrictionWithContext);
            writer.WriteObjectValue<DownloadRestriction>("itemDownloadRestriction", ItemDownloadRestriction);
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
