using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
namespace Google.Apis.Kiota.Drive.Models {
    /// <summary>
    /// Additional parameters controlling delivery channel behavior. Optional.
    /// </summary>
    #pragma warning disable CS1591
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    public class Channel_params : IAdditionalDataHolder, IParsable
    #pragma warning restore CS1591
    {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>
        /// Instantiates a new <see cref="global::Google.Apis.Kiota.Drive.Models.Channel_params"/> and sets the default values.
        /// </summary>
        public Channel_params() {
            // This type declares no fields of its own. Every key of the "params" object is kept in
            // this map, which makes the map the only place the delivery parameters are stored.
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::Google.Apis.Kiota.Drive.Models.Channel_params CreateFromDiscriminatorValue(IParseNode parseNode) {
            // The node is ignored. Every input yields a plain Channel_params.
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new global::Google.Apis.Kiota.Drive.Models.Channel_params();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers()
        {
            // An empty field map means every incoming key is treated as unknown. Each one
            // therefore goes to AdditionalData unchanged.
            return new Dictionary<string, Action<IParseNode>> {
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer)
        {
            // Fail fast on a missing writer.
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            // Writing the map is the whole payload. An empty map gives an empty JSON object.
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
