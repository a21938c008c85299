using Google.Apis.Kiota;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
namespace Google.Apis.Kiota.Drive.Models {
    // Data model for a pair of download and copy flags, one for readers and one for writers.
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    #pragma warning disable CS1591
    public class DownloadRestriction : IAdditionalDataHolder, IParsable 
    #pragma warning restore CS1591
    {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>Whether download and copy is restricted for readers.</summary>
        public bool? RestrictedForReaders { get; set; }
        /// <summary>Whether download and copy is restricted for writers.</summary>
        public bool? RestrictedForWriters { get; set; }
        /// <summary>
        /// Instantiates a new DownloadRestriction and sets the default values.
        /// </summary>
        public DownloadRestriction() {
            // The dictionary is created here so a parsed object can always keep fields that have
            // no property.
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="DownloadRestriction"/></returns>
        public static DownloadRestriction CreateFromDiscriminatorValue(IParseNode parseNode) {
            // The argument is only checked for null; no field is read to pick a subtype.
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new DownloadRestriction();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A IDictionary&lt;string, Action&lt;IParseNode&gt;&gt;</returns>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers() {
            // Both flags are nullable, so a field that is absent stays null, which is not the same
            // as false.
            return new Dictionary<string, Action<IParseNode>> {
                {"restrictedForReaders", n => { RestrictedForReaders = n.GetBoolValue(); } },
                {"restrictedForWriters", n => { RestrictedForWriters = n.GetBoolValue(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer) {
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            writer.WriteBoolValue("restrictedForReaders", RestrictedForReaders);
            writer.WriteBoolValue("restrictedForWriters", RestrictedForWriters);
            // Extra fields follow the two flags so they are not lost when the object is sent back.
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
