using Microsoft.Kiota.Abstractions.Extensions;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Linq;
using Google.Apis.Kiota.Drive.Models;
namespace Google.Apis.Kiota.Drive.Models {
    /// <summary>
    /// A list of changes for a user.
    /// </summary>
    #pragma warning disable CS1591
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    public class ChangeList : IAdditionalDataHolder, IParsable
    #pragma warning restore CS1591
    {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>The list of changes. If nextPageToken is populated, then this list may be incomplete and an additional page of results should be fetched.</summary>
        #nullable enable
        public List<Change>? Changes { get; set; }
        #nullable restore
        /// <summary>Identifies what kind of resource this is. Value: the fixed string "drive#changeList".</summary>
        public string Kind { get; set; }
        /// <summary>The starting page token for future changes. This will be present only if the end of the current changes list has been reached.</summary>
        #nullable enable
        public string? NewStartPageToken { get; set; }
        #nullable restore
        /// <summary>The page token for the next page of changes. This will be absent if the end of the changes list has been reached. If the token is rejected for any reason, it should be discarded, and pagination should be restarted from the first page of results.</summary>
        #nullable enable
        public string? NextPageToken { get; set; }
        #nullable restore
        /// <summary>
        /// Instantiates a new <see cref="global::Google.Apis.Kiota.Drive.Models.ChangeList"/> and sets the default values.
        /// </summary>
        public ChangeList() {
            // Empty map for unknown fields. Kind is preset to "drive#changeList" and stays that
            // way unless the JSON supplies "kind".
            AdditionalData = new Dictionary<string, object>();
            Kind = "drive#changeList";
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::Google.Apis.Kiota.Drive.Models.ChangeList CreateFromDiscriminatorValue(IParseNode parseNode) {
            // The node is ignored. Every input yields a plain ChangeList.
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new global::Google.Apis.Kiota.Drive.Models.ChangeList();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers()
        {
            // A "changes" array becomes a List through AsList. An absent key leaves Changes null,
            // while an empty array gives an empty list. Callers must therefore handle both cases.
            return new Dictionary<string, Action<IParseNode>> {
                {"changes", n => { Changes = n.GetCollectionOfObjectValues<Change>(global::Google.Apis.Kiota.Drive.Models.Change.CreateFromDiscriminatorValue)?.AsList(); } },
                {"kind", n => { Kind = n.GetStringValue(); } },
                {"newStartPageToken", n => { NewStartPageToken = n.GetStringValue(); } },
                {"nextPageToken", n => { NextPageToken = n.GetStringValue(); } },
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
            // NextPageToken and NewStartPageToken are written as they stand. Only one is expected
            // to be set, according to the property notes, but nothing here enforces that.
            writer.WriteCollectionOfObjectValues<Change>("changes", Changes);
            writer.WriteStringValue("kind", Kind);
            writer.WriteStringValue("newStartPageToken", NewStartPageToken);
            writer.WriteStringValue("nextPageToken", NextPageToken);
            // Unknown fields are written after the named ones, so key order differs from the input
            // when extras are present.
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
