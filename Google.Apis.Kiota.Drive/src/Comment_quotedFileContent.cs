using Google.Apis.Kiota;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
namespace Google.Apis.Kiota.Drive.Models {
    // Data model for the quoted part of a comment's file content; it reads and writes only
    // "mimeType" and "value", and any other field lands in AdditionalData.
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    #pragma warning disable CS1591
    public class Comment_quotedFileContent : IAdditionalDataHolder, IParsable 
    #pragma warning restore CS1591
    {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>The mimeType property</summary>
        public string? MimeType { get; set; }
        /// <summary>The value property</summary>
        public string? Value { get; set; }
        /// <summary>
        /// Instantiates a new Comment_quotedFileContent and sets the default values.
        /// </summary>
        public Comment_quotedFileContent() {
            // AdditionalData starts empty so WriteAdditionalData and the parser can always use it
            // without a null check.
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="Comment_quotedFileContent"/></returns>
        public static Comment_quotedFileContent CreateFromDiscriminatorValue(IParseNode parseNode) {
            // The node is only checked for null; no discriminator is read, so this always returns
            // a plain instance of this class.
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new Comment_quotedFileContent();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A IDictionary&lt;string, Action&lt;IParseNode&gt;&gt;</returns>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers() {
            // A new dictionary is built on each call, and each entry writes straight into this
            // instance's properties as its key is met.
            return new Dictionary<string, Action<IParseNode>> {
                {"mimeType", n => { MimeType = n.GetStringValue(); } },
                {"value", n => { Value = n.GetStringValue(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer) {
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            writer.WriteStringValue("mimeType", MimeType);
            writer.WriteStringValue("value", Value);
            // Unknown fields are written last, after the known ones, so a value read earlier goes
            // back out with the object.
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
