using Google.Apis.Kiota;
using Microsoft.Kiota.Abstractions.Extensions;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Google.Apis.Kiota.Drive.Models {
    // One page of shared drives, with a token for the next page when there is one.
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    #pragma warning disable CS1591
    public class DriveList : IAdditionalDataHolder, IParsable 
    #pragma warning restore CS1591
    {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>The list of shared drives. If nextPageToken is populated, then this list may be incomplete and an additional page of results should be fetched.</summary>
        public List<Drive>? Drives { get; set; }
        /// <summary>This is always drive#driveList</summary>
        public string? Kind { get; set; }
        /// <summary>The page token for the next page of shared drives. This will be absent if the end of the list has been reached. If the token is rejected for any reason, it should be discarded, and pagination should be restarted from the first page of results.</summary>
        public string? NextPageToken { get; set; }
        /// <summary>
        /// Instantiates a new DriveList and sets the default values.
        /// </summary>
        public DriveList() {
            AdditionalData = new Dictionary<string, object>();
            // The default kind is set here, so a new list writes "drive#driveList" until a payload
            // replaces it.
            Kind = "drive#driveList";
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="DriveList"/></returns>
        public static DriveList CreateFromDiscriminatorValue(IParseNode parseNode) {
            // Only a null check; the result is always a new DriveList with Kind preset.
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new DriveList();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A IDictionary&lt;string, Action&lt;IParseNode&gt;&gt;</returns>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers() {
            return new Dictionary<string, Action<IParseNode>> {
                {"drives", n => { Drives = n.GetCollectionOfObjectValues<Drive>(Drive.CreateFromDiscriminatorValue)?.AsList(); } },
                {"kind", n => { Kind = n.GetStringValue(); } },
                {"nextPageToken", n => { NextPageToken = n.GetStringValue(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer) {
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            // Each drive in the list is written through its own Serialize method, in list order.
            writer.WriteCollectionOfObjectValues<Drive>("drives", Drives);
            writer.WriteStringValue("kind", Kind);
            // NextPageToken is written only as given; this class does not check whether it is
            // present.
            writer.WriteStringValue("nextPageToken", NextPageToken);
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
