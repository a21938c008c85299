#pragma warning disable CS0618
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
namespace Google.Apis.Kiota.Drive.Models {
    // Model for one icon of an app. Size is nullable, so a missing size stays null instead of
    // becoming 0. Fields without a matching deserializer are kept in AdditionalData.
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    #pragma warning disable CS1591
    public class AppIcons : IAdditionalDataHolder, IParsable {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>Category of the icon. Allowed values are: * application - icon for the application * document - icon for a file associated with the app * documentShared - icon for a shared file associated with the app</summary>
        public string Category { get; set; }
        /// <summary>URL for the icon.</summary>
        public string IconUrl { get; set; }
        /// <summary>Size of the icon. Represented as the maximum of the width and height.</summary>
        public int? Size { get; set; }
        /// <summary>
        /// Instantiates a new appIcons and sets the default values.
        /// </summary>
        public AppIcons() {
            // AdditionalData must exist before parsing, because unknown fields are stored in it.
            // There is no Kind default here, unlike App.
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="AppIcons"/></returns>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static AppIcons CreateFromDiscriminatorValue(IParseNode parseNode) {
            // This always returns a plain AppIcons. The only check is that the node is not null.
            if(parseNode == default) throw new ArgumentNullException(nameof(parseNode));
            return new AppIcons();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A IDictionary<string, Action<IParseNode>></returns>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers() {
            // Size is read as an int, so the JSON value must fit in an int. Category and IconUrl
            // are taken as raw strings, with no check against the allowed category values.
            return new Dictionary<string, Action<IParseNode>> {
                {"category", n => { Category = n.GetStringValue(); } },
                {"iconUrl", n => { IconUrl = n.GetStringValue(); } },
                {"size", n => { Size = n.GetIntValue(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer) {
            // Reject a null writer before any field is emitted.
            if (writer == null) {
                throw new ArgumentNullException(nameof(writer));
            }
            writer.WriteStringValue("category", Category);
            writer.WriteStringValue("iconUrl", IconUrl);
            writer.WriteIntValue("size", Size);
            // Unknown fields collected during parsing are echoed back after the known ones.
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
#pragma warning restore CS0618
