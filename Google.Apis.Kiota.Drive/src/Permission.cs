using Microsoft.Kiota.Abstractions.Extensions;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
namespace Google.Apis.Kiota.Drive.Models {
    // Model for one sharing permission in the JSON format. Fields the format carries that have no
    // property here land in AdditionalData and are written back out, so unknown fields survive a
    // read and write.
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    #pragma warning disable CS1591
    public class Permission : IAdditionalDataHolder, IParsable 
    #pragma warning restore CS1591
    {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>Indicates whether the link to the file can be discovered without using a secret. The permission can still be accessed directly if the type is 'anyone'.</summary>
        public bool? AllowFileDiscovery { get; set; }
        /// <summary>Whether the permission has been deleted. (Only available if getting permission by ID, not through the list method.)</summary>
        public bool? Deleted { get; set; }
#nullable enable
        /// <summary>The display name of the grantee of this permission.</summary>
        public string? DisplayName { get; set; }
        /// <summary>The domain to which this permission refers.</summary>
        public string? Domain { get; set; }
        /// <summary>The email address of the user or group to which this permission refers.</summary>
        public string? EmailAddress { get; set; }
#nullable restore
        /// <summary>The time at which this permission will expire.</summary>
        public DateTimeOffset? ExpirationTime { get; set; }
#nullable enable
        /// <summary>Whether inherited permissions have been disabled for this item.</summary>
        public bool? InheritedPermissionsDisabled { get; set; }
        /// <summary>The ID of this permission.</summary>
        public string? Id { get; set; }
        /// <summary>This is always drive#permission.</summary>
        public string? Kind { get; set; }
        /// <summary>Whether the account associated with this permission is a pending owner.</summary>
        public bool? PendingOwner { get; set; }
        /// <summary>Details of whether the permissions on this item are inherited or directly on this item. This is an output-only field.</summary>
        public List<Permission_permissionDetails>? PermissionDetails { get; private set; }
#nullable restore
        /// <summary>A link to the user's profile photo, if available.</summary>
#nullable enable
        public string? PhotoLink { get; set; }
        /// <summary>The role granted by this permission.</summary>
        public string? Role { get; set; }
#nullable restore
#nullable enable
#pragma warning disable CS1591
        /// <summary>
        /// Read from JSON but never written by Serialize, like
        /// PermissionDetails, so these values are lost when the model is sent back.
        /// </summary>
        [Obsolete("")]
        public List<Permission_teamDrivePermissionDetails>? TeamDrivePermissionDetails { get; private set; }
#pragma warning restore CS1591
        /// <summary>The type of the grantee. Valid values are:  + user  + group  + domain  + anyone  When creating a permission, if type is user or group, you must provide an emailAddress for the user or group. When type is domain, you must provide a domain. There isn't extra information required for an anyone type.</summary>
        public string? Type { get; set; }
        /// <summary>Indicates the view for this permission. Only populated for permissions that belong to a view. published is the only supported value.</summary>
        public string? View { get; set; }
#nullable restore
#nullable disable
        /// <summary>
        /// Instantiates a new <see cref="global::Google.Apis.Kiota.Drive.Models.Permission"/> and sets the default values.
        /// </summary>
        public Permission()
        {
            // AdditionalData starts as an empty dictionary, not null, so WriteAdditionalData
            // always has a dictionary to write.
            AdditionalData = new Dictionary<string, object>();
            // Kind is preset so a newly built permission already carries its kind; a "kind" field
            // in the JSON overwrites it during parsing.
            Kind = "drive#permission";
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::Google.Apis.Kiota.Drive.Models.Permission CreateFromDiscriminatorValue(IParseNode parseNode)
        {
            // The node is only checked for null; no discriminator is read, so the result is always
            // a plain Permission and never a subclass.
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new global::Google.Apis.Kiota.Drive.Models.Permission();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers()
        {
            // Keys must match the JSON field names exactly. A field missing from this map is not
            // set on a property and ends up in AdditionalData. A new dictionary is built on every
            // call, so each lambda writes to this instance.
            return new Dictionary<string, Action<IParseNode>>
            {
                {"allowFileDiscovery", n => { AllowFileDiscovery = n.GetBoolValue(); } },
                {"deleted", n => { Deleted = n.GetBoolValue(); } },
                {"displayName", n => { DisplayName = n.GetStringValue(); } },
                {"domain", n => { Domain = n.GetStringValue(); } },
                {"emailAddress", n => { EmailAddress = n.GetStringValue(); } },
                {"expirationTime", n => { ExpirationTime = n.GetDateTimeOffsetValue(); } },
                {"id", n => { Id = n.GetStringValue(); } },
                {"inheritedPermissionsDisabled", n => { InheritedPermissionsDisabled = n.GetBoolValue(); } },
                {"kind", n => { Kind = n.GetStringValue(); } },
                {"pendingOwner", n => { PendingOwner = n.GetBoolValue(); } },
                {"permissionDetails", n => { PermissionDetails = n.GetCollectionOfObjectValues<global::Google.Apis.Kiota.Drive.Models.Permission_permissionDetails>(global::Google.Apis.Kiota.Drive.Models.Permission_permissionDetails.CreateFromDiscriminatorValue)?.AsList(); } },
                {"photoLink", n => { PhotoLink = n.GetStringValue(); } },
                {"role", n => { Role = n.GetStringValue(); } },
                {"teamDrivePermissionDetails", n => { TeamDrivePermissionDetails = n.GetCollectionOfObjectValues<global::Google.Apis.Kiota.Drive.Models.Permission_teamDrivePermissionDetails>(global::Google.Apis.Kiota.Drive.Models.Permission_teamDrivePermissionDetails.CreateFromDiscriminatorValue)?.AsList(); } },
                {"type", n => { Type = n.GetStringValue(); } },
                {"view", n => { View = n.GetStringValue(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer)
        {
            // Fields with private setters (permissionDetails,
            // teamDrivePermissionDetails) are left out, so they are only ever read from responses.
            // A null property is passed to the writer like any other value.
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            writer.WriteBoolValue("allowFileDiscovery", AllowFileDiscovery);
            writer.WriteBoolValue("deleted", Deleted);
            writer.WriteStringValue("displayName", DisplayName);
            writer.WriteStringValue("domain", Domain);
            writer.WriteStringValue("emailAddress", EmailAddress);
            writer.WriteDateTimeOffsetValue("expirationTime", ExpirationTime);
            writer.WriteStringValue("id", Id);
            writer.WriteBoolValue("inheritedPermissionsDisabled", InheritedPermissionsDisabled);
            writer.WriteStringValue("kind", Kind);
            writer.WriteBoolValue("pendingOwner", PendingOwner);
            writer.WriteStringValue("photoLink", PhotoLink);
            writer.WriteStringValue("role", Role);
            writer.WriteStringValue("type", Type);
            writer.WriteStringValue("view", View);
            // Unknown fields are written last, after the known ones. An extra entry whose key
            // matches a known field name would be written a second time.
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
