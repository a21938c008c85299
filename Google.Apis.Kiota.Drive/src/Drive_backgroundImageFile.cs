using Google.Apis.Kiota;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Google.Apis.Kiota.Drive.Models {
    /// <summary>
    /// The ID of an image file in Drive to use for the background image.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    #pragma warning disable CS1591
    public class Drive_backgroundImageFile : IAdditionalDataHolder, IParsable 
    #pragma warning restore CS1591
    {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>The ID of an image file in Drive.</summary>
        public string? Id { get; set; }
        /// <summary>The width of the cropped image in the closed range of 0 to 1. This value represents the width of the cropped image divided by the width of the entire image. The height is computed by applying a width to height aspect ratio of 80 to 9. The resulting image must be at least 1280 pixels wide and 144 pixels high.</summary>
        public float? Width { get; set; }
        /// <summary>The X coordinate of the upper left corner of the cropping area in the background image. This is a value in the closed range of 0 to 1. This value represents the horizontal distance from the left side of the entire image to the left side of the cropping area divided by the width of the entire image.</summary>
        public float? XCoordinate { get; set; }
        /// <summary>The Y coordinate of the upper left corner of the cropping area in the background image. This is a value in the closed range of 0 to 1. This value represents the vertical distance from the top side of the entire image to the top side of the cropping area divided by the height of the entire image.</summary>
        public float? YCoordinate { get; set; }
        /// <summary>
        /// Instantiates a new drive_backgroundImageFile and sets the default values.
        /// </summary>
        public Drive_backgroundImageFile() {
            // AdditionalData starts empty so unknown fields survive a read followed by a write.
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="Drive_backgroundImageFile"/></returns>
        public static Drive_backgroundImageFile CreateFromDiscriminatorValue(IParseNode parseNode) {
            // Only a null check; no discriminator is read.
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new Drive_backgroundImageFile();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A IDictionary&lt;string, Action&lt;IParseNode&gt;&gt;</returns>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers() {
            // The coordinates and width are read as float, and no range check is done here, so
            // values outside 0 to 1 are stored as they are.
            return new Dictionary<string, Action<IParseNode>> {
                {"id", n => { Id = n.GetStringValue(); } },
                {"width", n => { Width = n.GetFloatValue(); } },
                {"xCoordinate", n => { XCoordinate = n.GetFloatValue(); } },
                {"yCoordinate", n => { YCoordinate = n.GetFloatValue(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer) {
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            writer.WriteStringValue("id", Id);
            // The height is not stored; at the 80 to 9 ratio a width of 0.5 on a 2560-pixel-wide
            // image gives 1280 by 144 pixels, the smallest size allowed.
            writer.WriteFloatValue("width", Width);
            writer.WriteFloatValue("xCoordinate", XCoordinate);
            writer.WriteFloatValue("yCoordinate", YCoordinate);
            // Extra fields are written after the crop values.
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
