using Microsoft.Kiota.Abstractions.Extensions;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Linq;
namespace Google.Apis.Kiota.Calendar.Models {
    [GeneratedCode("Kiota", "1.0.0")]
    #pragma warning disable CS1591
    public class CalendarListEntry : IAdditionalDataHolder, IParsable {
        /// <summary>The effective access role that the authenticated user has on the calendar. Read-only. Possible values are: - "freeBusyReader" - Provides read access to free/busy information. - "reader" - Provides read access to the calendar. Private events will appear to users with reader access, but event details will be hidden. - "writer" - Provides read and write access to the calendar. Private events will appear to users with writer access, and event details will be visible. - "owner" - Provides ownership of the calendar. This role has all of the permissions of the writer role with the additional ability to see and manipulate ACLs.</summary>
        public string? AccessRole { get; set; }
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>The autoAcceptInvitations property</summary>
        public bool? AutoAcceptInvitations { get; set; }
        /// <summary>The main color of the calendar in the format "#0088aa". This property supersedes the index-based colorId property. To set or change this property, you need to specify colorRgbFormat=true in the parameters of the insert, update and patch methods. Optional.</summary>
        public string? BackgroundColor { get; set; }
        /// <summary>The color of the calendar. This is an ID referring to an entry in the calendar section of the colors definition. This property is superseded by the backgroundColor and foregroundColor properties and can be ignored when using these properties. Optional.</summary>
        public string? ColorId { get; set; }
        /// <summary>The conferenceProperties property</summary>
        public ConferenceProperties? ConferenceProperties { get; set; }
        /// <summary>The email of the owner of the calendar. Set only for secondary calendars. Read-only.</summary>
        public string? DataOwner { get; set; }
        /// <summary>The default reminders that the authenticated user has for this calendar.</summary>
        public List<EventReminder>? DefaultReminders { get; set; }
        /// <summary>Whether this calendar list entry has been deleted from the calendar list. Read-only. Optional. The default is False.</summary>
        public bool? Deleted { get; set; }
        /// <summary>Description of the calendar. Optional. Read-only.</summary>
        public string? Description { get; set; }
        /// <summary>ETag of the resource.</summary>
        public string? Etag { get; set; }
        /// <summary>The foreground color of the calendar in the format "#ffffff". This property supersedes the index-based colorId property. To set or change this property, you need to specify colorRgbFormat=true in the parameters of the insert, update and patch methods. Optional.</summary>
        public string? ForegroundColor { get; set; }
        /// <summary>Whether the calendar has been hidden from the list. Optional. The default is False.</summary>
        public bool? Hidden { get; set; }
        /// <summary>Identifier of the calendar.</summary>
        public string? Id { get; set; }
        /// <summary>Type of the resource ("calendar#calendarListEntry").</summary>
        public string? Kind { get; set; }
        /// <summary>Geographic location of the calendar as free-form text. Optional. Read-only.</summary>
        public string? Location { get; set; }
        /// <summary>The notificationSettings property</summary>
        public CalendarListEntry_notificationSettings? NotificationSettings { get; set; }
        /// <summary>Whether the calendar is the primary calendar of the authenticated user. Read-only. Optional. The default is False.</summary>
        public bool? Primary { get; set; }
        /// <summary>Whether the calendar content shows up in the calendar UI. Optional. The default is False.</summary>
        public bool? Selected { get; set; }
        /// <summary>Title of the calendar. Read-only.</summary>
        public string? Summary { get; set; }
        /// <summary>The summary that the authenticated user has set for this calendar. Optional.</summary>
        public string? SummaryOverride { get; set; }
        /// <summary>The time zone of the calendar. Optional. Read-only.</summary>
        public string? TimeZone { get; set; }
        /// <summary>
        /// Instantiates a new <see cref="global::Google.Apis.Kiota.Calendar.Models.CalendarListEntry"/> and sets the default values.
        /// </summary>
        public CalendarListEntry() {
            AdditionalData = new Dictionary<string, object>();
            Deleted = false;
            Hidden = false;
            Kind = "calendar#calendarListEntry";
            Primary = false;
            Selected = false;
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::Google.Apis.Kiota.Calendar.Models.CalendarListEntry CreateFromDiscriminatorValue(IParseNode parseNode) {
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new global::Google.Apis.Kiota.Calendar.Models.CalendarListEntry();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers() {
            return new Dictionary<string, Action<IParseNode>> {
                {"accessRole", n => { AccessRole = n.GetStringValue(); } },
                {"autoAcceptInvitations", n => { AutoAcceptInvitations = n.GetBoolValue(); } },
                {"backgroundColor", n => { BackgroundColor = n.GetStringValue(); } },
                {"colorId", n => { ColorId = n.GetStringValue(); } },
                {"conferenceProperties", n => { ConferenceProperties = n.GetObjectValue<ConferenceProperties>(global::Google.Apis.Kiota.Calendar.Models.ConferenceProperties.CreateFromDiscriminatorValue); } },
                {"dataOwner", n => { DataOwner = n.GetStringValue(); } },
                {"defaultReminders", n => { DefaultReminders = n.GetCollectionOfObjectValues<global::Google.Apis.Kiota.Calendar.Models.EventReminder>(global::Google.Apis.Kiota.Calendar.Models.EventReminder.CreateFromDiscriminatorValue)?.AsList(); } },
                {"deleted", n => { Deleted = n.GetBoolValue(); } },
                {"description", n => { Description = n.GetStringValue(); } },
                {"etag", n => { Etag = n.GetStringValue(); } },
                {"foregroundColor", n => { ForegroundColor = n.GetStringValue(); } },
                {"hidden", n => { Hidden = n.GetBoolValue(); } },
                {"id", n => { Id = n.GetStringValue(); } },
                {"kind", n => { Kind = n.GetStringValue(); } },
                {"location", n => { Location = n.GetStringValue(); } },
                {"notificationSettings", n => { NotificationSettings = n.GetObjectValue<global::Google.Apis.Kiota.Calendar.Models.CalendarListEntry_notificationSettings>(global::Google.Apis.Kiota.Calendar.Models.CalendarListEntry_notificationSettings.CreateFromDiscriminatorValue); } },
                {"primary", n => { Primary = n.GetBoolValue(); } },
                {"selected", n => { Selected = n.GetBoolValue(); } },
                {"summary", n => { Summary = n.GetStringValue(); } },
                {"summaryOverride", n => { SummaryOverride = n.GetStringValue(); } },
                {"timeZone", n => { TimeZone = n.GetStringValue(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer) {
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            writer.WriteStringValue("accessRole", AccessRole);
            writer.WriteBoolValue("autoAcceptInvitations", AutoAcceptInvitations);
            writer.WriteStringValue("backgroundColor", BackgroundColor);
            writer.WriteStringValue("colorId", ColorId);
            writer.WriteObjectValue<ConferenceProperties>("conferenceProperties", ConferenceProperties);
            writer.WriteStringValue("dataOwner", DataOwner);
            writer.WriteCollectionOfObjectValues<global::Google.Apis.Kiota.Calendar.Models.EventReminder>("defaultReminders", DefaultReminders);
            writer.WriteBoolValue("deleted", Deleted);
            writer.WriteStringValue("description", Description);
            writer.WriteStringValue("etag", Etag);
            writer.WriteStringValue("foregroundColor", ForegroundColor);
            writer.WriteBoolValue("hidden", Hidden);
            writer.WriteStringValue("id", Id);
            writer.WriteStringValue("kind", Kind);
            writer.WriteStringValue("location", Location);
            writer.WriteObjectValue<global::Google.Apis.Kiota.Calendar.Models.CalendarListEntry_notificationSettings>("notificationSettings", NotificationSettings);
            writer.WriteBoolValue("primary", Primary);
            writer.WriteBoolValue("selected", Selected);
            writer.WriteStringValue("summary", Summary);
            writer.WriteStringValue("summaryOverride", SummaryOverride);
            writer.WriteStringValue("timeZone", TimeZone);
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
#pragma warning restore CS1591
