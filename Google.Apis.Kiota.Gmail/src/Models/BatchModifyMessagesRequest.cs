using Microsoft.Kiota.Abstractions.Extensions;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;

#pragma warning disable CS0618
namespace Google.Apis.Kiota.Gmail.Models
{
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    public partial class BatchModifyMessagesRequest : IAdditionalDataHolder, IParsable
    {
        /// <summary>An add_classification_labels property</summary>
        public List<global::Google.Apis.Kiota.Gmail.Models.ClassificationLabelValue> AddClassificationLabels { get; set; }
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>An add_label_ids property</summary>
        public List<string> AddLabelIds { get; set; }
        /// <summary>An ids property</summary>
        public List<string> Ids { get; set; }
        /// <summary>An remove_classification_label_ids property</summary>
        public List<string> RemoveClassificationLabelIds { get; set; }
        /// <summary>An remove_label_ids property</summary>
        public List<string> RemoveLabelIds { get; set; }
        /// <summary>
        /// Instantiates a new <see cref="global::Google.Apis.Kiota.Gmail.Models.BatchModifyMessagesRequest"/> and sets the default values.
        /// </summary>
        public BatchModifyMessagesRequest()
        {
            // Starts empty so unknown members found on parse are kept for serialization.
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::Google.Apis.Kiota.Gmail.Models.BatchModifyMessagesRequest CreateFromDiscriminatorValue(IParseNode parseNode)
        {
            // The node is only checked for null; a plain instance is always returned.
            if (parseNode is null) throw new ArgumentNullException(nameof(parseNode));
            return new global::Google.Apis.Kiota.Gmail.Models.BatchModifyMessagesRequest();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers()
        {
            // Each list is parsed on its own; a missing or null member leaves that property null,
            // not empty.
            return new Dictionary<string, Action<IParseNode>>
            {
                { "addClassificationLabels", n => { AddClassificationLabels = n.GetCollectionOfObjectValues<global::Google.Apis.Kiota.Gmail.Models.ClassificationLabelValue>(global::Google.Apis.Kiota.Gmail.Models.ClassificationLabelValue.CreateFromDiscriminatorValue)?.AsList(); } },
                { "addLabelIds", n => { AddLabelIds = n.GetCollectionOfPrimitiveValues<string>()?.AsList(); } },
                { "ids", n => { Ids = n.GetCollectionOfPrimitiveValues<string>()?.AsList(); } },
                { "removeClassificationLabelIds", n => { RemoveClassificationLabelIds = n.GetCollectionOfPrimitiveValues<string>()?.AsList(); } },
                { "removeLabelIds", n => { RemoveLabelIds = n.GetCollectionOfPrimitiveValues<string>()?.AsList(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer)
        {
            if (writer is null) throw new ArgumentNullException(nameof(writer));
            // Every list is passed to the writer whether set or not; the class itself checks none
            // of them.
            writer.WriteCollectionOfObjectValues<global::Google.Apis.Kiota.Gmail.Models.ClassificationLabelValue>("addClassificationLabels", AddClassificationLabels);
            writer.WriteCollectionOfPrimitiveValues<string>("addLabelIds", AddLabelIds);
            writer.WriteCollectionOfPrimitiveValues<string>("ids", Ids);
            // Classification labels are added as whole objects but removed by id only, so the two
            // lists have different element types.
            writer.WriteCollectionOfPrimitiveValues<string>("removeClassificationLabelIds", RemoveClassificationLabelIds);
            writer.WriteCollectionOfPrimitiveValues<string>("removeLabelIds", RemoveLabelIds);
            // Extra members go last, after all five known lists.
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
