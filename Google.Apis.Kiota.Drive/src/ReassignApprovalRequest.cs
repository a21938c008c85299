using Microsoft.Kiota.Abstractions.Extensions;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
namespace Google.Apis.Kiota.Drive.Models {
    // Model for the body of a request that reassigns approval reviewers. The two reviewer lists
    // can be sent together. Fields with no property here are kept in AdditionalData.
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    #pragma warning disable CS1591
    public class ReassignApprovalRequest : IAdditionalDataHolder, IParsable 
    #pragma warning restore CS1591
    {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
#nullable enable
        /// <summary>The additional reviewers to add to the pending review requests on all the files.</summary>
        public List<global::Google.Apis.Kiota.Drive.Models.AddReviewer>? AddReviewers { get; set; }
#nullable restore
        /// <summary>Optional. An optional message to include with the reassignment.</summary>
#nullable enable
        public string? Message { get; set; }
#nullable restore
        /// <summary>The reviewers to use for request instead of the reviewers currently on the review requests.</summary>
#nullable enable
        public List<global::Google.Apis.Kiota.Drive.Models.ReplaceReviewer>? ReplaceReviewers { get; set; }
#nullable restore
#nullable disable
        /// <summary>
        /// Instantiates a new <see cref="global::Google.Apis.Kiota.Drive.Models.ReassignApprovalRequest"/> and sets the default values.
        /// </summary>
        public ReassignApprovalRequest()
        {
            // No Kind is preset for this request body, so only AdditionalData is set.
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::Google.Apis.Kiota.Drive.Models.ReassignApprovalRequest CreateFromDiscriminatorValue(IParseNode parseNode)
        {
            // No discriminator is read, so this always returns a plain ReassignApprovalRequest.
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new global::Google.Apis.Kiota.Drive.Models.ReassignApprovalRequest();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers()
        {
            // Lists absent from the JSON stay null. Each element is built by the factory method of
            // its own model type.
            return new Dictionary<string, Action<IParseNode>>
            {
                {"addReviewers", n => { AddReviewers = n.GetCollectionOfObjectValues<global::Google.Apis.Kiota.Drive.Models.AddReviewer>(global::Google.Apis.Kiota.Drive.Models.AddReviewer.CreateFromDiscriminatorValue)?.AsList(); } },
                {"message", n => { Message = n.GetStringValue(); } },
                {"replaceReviewers", n => { ReplaceReviewers = n.GetCollectionOfObjectValues<global::Google.Apis.Kiota.Drive.Models.ReplaceReviewer>(global::Google.Apis.Kiota.Drive.Models.ReplaceReviewer.CreateFromDiscriminatorValue)?.AsList(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer)
        {
            // The lists are written in field order. A null list is passed to the writer like any
            // other value.
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            writer.WriteCollectionOfObjectValues<global::Google.Apis.Kiota.Drive.Models.AddReviewer>("addReviewers", AddReviewers);
            writer.WriteStringValue("message", Message);
            writer.WriteCollectionOfObjectValues<global::Google.Apis.Kiota.Drive.Models.ReplaceReviewer>("replaceReviewers", ReplaceReviewers);
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
