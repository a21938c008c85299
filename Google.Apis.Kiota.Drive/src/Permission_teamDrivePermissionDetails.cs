using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
namespace Google.Apis.Kiota.Drive.Models {
    // Model kept for the older detail shape that Permission still reads from responses. Every
    // property is marked Obsolete, so any code that uses them gets compiler warnings.
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    #pragma warning disable CS1591
    public class Permission_teamDrivePermissionDetails : IAdditionalDataHolder, IParsable 
    #pragma warning restore CS1591
    {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
#pragma warning disable CS1591
        [Obsolete("")]
        public bool? Inherited { get; set; }
#pragma warning restore CS1591
        /// <summary>The ID of the item from which this permission is inherited. This is an output-only field and is only populated for members of the Shared Drive.</summary>
#pragma warning disable CS1591
        [Obsolete("")]
        public string InheritedFrom { get; set; }
#pragma warning restore CS1591
        /// <summary>Deprecated: The primary role for this user. While new values may be added in the future, the following are currently possible:  + organizer  + fileOrganizer  + writer  + commenter  + reader</summary>
#pragma warning disable CS1591
        [Obsolete("")]
        public string Role { get; set; }
#pragma warning restore CS1591
        /// <summary>Deprecated: The Team Drive permission type for this user. While new values may be added in future, the following are currently possible:  + file  + member</summary>
#pragma warning disable CS1591
        [Obsolete("")]
        public string TeamDrivePermissionType { get; set; }
#pragma warning restore CS1591
        /// <summary>
        /// Instantiates a new <see cref="global::Google.Apis.Kiota.Drive.Models.Permission_teamDrivePermissionDetails"/> and sets the default values.
        /// </summary>
        public Permission_teamDrivePermissionDetails()
        {
            // Only AdditionalData is set, and it starts empty rather than null.
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::Google.Apis.Kiota.Drive.Models.Permission_teamDrivePermissionDetails CreateFromDiscriminatorValue(IParseNode parseNode)
        {
            // No discriminator is read, so this always returns a plain
            // Permission_teamDrivePermissionDetails.
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new global::Google.Apis.Kiota.Drive.Models.Permission_teamDrivePermissionDetails();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers()
        {
            // Assigning the obsolete properties inside these lambdas is what raises CS0618
            // warnings within the class.
            return new Dictionary<string, Action<IParseNode>>
            {
                {"inherited", n => { Inherited = n.GetBoolValue(); } },
                {"inheritedFrom", n => { InheritedFrom = n.GetStringValue(); } },
                {"role", n => { Role = n.GetStringValue(); } },
                {"teamDrivePermissionType", n => { TeamDrivePermissionType = n.GetStringValue(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer)
        {
            // Unlike Permission_permissionDetails, this class writes inheritedFrom as well,
            // because its setter is public.
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            writer.WriteBoolValue("inherited", Inherited);
            writer.WriteStringValue("inheritedFrom", InheritedFrom);
            writer.WriteStringValue("role", Role);
            writer.WriteStringValue("teamDrivePermissionType", TeamDrivePermissionType);
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
