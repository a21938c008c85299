using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;

#pragma warning disable CS0618
namespace Google.Apis.Kiota.Gmail.Models
{
    /// <summary>
    /// Resource definition for Gmail filters. Filters apply to specific messages instead of an entire email thread.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    public partial class Filter : IAdditionalDataHolder, IParsable
    {
        /// <summary>Action that the filter performs.</summary>
        public global::Google.Apis.Kiota.Gmail.Models.FilterAction Action { get; set; }
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>Matching criteria for the filter.</summary>
        public global::Google.Apis.Kiota.Gmail.Models.FilterCriteria Criteria { get; set; }
        /// <summary>The server assigned ID of the filter.</summary>
        public string Id { get; set; }
        /// <summary>
        /// Instantiates a new <see cref="global::Google.Apis.Kiota.Gmail.Models.Filter"/> and sets the default values.
        /// </summary>
        public Filter()
        {
            // Criteria and Action start null; the rule wizard creates them when it fills them.
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="global::Google.Apis.Kiota.Gmail.Models.Filter"/></returns>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::Google.Apis.Kiota.Gmail.Models.Filter CreateFromDiscriminatorValue(IParseNode parseNode)
        {
            // No discriminator is read, so this always returns a plain instance.
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new global::Google.Apis.Kiota.Gmail.Models.Filter();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A IDictionary&lt;string, Action&lt;IParseNode&gt;&gt;</returns>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers()
        {
            return new Dictionary<string, Action<IParseNode>>
            {
                { "action", n => { Action = n.GetObjectValue<global::Google.Apis.Kiota.Gmail.Models.FilterAction>(global::Google.Apis.Kiota.Gmail.Models.FilterAction.CreateFromDiscriminatorValue); } },
                { "criteria", n => { Criteria = n.GetObjectValue<global::Google.Apis.Kiota.Gmail.Models.FilterCriteria>(global::Google.Apis.Kiota.Gmail.Models.FilterCriteria.CreateFromDiscriminatorValue); } },
                { "id", n => { Id = n.GetStringValue(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer)
        {
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            writer.WriteObjectValue<global::Google.Apis.Kiota.Gmail.Models.FilterAction>("action", Action);
            writer.WriteObjectValue<global::Google.Apis.Kiota.Gmail.Models.FilterCriteria>("criteria", Criteria);
            writer.WriteStringValue("id", Id);
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
#pragma warning restore CS0618
