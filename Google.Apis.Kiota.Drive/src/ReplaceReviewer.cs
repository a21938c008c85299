using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
namespace Google.Apis.Kiota.Drive.Models {
    // Model for one reviewer swap: the reviewer named in RemovedReviewerEmail is dropped and the
    // one named in AddedReviewerEmail is added. Fields with no property here are kept in
    // AdditionalData.
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    #pragma warning disable CS1591
    public class ReplaceReviewer : IAdditionalDataHolder, IParsable 
    #pragma warning restore CS1591
    {
#nullable enable
        /// <summary>The email address of the new reviewer to add. This reviewer does not receive a pending review request on the file.</summary>
        public string? AddedReviewerEmail { get; set; }
#nullable restore
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>The email address of the reviewer whose review request should be removed.</summary>
#nullable enable
        public string? RemovedReviewerEmail { get; set; }
#nullable restore
#nullable disable
        /// <summary>
        /// Instantiates a new <see cref="global::Google.Apis.Kiota.Drive.Models.ReplaceReviewer"/> and sets the default values.
        /// </summary>
        public ReplaceReviewer()
        {
            // Only AdditionalData is set, and it starts empty rather than null.
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::Google.Apis.Kiota.Drive.Models.ReplaceReviewer CreateFromDiscriminatorValue(IParseNode parseNode)
        {
            // No discriminator is read, so this always returns a plain ReplaceReviewer.
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new global::Google.Apis.Kiota.Drive.Models.ReplaceReviewer();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers()
        {
            // The two emails are read independently. Nothing here checks that both are present.
            return new Dictionary<string, Action<IParseNode>>
            {
                {"addedReviewerEmail", n => { AddedReviewerEmail = n.GetStringValue(); } },
                {"removedReviewerEmail", n => { RemovedReviewerEmail = n.GetStringValue(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer)
        {
            // Both emails are written even if one is null.
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            writer.WriteStringValue("addedReviewerEmail", AddedReviewerEmail);
            writer.WriteStringValue("removedReviewerEmail", RemovedReviewerEmail);
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
