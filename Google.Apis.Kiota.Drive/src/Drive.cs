using Google.Apis.Kiota;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Google.Apis.Kiota.Drive.Models {
    // Data model for a shared drive, holding nested objects for background image, capabilities and
    // restrictions.
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    #pragma warning disable CS1591
    public class Drive : IAdditionalDataHolder, IParsable 
    #pragma warning restore CS1591
    {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>
        /// Cropping settings for the background image; null when the field is not in the payload.
        /// </summary>
        public Drive_backgroundImageFile? BackgroundImageFile { get; set; }
        /// <summary>A short-lived link to this shared drive's background image.</summary>
        public string? BackgroundImageLink { get; set; }
        /// <summary>
        /// Nested capabilities object, parsed by its own factory.
        /// </summary>
        public Drive_capabilities? Capabilities { get; set; }
        /// <summary>The color of this shared drive as an RGB hex string.</summary>
        public string? ColorRgb { get; set; }
        /// <summary>The time at which the shared drive was created (RFC 3339 date-time).</summary>
        public DateTimeOffset? CreatedTime { get; set; }
        /// <summary>Whether the shared drive is hidden from default view.</summary>
        public bool? Hidden { get; set; }
        /// <summary>The ID of this shared drive which is also the ID of the top-level root folder of this shared drive.</summary>
        public string? Id { get; set; }
        /// <summary>This is always drive#drive</summary>
        public string? Kind { get; set; }
        /// <summary>The name of this shared drive.</summary>
        public string? Name { get; set; }
        /// <summary>The organizational unit of this shared drive. This field is only populated on `drives.list` responses when the `useDomainAdminAccess` parameter is set to `true`.</summary>
        public string? OrgUnitId { get; set; }
        /// <summary>
        /// Nested restrictions object, parsed by its own factory.
        /// </summary>
        public Drive_restrictions? Restrictions { get; set; }
        /// <summary>The ID of the theme from which the background image and color are set. The set of possible driveThemes can be retrieved from a `drive.about.get` response. When not specified on a `drive.drives.create` request, a random theme is chosen from which the background image and color are set. This is a write-only field; it can only be set on `drive.drives.create` requests.</summary>
        public string? ThemeId { get; set; }
        /// <summary>
        /// Instantiates a new Drive and sets the default values.
        /// </summary>
        public Drive() {
            AdditionalData = new Dictionary<string, object>();
            // Kind is set in the constructor, so a new Drive writes "drive#drive" unless changed;
            // a payload that has "kind" overwrites it, and an explicit null there clears it.
            Kind = "drive#drive";
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="Drive"/></returns>
        public static Drive CreateFromDiscriminatorValue(IParseNode parseNode) {
            // Only a null check is done; a new Drive with Kind already set is always returned.
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new Drive();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A IDictionary&lt;string, Action&lt;IParseNode&gt;&gt;</returns>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers() {
            // Three entries parse nested objects through their own factories; the rest read scalar
            // values straight into properties.
            return new Dictionary<string, Action<IParseNode>> {
                {"backgroundImageFile", n => { BackgroundImageFile = n.GetObjectValue<Drive_backgroundImageFile>(Drive_backgroundImageFile.CreateFromDiscriminatorValue); } },
                {"backgroundImageLink", n => { BackgroundImageLink = n.GetStringValue(); } },
                {"capabilities", n => { Capabilities = n.GetObjectValue<Drive_capabilities>(Drive_capabilities.CreateFromDiscriminatorValue); } },
                {"colorRgb", n => { ColorRgb = n.GetStringValue(); } },
                {"createdTime", n => { CreatedTime = n.GetDateTimeOffsetValue(); } },
                {"hidden", n => { Hidden = n.GetBoolValue(); } },
                {"id", n => { Id = n.GetStringValue(); } },
                {"kind", n => { Kind = n.GetStringValue(); } },
                {"name", n => { Name = n.GetStringValue(); } },
                {"orgUnitId", n => { OrgUnitId = n.GetStringValue(); } },
                {"restrictions", n => { Restrictions = n.GetObjectValue<Drive_restrictions>(Drive_restrictions.CreateFromDiscriminatorValue); } },
                {"themeId", n => { ThemeId = n.GetStringValue(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer) {
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            writer.WriteObjectValue<Drive_backgroundImageFile>("backgroundImageFile", BackgroundImageFile);
            writer.WriteStringValue("backgroundImageLink", BackgroundImageLink);
            writer.WriteObjectValue<Drive_capabilities>("capabilities", Capabilities);
            writer.WriteStringValue("colorRgb", ColorRgb);
            writer.WriteDateTimeOffsetValue("createdTime", CreatedTime);
            writer.WriteBoolValue("hidden", Hidden);
            writer.WriteStringValue("id", Id);
            // Kind is written even when the caller never set it, because the constructor filled it
            // in.
            writer.WriteStringValue("kind", Kind);
            writer.WriteStringValue("name", Name);
            writer.WriteStringValue("orgUnitId", OrgUnitId);
            writer.WriteObjectValue<Drive_restrictions>("restrictions", Restrictions);
            // ThemeId is written whenever it is set, even on requests that are not creates.
            writer.WriteStringValue("themeId", ThemeId);
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
