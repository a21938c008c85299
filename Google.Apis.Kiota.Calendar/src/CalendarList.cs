using Microsoft.Kiota.Abstractions.Extensions;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
namespace Google.Apis.Kiota.Calendar.Models {
    [GeneratedCode("Kiota", "1.0.0")]
    #pragma warning disable CS1591
    public class CalendarList : IAdditionalDataHolder, IParsable {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>ETag of the collection.</summary>
        public string? Etag { get; set; }
        /// <summary>Calendars that are present on the user's calendar list.</summary>
        public List<CalendarListEntry>? Items { get; set; }
        /// <summary>Type of the collection ("calendar#calendarList").</summary>
        public string? Kind { get; set; }
        /// <summary>Token used to access the next page of this result. Omitted if no further results are available, in which case nextSyncToken is provided.</summary>
        public string? NextPageToken { get; set; }
        /// <summary>Token used at a later point in time to retrieve only the entries that have changed since this result was returned. Omitted if further results are available, in which case nextPageToken is provided.</summary>
        public string? NextSyncToken { get; set; }
        /// <summary>
        /// Instantiates a new <see cref="global::Google.Apis.Kiota.Calendar.Models.CalendarList"/> and sets the default values.
        /// </summary>
        public CalendarList() {
            AdditionalData = new Dictionary<string, object>();
            Kind = "calendar#calendarList";
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::Google.Apis.Kiota.Calendar.Models.CalendarList CreateFromDiscriminatorValue(IParseNode parseNode) {
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new global::Google.Apis.Kiota.Calendar.Models.CalendarList();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers() {
            return new Dictionary<string, Action<IParseNode>> {
                {"etag", n => { Etag = n.GetStringValue(); } },
                {"items", n => { Items = n.GetCollectionOfObjectValues<global::Google.Apis.Kiota.Calendar.Models.CalendarListEntry>(global::Google.Apis.Kiota.Calendar.Models.CalendarListEntry.CreateFromDiscriminatorValue)?.AsList(); } },
                {"kind", n => { Kind = n.GetStringValue(); } },
                {"nextPageToken", n => { NextPageToken = n.GetStringValue(); } },
                {"nextSyncToken", n => { NextSyncToken = n.GetStringValue(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer) {
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            writer.WriteStringValue("etag", Etag);
            writer.WriteCollectionOfObjectValues<global::Google.Apis.Kiota.Calendar.Models.CalendarListEntry>("items", Items);
            writer.WriteStringValue("kind", Kind);
            writer.WriteStringValue("nextPageToken", NextPageToken);
            writer.WriteStringValue("nextSyncToken", NextSyncToken);
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
#pragma warning restore CS1591
