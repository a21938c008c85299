using Microsoft.Kiota.Abstractions.Extensions;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Google.Apis.Kiota.Drive.Models {
    // Model for one page of replies. Fields with no property here are kept in AdditionalData and
    // written back out.
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    #pragma warning disable CS1591
    public class ReplyList : IAdditionalDataHolder, IParsable 
    #pragma warning restore CS1591
    {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>This is always drive#replyList.</summary>
#nullable enable
        public string? Kind { get; set; }
        /// <summary>The page token for the next page of replies. This field will be absent if the end of the replies list has been reached. If the token is rejected for any reason, it should be discarded, and pagination should be restarted from the first page of results.</summary>
        public string? NextPageToken { get; set; }
        /// <summary>The list of replies.</summary>
        public List<global::Google.Apis.Kiota.Drive.Models.Reply>? Replies { get; set; }
#nullable restore
#nullable disable
        /// <summary>
        /// Instantiates a new <see cref="global::Google.Apis.Kiota.Drive.Models.ReplyList"/> and sets the default values.
        /// </summary>
        public ReplyList()
        {
            // Kind is preset, and a "kind" field in the JSON overwrites it.
            AdditionalData = new Dictionary<string, object>();
            Kind = "drive#replyList";
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::Google.Apis.Kiota.Drive.Models.ReplyList CreateFromDiscriminatorValue(IParseNode parseNode)
        {
            // No discriminator is read, so this always returns a plain ReplyList.
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new global::Google.Apis.Kiota.Drive.Models.ReplyList();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers()
        {
            // Each reply is built through Reply.CreateFromDiscriminatorValue. If the array is
            // absent, Replies stays null.
            return new Dictionary<string, Action<IParseNode>>
            {
                {"kind", n => { Kind = n.GetStringValue(); } },
                {"nextPageToken", n => { NextPageToken = n.GetStringValue(); } },
                {"replies", n => { Replies = n.GetCollectionOfObjectValues<global::Google.Apis.Kiota.Drive.Models.Reply>(global::Google.Apis.Kiota.Drive.Models.Reply.CreateFromDiscriminatorValue)?.AsList(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer)
        {
            // A null NextPageToken marks the last page. A rejected token means paging should start
            // again from the first page.
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            writer.WriteStringValue("kind", Kind);
            writer.WriteStringValue("nextPageToken", NextPageToken);
            writer.WriteCollectionOfObjectValues<global::Google.Apis.Kiota.Drive.Models.Reply>("replies", Replies);
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
