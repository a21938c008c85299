using Microsoft.Kiota.Abstractions.Extensions;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
namespace Google.Apis.Kiota.Drive.Models {
    /// <summary>
    /// Request to start an approval on a file.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    #pragma warning disable CS1591
    public class StartApprovalRequest : IAdditionalDataHolder, IParsable 
    #pragma warning restore CS1591
    {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>The time that the approval is due, formatted as an RFC 3339 timestamp.</summary>
        public string DueTime { get; set; }
        /// <summary>Whether to lock the file so that it cannot be modified while the approval is in progress.</summary>
        public bool? LockFile { get; set; }
        /// <summary>A message to send to the reviewers.</summary>
        public string Message { get; set; }
        /// <summary>The emails of the reviewers of the approval.</summary>
        public List<string> ReviewerEmails { get; set; }
        /// <summary>
        /// Instantiates a new <see cref="global::Google.Apis.Kiota.Drive.Models.StartApprovalRequest"/> and sets the default values.
        /// </summary>
        public StartApprovalRequest() {
            // No field is preset for this request body, so only AdditionalData is set.
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="global::Google.Apis.Kiota.Drive.Models.StartApprovalRequest"/></returns>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::Google.Apis.Kiota.Drive.Models.StartApprovalRequest CreateFromDiscriminatorValue(IParseNode parseNode) {
            // No discriminator is read, so this always returns a plain instance.
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new global::Google.Apis.Kiota.Drive.Models.StartApprovalRequest();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A IDictionary&lt;string, Action&lt;IParseNode&gt;&gt;</returns>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers() {
            return new Dictionary<string, Action<IParseNode>> {
                { "dueTime", n => { DueTime = n.GetStringValue(); } },
                { "lockFile", n => { LockFile = n.GetBoolValue(); } },
                { "message", n => { Message = n.GetStringValue(); } },
                { "reviewerEmails", n => { ReviewerEmails = n.GetCollectionOfPrimitiveValues<string>()?.AsList(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer) {
            // Null members are left to the writer, which omits them.
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            writer.WriteStringValue("dueTime", DueTime);
            writer.WriteBoolValue("lockFile", LockFile);
            writer.WriteStringValue("message", Message);
            writer.WriteCollectionOfPrimitiveValues<string>("reviewerEmails", ReviewerEmails);
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
