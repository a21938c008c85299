using Microsoft.Kiota.Abstractions.Extensions;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using Google.Apis.Kiota.Drive.Models;
namespace Google.Apis.Kiota.Drive.Models {
    #pragma warning disable CS1591
    /// <summary>
    /// One page of comments. A non-null NextPageToken means more pages follow.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    public class CommentList : IAdditionalDataHolder, IParsable
    #pragma warning restore CS1591
    {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        #nullable enable
        /// <summary>
        /// Null when "comments" is absent, and an empty list when the array is empty.
        /// </summary>
        public List<Comment>? Comments { get; set; }
        #nullable restore
        /// <summary>Identifies what kind of resource this is. Value: the fixed string "drive#commentList".</summary>
        public string Kind { get; set; }
        #nullable enable
        /// <summary>
        /// Holds the token for the next page. It is null once the last page is reached.
        /// </summary>
        public string? NextPageToken { get; set; }
        #nullable restore
        /// <summary>
        /// Instantiates a new <see cref="global::Google.Apis.Kiota.Drive.Models.CommentList"/> and sets the default values.
        /// </summary>
        public CommentList() {
            // Empty map for unknown fields. Kind is preset to "drive#commentList".
            AdditionalData = new Dictionary<string, object>();
            Kind = "drive#commentList";
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::Google.Apis.Kiota.Drive.Models.CommentList CreateFromDiscriminatorValue(IParseNode parseNode) {
            // The node is ignored. Every input yields a plain CommentList.
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new global::Google.Apis.Kiota.Drive.Models.CommentList();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers()
        {
            // Each comment in the array is built through Comment's own factory and field map.
            return new Dictionary<string, Action<IParseNode>> {
                {"comments", n => { Comments = n.GetCollectionOfObjectValues<Comment>(global::Google.Apis.Kiota.Drive.Models.Comment.CreateFromDiscriminatorValue)?.AsList(); } },
                {"kind", n => { Kind = n.GetStringValue(); } },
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
            // Each comment is written through Comment.Serialize, so assignee and mention fields
            // are left out of every entry.
            writer.WriteCollectionOfObjectValues<Comment>("comments", Comments);
            writer.WriteStringValue("kind", Kind);
            writer.WriteStringValue("nextPageToken", NextPageToken);
            // Unknown fields are written last.
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
