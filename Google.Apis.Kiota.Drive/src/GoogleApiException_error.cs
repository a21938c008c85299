using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
namespace Google.Apis.Kiota.Models {
    /// <summary>
    /// The error object of a Google API error response.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    #pragma warning disable CS1591
    public class GoogleApiException_error : IAdditionalDataHolder, IParsable 
    #pragma warning restore CS1591
    {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>The HTTP status code of the error.</summary>
        public int? Code { get; set; }
        /// <summary>The description of the error.</summary>
        public string Message { get; set; }
        /// <summary>The canonical status name, for example NOT_FOUND.</summary>
        public string Status { get; set; }
        /// <summary>
        /// Instantiates a new <see cref="global::Google.Apis.Kiota.Models.GoogleApiException_error"/> and sets the default values.
        /// </summary>
        public GoogleApiException_error() {
            // The per-error details list is not typed and stays in AdditionalData.
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="global::Google.Apis.Kiota.Models.GoogleApiException_error"/></returns>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::Google.Apis.Kiota.Models.GoogleApiException_error CreateFromDiscriminatorValue(IParseNode parseNode) {
            // No discriminator is read, so this always returns a plain instance.
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new global::Google.Apis.Kiota.Models.GoogleApiException_error();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A IDictionary&lt;string, Action&lt;IParseNode&gt;&gt;</returns>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers() {
            return new Dictionary<string, Action<IParseNode>> {
                { "code", n => { Code = n.GetIntValue(); } },
                { "message", n => { Message = n.GetStringValue(); } },
                { "status", n => { Status = n.GetStringValue(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer) {
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            writer.WriteIntValue("code", Code);
            writer.WriteStringValue("message", Message);
            writer.WriteStringValue("status", Status);
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
