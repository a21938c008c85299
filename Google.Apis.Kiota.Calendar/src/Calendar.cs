using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
namespace Google.Apis.Kiota.Calendar.Models {
    [GeneratedCode("Kiota", "1.0.0")]
    #pragma warning disable CS1591
    public class Calendar : IAdditionalDataHolder, IParsable {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>The autoAcceptInvitations property</summary>
        public bool? AutoAcceptInvitations { get; set; }
        /// <summary>The conferenceProperties property</summary>
        public ConferenceProperties? ConferenceProperties { get; set; }
        /// <summary>The email of the owner of the calendar. Set only for secondary calendars. Read-only.</summary>
        public string? DataOwner { get; set; }
        /// <summary>Description of the calendar. Optional.</summary>
        public string? Description { get; set; }
        /// <summary>ETag of the resource.</summary>
        public string? Etag { get; set; }
        /// <summary>Identifier of the calendar.</summary>
        public string? Id { get; set; }
        /// <summary>Type of the resource ("calendar#calendar").</summary>
        public string? Kind { get; set; }
        /// <summary>The labelProperties property</summary>
        public LabelProperties? LabelProperties { get; set; }
        /// <summary>Geographic location of the calendar as free-form text. Optional.</summary>
        public string? Location { get; set; }
        /// <summary>Title of the calendar.</summary>
        public string? Summary { get; set; }
        /// <summary>The time zone of the calendar. Optional.</summary>
        public string? TimeZone { get; set; }
        /// <summary>
        /// Instantiates a new <see cref="global::Google.Apis.Kiota.Calendar.Models.Calendar"/> and sets the default values.
        /// </summary>
        public Calendar() {
            AdditionalData = new Dictionary<string, object>();
            Kind = "calendar#calendar";
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::Google.Apis.Kiota.Calendar.Models.Calendar CreateFromDiscriminatorValue(IParseNode parseNode) {
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new global::Google.Apis.Kiota.Calendar.Models.Calendar();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers() {
            return new Dictionary<string, Action<IParseNode>> {
                {"autoAcceptInvitations", n => { AutoAcceptInvitations = n.GetBoolValue(); } },
                {"conferenceProperties", n => { ConferenceProperties = n.GetObjectValue<ConferenceProperties>(global::Google.Apis.Kiota.Calendar.Models.ConferenceProperties.CreateFromDiscriminatorValue); } },
                {"dataOwner", n => { DataOwner = n.GetStringValue(); } },
                {"description", n => { Description = n.GetStringValue(); } },
                {"etag", n => { Etag = n.GetStringValue(); } },
                {"id", n => { Id = n.GetStringValue(); } },
                {"kind", n => { Kind = n.GetStringValue(); } },
                {"labelProperties", n => { LabelProperties = n.GetObjectValue<LabelProperties>(global::Google.Apis.Kiota.Calendar.Models.LabelProperties.CreateFromDiscriminatorValue); } },
                {"location", n => { Location = n.GetStringValue(); } },
                {"summary", n => { Summary = n.GetStringValue(); } },
                {"timeZone", n => { TimeZone = n.GetStringValue(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer) {
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            writer.WriteBoolValue("autoAcceptInvitations", AutoAcceptInvitations);
            writer.WriteObjectValue<ConferenceProperties>("conferenceProperties", ConferenceProperties);
            writer.WriteStringValue("dataOwner", DataOwner);
            writer.WriteStringValue("description", Description);
            writer.WriteStringValue("etag", Etag);
            writer.WriteStringValue("id", Id);
            writer.WriteStringValue("kind", Kind);
            writer.WriteObjectValue<LabelProperties>("labelProperties", LabelProperties);
            writer.WriteStringValue("location", Location);
            writer.WriteStringValue("summary", Summary);
            writer.WriteStringValue("timeZone", TimeZone);
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
#pragma warning restore CS1591
