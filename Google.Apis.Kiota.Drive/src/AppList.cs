#pragma warning disable CS0618
using Microsoft.Kiota.Abstractions.Extensions;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
namespace Google.Apis.Kiota.Drive.Models {
    // Model for a list of apps. It keeps DefaultAppIds in the order received, which the property
    // comment describes as lowest to highest priority, so that order must be preserved.
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    #pragma warning disable CS1591
    public class AppList : IAdditionalDataHolder, IParsable {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>List of app IDs that the user has specified to use by default. The list is in reverse-priority order (lowest to highest).</summary>
        public List<string> DefaultAppIds { get; set; }
        /// <summary>The list of apps.</summary>
        public List<App> Items { get; set; }
        /// <summary>The type of the resource.</summary>
        public string Kind { get; set; }
        /// <summary>A link back to this list.</summary>
        public string SelfLink { get; set; }
        /// <summary>
        /// Instantiates a new appList and sets the default values.
        /// </summary>
        public AppList() {
            // AdditionalData must be non-null, because unknown fields are added to it during
            // parsing and written back by Serialize.
            AdditionalData = new Dictionary<string, object>();
            // This is a default only. It is replaced by whatever "kind" value the payload carries,
            // including null.
            Kind = "drive#appList";
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="AppList"/></returns>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static AppList CreateFromDiscriminatorValue(IParseNode parseNode) {
            // There is no subtype selection, so the result is always a plain AppList.
            if(parseNode == default) throw new ArgumentNullException(nameof(parseNode));
            return new AppList();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A IDictionary<string, Action<IParseNode>></returns>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers() {
            // Items are built through App's own factory, so each entry gets App's defaults and
            // then its own fields. An absent list stays null rather than empty.
            return new Dictionary<string, Action<IParseNode>> {
                {"defaultAppIds", n => { DefaultAppIds = n.GetCollectionOfPrimitiveValues<string>()?.AsList(); } },
                {"items", n => { Items = n.GetCollectionOfObjectValues<App>(App.CreateFromDiscriminatorValue)?.AsList(); } },
                {"kind", n => { Kind = n.GetStringValue(); } },
                {"selfLink", n => { SelfLink = n.GetStringValue(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer) {
            // Fail before writing when no writer is given.
            if (writer == null) {
                throw new ArgumentNullException(nameof(writer));
            }
            // Lists are written in their current order, so any reordering of DefaultAppIds changes
            // the priority that is sent.
            writer.WriteCollectionOfPrimitiveValues<string>("defaultAppIds", DefaultAppIds);
            writer.WriteCollectionOfObjectValues<App>("items", Items);
            writer.WriteStringValue("kind", Kind);
            writer.WriteStringValue("selfLink", SelfLink);
            // Unknown fields are written after the known ones.
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
#pragma warning restore CS0618
