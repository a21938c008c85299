using Microsoft.Kiota.Abstractions.Extensions;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;

#pragma warning disable CS0618
namespace Google.Apis.Kiota.Gmail.Models
{
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    public partial class ClassificationLabelValue : IAdditionalDataHolder, IParsable
    {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>An fields property</summary>
        public List<global::Google.Apis.Kiota.Gmail.Models.ClassificationLabelFieldValue> Fields { get; set; }
        /// <summary>An label_id property</summary>
        public string LabelId { get; set; }
        /// <summary>
        /// Instantiates a new <see cref="global::Google.Apis.Kiota.Gmail.Models.ClassificationLabelValue"/> and sets the default values.
        /// </summary>
        public ClassificationLabelValue()
        {
            // Starts empty so unmapped members survive a round trip.
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::Google.Apis.Kiota.Gmail.Models.ClassificationLabelValue CreateFromDiscriminatorValue(IParseNode parseNode)
        {
            // The node is only checked for null before a plain instance is returned.
            if (parseNode is null) throw new ArgumentNullException(nameof(parseNode));
            return new global::Google.Apis.Kiota.Gmail.Models.ClassificationLabelValue();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers()
        {
            return new Dictionary<string, Action<IParseNode>>
            {
                { "fields", n => { Fields = n.GetCollectionOfObjectValues<global::Google.Apis.Kiota.Gmail.Models.ClassificationLabelFieldValue>(global::Google.Apis.Kiota.Gmail.Models.ClassificationLabelFieldValue.CreateFromDiscriminatorValue)?.AsList(); } },
                { "labelId", n => { LabelId = n.GetStringValue(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer)
        {
            if (writer is null) throw new ArgumentNullException(nameof(writer));
            // The nested list goes first, then the label id; each element serializes itself.
            writer.WriteCollectionOfObjectValues<global::Google.Apis.Kiota.Gmail.Models.ClassificationLabelFieldValue>("fields", Fields);
            writer.WriteStringValue("labelId", LabelId);
            // Extra members are written after the known fields.
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
