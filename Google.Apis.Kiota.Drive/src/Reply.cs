using Microsoft.Kiota.Abstractions.Extensions;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
namespace Google.Apis.Kiota.Drive.Models {
    // Model for one reply to a comment. Fields with no property here are kept in AdditionalData
    // and written back out.
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    #pragma warning disable CS1591
    public class Reply : IAdditionalDataHolder, IParsable 
    #pragma warning restore CS1591
    {
#nullable enable
        /// <summary>The action the reply performed to the parent comment. Valid values are:  + resolve  + reopen</summary>
        public string? Action { get; set; }
#nullable restore
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>The email address of the user this reply is assigned to.</summary>
#nullable enable
        public string? AssigneeEmailAddress { get; private set; }
#nullable restore
        /// <summary>The user who created the reply.</summary>
#nullable enable
        public global::Google.Apis.Kiota.Drive.Models.User? Author { get; set; }
#nullable restore
        /// <summary>The plain text content of the reply. This field is used for setting the content, while htmlContent should be displayed. This is required on creates if no action is specified.</summary>
#nullable enable
        public string? Content { get; set; }
        /// <summary>The date when the reply was created.</summary>
        public DateTimeOffset? CreatedTime { get; set; }
        /// <summary>Whether the reply has been deleted. A deleted reply has no content.</summary>
        public bool? Deleted { get; set; }
#nullable restore
        /// <summary>The content of the reply with HTML formatting.</summary>
#nullable enable
        public string? HtmlContent { get; set; }
        /// <summary>The ID of the reply.</summary>
        public string? Id { get; set; }
        /// <summary>This is always drive#reply.</summary>
        public string? Kind { get; set; }
        /// <summary>The email addresses of users mentioned in this reply. This field is output only.</summary>
        public List<string>? MentionedEmailAddresses { get; private set; }
        /// <summary>The date when the reply was last modified.</summary>
        public DateTimeOffset? ModifiedTime { get; set; }
#nullable restore
#nullable disable
        /// <summary>
        /// Instantiates a new <see cref="global::Google.Apis.Kiota.Drive.Models.Reply"/> and sets the default values.
        /// </summary>
        public Reply()
        {
            // Kind is preset, and a "kind" field in the JSON overwrites it. AdditionalData starts
            // empty rather than null.
            AdditionalData = new Dictionary<string, object>();
            Kind = "drive#reply";
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::Google.Apis.Kiota.Drive.Models.Reply CreateFromDiscriminatorValue(IParseNode parseNode)
        {
            // No discriminator is read, so this always returns a plain Reply.
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new global::Google.Apis.Kiota.Drive.Models.Reply();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers()
        {
            // Author is parsed as a nested User object. MentionedEmailAddresses is read as an
            // array of strings and stays null when the field is absent.
            return new Dictionary<string, Action<IParseNode>>
            {
                {"action", n => { Action = n.GetStringValue(); } },
                {"assigneeEmailAddress", n => { AssigneeEmailAddress = n.GetStringValue(); } },
                {"author", n => { Author = n.GetObjectValue<global::Google.Apis.Kiota.Drive.Models.User>(global::Google.Apis.Kiota.Drive.Models.User.CreateFromDiscriminatorValue); } },
                {"content", n => { Content = n.GetStringValue(); } },
                {"createdTime", n => { CreatedTime = n.GetDateTimeOffsetValue(); } },
                {"deleted", n => { Deleted = n.GetBoolValue(); } },
                {"htmlContent", n => { HtmlContent = n.GetStringValue(); } },
                {"id", n => { Id = n.GetStringValue(); } },
                {"kind", n => { Kind = n.GetStringValue(); } },
                {"mentionedEmailAddresses", n => { MentionedEmailAddresses = n.GetCollectionOfPrimitiveValues<string>()?.AsList(); } },
                {"modifiedTime", n => { ModifiedTime = n.GetDateTimeOffsetValue(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer)
        {
            // assigneeEmailAddress and mentionedEmailAddresses are never written, because their
            // setters are private. Content must be set on a create request unless Action is set.
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            writer.WriteStringValue("action", Action);
            writer.WriteObjectValue<global::Google.Apis.Kiota.Drive.Models.User>("author", Author);
            writer.WriteStringValue("content", Content);
            writer.WriteDateTimeOffsetValue("createdTime", CreatedTime);
            writer.WriteBoolValue("deleted", Deleted);
            writer.WriteStringValue("htmlContent", HtmlContent);
            writer.WriteStringValue("id", Id);
            writer.WriteStringValue("kind", Kind);
            writer.WriteDateTimeOffsetValue("modifiedTime", ModifiedTime);
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
