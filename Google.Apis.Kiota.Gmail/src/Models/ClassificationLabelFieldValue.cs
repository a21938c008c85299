using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;

#pragma warning disable CS0618
namespace Google.Apis.Kiota.Gmail.Models
{
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    public partial class ClassificationLabelFieldValue : IAdditionalDataHolder, IParsable
    {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>An field_id property</summary>
        public string FieldId { get; set; }
        /// <summary>An selection property</summary>
        public string Selection { get; set; }
        /// <summary>
        /// Instantiates a new <see cref="global::Google.Apis.Kiota.Gmail.Models.ClassificationLabelFieldValue"/> and sets the default values.
        /// </summary>
        public ClassificationLabelFieldValue()
        {
            // Starts empty so members not mapped below are kept and written back.
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::Google.Apis.Kiota.Gmail.Models.ClassificationLabelFieldValue CreateFromDiscriminatorValue(IParseNode parseNode)
        {
            // No discriminator is read; the node only has to be non-null.
            if (parseNode is null) throw new ArgumentNullException(nameof(parseNode));
            return new global::Google.Apis.Kiota.Gmail.Models.ClassificationLabelFieldValue();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers()
        {
            // Only fieldId and selection are mapped; anything else the parser meets is not set by
            // this table.
            return new Dictionary<string, Action<IParseNode>>
            {
                { "fieldId", n => { FieldId = n.GetStringValue(); } },
                { "selection", n => { Selection = n.GetStringValue(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer)
        {
            if (writer is null) throw new ArgumentNullException(nameof(writer));
            // Both strings are passed to the writer even when null.
            writer.WriteStringValue("fieldId", FieldId);
            writer.WriteStringValue("selection", Selection);
            // Extra members follow the two known fields.
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
