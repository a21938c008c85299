using Microsoft.Kiota.Abstractions.Extensions;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Google.Apis.Kiota.Drive.Models {
    // Model for one page of permissions. Fields with no property here are kept in AdditionalData
    // and written back out.
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    #pragma warning disable CS1591
    public class PermissionList : IAdditionalDataHolder, IParsable 
    #pragma warning restore CS1591
    {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>This is always drive#permissionList.</summary>
#nullable enable
        public string? Kind { get; set; }
        /// <summary>The page token for the next page of permissions. This field will be absent if the end of the permissions list has been reached. If the token is rejected for any reason, it should be discarded, and pagination should be restarted from the first page of results.</summary>
        public string? NextPageToken { get; set; }
        /// <summary>The list of permissions.</summary>
        public List<global::Google.Apis.Kiota.Drive.Models.Permission>? Permissions { get; set; }
#nullable restore
#nullable disable
        /// <summary>
        /// Instantiates a new <see cref="global::Google.Apis.Kiota.Drive.Models.PermissionList"/> and sets the default values.
        /// </summary>
        public PermissionList()
        {
            // Kind is preset, and a "kind" field in the JSON overwrites it. AdditionalData starts
            // empty rather than null.
            AdditionalData = new Dictionary<string, object>();
            Kind = "drive#permissionList";
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::Google.Apis.Kiota.Drive.Models.PermissionList CreateFromDiscriminatorValue(IParseNode parseNode)
        {
            // No discriminator is read, so this always returns a plain PermissionList.
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new global::Google.Apis.Kiota.Drive.Models.PermissionList();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers()
        {
            // Each permission in the array is built through
            // Permission.CreateFromDiscriminatorValue. If the array is absent, Permissions stays
            // null; it does not become an empty list.
            return new Dictionary<string, Action<IParseNode>>
            {
                {"kind", n => { Kind = n.GetStringValue(); } },
                {"nextPageToken", n => { NextPageToken = n.GetStringValue(); } },
                {"permissions", n => { Permissions = n.GetCollectionOfObjectValues<global::Google.Apis.Kiota.Drive.Models.Permission>(global::Google.Apis.Kiota.Drive.Models.Permission.CreateFromDiscriminatorValue)?.AsList(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer)
        {
            // A null NextPageToken means there are no more pages. Callers page by sending the
            // token back until it is absent.
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            writer.WriteStringValue("kind", Kind);
            writer.WriteStringValue("nextPageToken", NextPageToken);
            writer.WriteCollectionOfObjectValues<global::Google.Apis.Kiota.Drive.Models.Permission>("permissions", Permissions);
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
