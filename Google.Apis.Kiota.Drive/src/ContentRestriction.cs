using Google.Apis.Kiota;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
namespace Google.Apis.Kiota.Drive.Models {
    // Data model for one content restriction; fields not listed in the deserializers are kept in
    // AdditionalData.
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    #pragma warning disable CS1591
    public class ContentRestriction : IAdditionalDataHolder, IParsable 
    #pragma warning restore CS1591
    {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>Whether the content restriction is owner-restricted.</summary>
        public bool? OwnerRestricted { get; set; }
        /// <summary>Whether the content of the file is read-only. If a file is read-only, a new revision of the file may not be added, comments may not be added, and the title of the file may not be modified.</summary>
        public bool? ReadOnly { get; set; }
        /// <summary>Reason for why the content of the file is restricted.</summary>
        public string? Reason { get; set; }
        /// <summary>The user who set the content restriction.
        ///  Only populated if `readOnly` is true.
        /// </summary>
        public User? RestrictingUser { get; set; }
        /// <summary>The time at which the content restriction was set (formatted RFC 3339 timestamp). Only populated if `readOnly` is true.</summary>
        public DateTimeOffset? RestrictionTime { get; set; }
        /// <summary>True if the content restriction was applied by the system.</summary>
        public bool? SystemRestricted { get; set; }
        /// <summary>The type of content restriction. Only populated if `readOnly` is true.</summary>
        public string? Type { get; set; }
        /// <summary>
        /// Instantiates a new ContentRestriction and sets the default values.
        /// </summary>
        public ContentRestriction() {
            // Starting with an empty dictionary lets unknown fields be stored while parsing and
            // written back later.
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="ContentRestriction"/></returns>
        public static ContentRestriction CreateFromDiscriminatorValue(IParseNode parseNode) {
            // The argument is only checked for null; the same type is always created, whatever the
            // payload holds.
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new ContentRestriction();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A IDictionary&lt;string, Action&lt;IParseNode&gt;&gt;</returns>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers() {
            // Keys must match the payload's field names exactly; a field under any other name goes
            // to AdditionalData instead of a property.
            return new Dictionary<string, Action<IParseNode>> {
                {"ownerRestricted", n => { OwnerRestricted = n.GetBoolValue(); } },
                {"readOnly", n => { ReadOnly = n.GetBoolValue(); } },
                {"reason", n => { Reason = n.GetStringValue(); } },
                {"restrictingUser", n => { RestrictingUser = n.GetObjectValue<User>(User.CreateFromDiscriminatorValue); } },
                {"restrictionTime", n => { RestrictionTime = n.GetDateTimeOffsetValue(); } },
                {"systemRestricted", n => { SystemRestricted = n.GetBoolValue(); } },
                {"type", n => { Type = n.GetStringValue(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer) {
            // A null writer throws before anything is written, so output is never left half done.
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            writer.WriteBoolValue("ownerRestricted", OwnerRestricted);
            writer.WriteBoolValue("readOnly", ReadOnly);
            writer.WriteStringValue("reason", Reason);
            // The nested user is written by its own Serialize method, including that user's own
            // extra fields.
            writer.WriteObjectValue<User>("restrictingUser", RestrictingUser);
            writer.WriteDateTimeOffsetValue("restrictionTime", RestrictionTime);
            writer.WriteBoolValue("systemRestricted", SystemRestricted);
            writer.WriteStringValue("type", Type);
            // Extra fields come after the known ones; a key in AdditionalData that repeats a known
            // name would be written twice.
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
