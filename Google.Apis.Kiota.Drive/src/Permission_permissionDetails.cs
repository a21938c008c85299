using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
namespace Google.Apis.Kiota.Drive.Models {
    // Model for one entry in a permission's inheritance details. It is only ever filled in from
    // responses, because Permission never serializes this list.
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    #pragma warning disable CS1591
    public class Permission_permissionDetails : IAdditionalDataHolder, IParsable 
    #pragma warning restore CS1591
    {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
#nullable enable
        /// <summary>Whether this permission is inherited. This field is always populated. This is an output-only field.</summary>
        public bool? Inherited { get; set; }
#nullable restore
        /// <summary>The ID of the item from which this permission is inherited. This is an output-only field and is only populated for members of the Shared Drive.</summary>
#nullable enable
        public string? InheritedFrom { get; private set; }
        /// <summary>The permission type for this user. While new values may be added in future, the following are currently possible:  + file  + member</summary>
        public string? PermissionType { get; set; }
        /// <summary>The primary role for this user. While new values may be added in the future, the following are currently possible:  + organizer  + fileOrganizer  + writer  + commenter  + reader</summary>
        public string? Role { get; set; }
#nullable restore
#nullable disable
        /// <summary>
        /// Instantiates a new <see cref="global::Google.Apis.Kiota.Drive.Models.Permission_permissionDetails"/> and sets the default values.
        /// </summary>
        public Permission_permissionDetails()
        {
            // No Kind is preset here, unlike the top-level models, so only AdditionalData is set.
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::Google.Apis.Kiota.Drive.Models.Permission_permissionDetails CreateFromDiscriminatorValue(IParseNode parseNode)
        {
            // No discriminator is read, so this always returns a plain
            // Permission_permissionDetails.
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new global::Google.Apis.Kiota.Drive.Models.Permission_permissionDetails();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers()
        {
            // All four fields are read, including inheritedFrom, which has a private setter and
            // can be set only through this map.
            return new Dictionary<string, Action<IParseNode>>
            {
                {"inherited", n => { Inherited = n.GetBoolValue(); } },
                {"inheritedFrom", n => { InheritedFrom = n.GetStringValue(); } },
                {"permissionType", n => { PermissionType = n.GetStringValue(); } },
                {"role", n => { Role = n.GetStringValue(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer)
        {
            // InheritedFrom is not written because its setter is private. Inherited,
            // permissionType and role are written even though the service treats them as output.
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            writer.WriteBoolValue("inherited", Inherited);
            writer.WriteStringValue("permissionType", PermissionType);
            writer.WriteStringValue("role", Role);
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
