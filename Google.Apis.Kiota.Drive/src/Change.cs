using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Linq;
using Google.Apis.Kiota.Drive.Models;
namespace Google.Apis.Kiota.Drive.Models {
    /// <summary>
    /// Represents a change to a file or Team Drive.
    /// </summary>
    #pragma warning disable CS1591
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    public class Change : IAdditionalDataHolder, IParsable
    #pragma warning restore CS1591
    {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>The name of the type of change this is; possible values are file and teamDrive.</summary>
        #nullable enable
        public string? ChangeType { get; set; }
        #nullable restore
        /// <summary>The updated state of the shared drive. Present if the type is teamDrive, the user is still a member of the shared drive, and the shared drive has not been removed.</summary>
        #nullable enable
        public Drive? Drive { get; set; }
        #nullable restore
        /// <summary>The ID of the shared drive associated with this change.</summary>
        #nullable enable
        public string? DriveId { get; set; }
        #nullable restore
        /// <summary>The updated state of the file. Present if the type is file and the file has not been removed from this list of changes.</summary>
        #nullable enable
        public FileObject? File { get; set; }
        #nullable restore
        /// <summary>The ID of the file associated with this change.</summary>
        #nullable enable
        public string? FileId { get; set; }
        #nullable restore
        /// <summary>Identifies what kind of resource this is. Value: the fixed string "drive#change".</summary>
        public string Kind { get; set; }
        /// <summary>True if the file or shared drive has been removed from this list of changes, for example by deletion or loss of access.</summary>
        #nullable enable
        public bool? Removed { get; set; }
        #nullable restore
        /// <summary>The updated state of the shared drive. Present if the type is teamDrive, the user is still a member of the shared drive, and the shared drive has not been removed.</summary>
        #nullable enable
        public TeamDrive? TeamDrive { get; set; }
        #nullable restore
        /// <summary>The ID of the shared drive associated with this change.</summary>
        [Obsolete("")]
        #nullable enable
        public string? TeamDriveId { get; set; }
        #nullable restore
        /// <summary>The time of this modification.</summary>
        #nullable enable
        public DateTimeOffset? Time { get; set; }
        #nullable restore
        /// <summary>The type of the change. Possible values are file and teamDrive.</summary>
        [Obsolete("")]
        #nullable enable
        public string? Type { get; set; }
        #nullable restore
        /// <summary>
        /// Instantiates a new <see cref="global::Google.Apis.Kiota.Drive.Models.Change"/> and sets the default values.
        /// </summary>
        public Change() {
            // Start with an empty map so unknown JSON fields can be stored without a null check.
            // Kind is preset to the service's fixed value, so a new Change written out before any
            // read still carries "drive#change". A response without "kind" leaves this default in
            // place.
            AdditionalData = new Dictionary<string, object>();
            Kind = "drive#change";
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::Google.Apis.Kiota.Drive.Models.Change CreateFromDiscriminatorValue(IParseNode parseNode) {
            // The node is not read here. Every input yields a plain Change, so no subtype is
            // chosen from the JSON. The null check only makes a missing node fail at once instead
            // of inside the parser.
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            // A fresh instance with its defaults set, ready for the field map below to fill in.
            return new global::Google.Apis.Kiota.Drive.Models.Change();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers()
        {
            // Each JSON key maps to the property it sets. The parser fills AdditionalData with any
            // key not listed here, so the lookup is by exact key. A key in "TeamDrive" casing, for
            // example, would not match "teamDrive" and would land in AdditionalData instead. If
            // the JSON holds "kind": null, Kind becomes null despite its non-nullable type.
            return new Dictionary<string, Action<IParseNode>> {
                {"changeType", n => { ChangeType = n.GetStringValue(); } },
                {"drive", n => { Drive = n.GetObjectValue<Drive>(global::Google.Apis.Kiota.Drive.Models.Drive.CreateFromDiscriminatorValue); } },
                {"driveId", n => { DriveId = n.GetStringValue(); } },
                {"file", n => { File = n.GetObjectValue<FileObject>(global::Google.Apis.Kiota.Drive.Models.FileObject.CreateFromDiscriminatorValue); } },
                {"fileId", n => { FileId = n.GetStringValue(); } },
                {"kind", n => { Kind = n.GetStringValue(); } },
                {"removed", n => { Removed = n.GetBoolValue(); } },
                {"teamDrive", n => { TeamDrive = n.GetObjectValue<TeamDrive>(global::Google.Apis.Kiota.Drive.Models.TeamDrive.CreateFromDiscriminatorValue); } },
                {"teamDriveId", n => { TeamDriveId = n.GetStringValue(); } },
                {"time", n => { Time = n.GetDateTimeOffsetValue(); } },
                {"type", n => { Type = n.GetStringValue(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer)
        {
            // Fail fast on a missing writer, before any field is written.
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            // The field order here sets the JSON key order only; readers match by key. The legacy
            // "teamDrive", "teamDriveId" and "type" fields are still written next to their
            // "drive", "driveId" and "changeType" counterparts. This means data read in
            // round-trips unchanged.
            writer.WriteStringValue("changeType", ChangeType);
            writer.WriteObjectValue<global::Google.Apis.Kiota.Drive.Models.Drive>("drive", Drive);
            writer.WriteStringValue("driveId", DriveId);
            writer.WriteObjectValue<FileObject>("file", File);
            writer.WriteStringValue("fileId", FileId);
            writer.WriteStringValue("kind", Kind);
            writer.WriteBoolValue("removed", Removed);
            writer.WriteObjectValue<TeamDrive>("teamDrive", TeamDrive);
            writer.WriteStringValue("teamDriveId", TeamDriveId);
            writer.WriteDateTimeOffsetValue("time", Time);
            writer.WriteStringValue("type", Type);
            // Unknown fields go out last. A stored key that matches a named field, such as "kind",
            // would then be written a second time.
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
