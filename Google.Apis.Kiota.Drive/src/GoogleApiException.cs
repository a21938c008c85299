using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
namespace Google.Apis.Kiota.Models {
    /// <summary>
    /// The error body of a Google API response with a 4XX or 5XX status code, raised by the request builders.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    #pragma warning disable CS1591
    public class GoogleApiException : ApiException, IAdditionalDataHolder, IParsable 
    #pragma warning restore CS1591
    {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>The error object of the response.</summary>
        public global::Google.Apis.Kiota.Models.GoogleApiException_error? Error { get; set; }
        /// <summary>The primary error message.</summary>
        public override string Message { get => Error?.Message ?? base.Message; }
        /// <summary>
        /// Instantiates a new <see cref="global::Google.Apis.Kiota.Models.GoogleApiException"/> and sets the default values.
        /// </summary>
        public GoogleApiException() {
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="global::Google.Apis.Kiota.Models.GoogleApiException"/></returns>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::Google.Apis.Kiota.Models.GoogleApiException CreateFromDiscriminatorValue(IParseNode parseNode) {
            // The request adapter calls this for any 4XX or 5XX body ("XXX" in the error mapping)
            // and sets the status code and headers on the result before throwing it.
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new global::Google.Apis.Kiota.Models.GoogleApiException();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A IDictionary&lt;string, Action&lt;IParseNode&gt;&gt;</returns>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers() {
            return new Dictionary<string, Action<IParseNode>> {
                {"error", n => { Error = n.GetObjectValue<global::Google.Apis.Kiota.Models.GoogleApiException_error>(global::Google.Apis.Kiota.Models.GoogleApiException_error.CreateFromDiscriminatorValue); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer) {
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            writer.WriteObjectValue<global::Google.Apis.Kiota.Models.GoogleApiException_error>("error", Error);
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
