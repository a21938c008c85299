using Microsoft.Kiota.Abstractions.Extensions;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using Google.Apis.Kiota.Drive.Models;
namespace Google.Apis.Kiota.Drive.Models {
    /// <summary>
    /// A comment on a file in Google Drive.
    /// </summary>
    #pragma warning disable CS1591
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    public class Comment : IAdditionalDataHolder, IParsable
    #pragma warning restore CS1591
    {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>A region of the document represented as a JSON string. See anchor documentation for details on how to define and interpret anchor properties.</summary>
        #nullable enable
        public string? Anchor { get; set; }
        #nullable restore
        /// <summary>The email address of the user to whom this comment is assigned, if any. If set when creating a comment, a task is also created.</summary>
        #nullable enable
        public string? AssigneeEmailAddress { get; private set; }
        #nullable restore
        /// <summary>The user who wrote this comment.</summary>
        #nullable enable
        public User? Author { get; set; }
        #nullable restore
        /// <summary>The plain text content of the comment. This field is used for setting the content, while htmlContent should be displayed.</summary>
        #nullable enable
        public string? Content { get; set; }
        #nullable restore
        /// <summary>The date and time when this comment was created.</summary>
        #nullable enable
        public DateTimeOffset? CreatedTime { get; set; }
        #nullable restore
        /// <summary>Indicates whether this comment has been deleted. If a comment is deleted the content will be cleared and this will only represent a comment that once existed.</summary>
        #nullable enable
        public bool? Deleted { get; set; }
        #nullable restore
        /// <summary>The content of the comment with HTML formatting.</summary>
        #nullable enable
        public string? HtmlContent { get; set; }
        #nullable restore
        /// <summary>The ID of the comment.</summary>
        #nullable enable
        public string? Id { get; set; }
        #nullable restore
        /// <summary>Identifies what kind of resource this is. Value: the fixed string "drive#comment".</summary>
        public string Kind { get; set; }
        /// <summary>The email address of the user mentioned in this comment. If no user is mentioned, the list is empty.</summary>
        #nullable enable
        public List<string>? MentionedEmailAddresses { get; private set; }
        #nullable restore
        /// <summary>The date and time when this comment or any of its replies were last modified.</summary>
        #nullable enable
        public DateTimeOffset? ModifiedTime { get; set; }
        #nullable restore
        /// <summary>The file content to which the comment refers, typically within the anchor region. For a text file, for example, this would be the text at the location of the comment.</summary>
        #nullable enable
        public Comment_quotedFileContent? QuotedFileContent { get; set; }
        #nullable restore
        /// <summary>The full list of replies to this comment in chronological order.</summary>
        #nullable enable
        public List<Reply>? Replies { get; set; }
        #nullable restore
        /// <summary>Whether the comment has been resolved by one of its replies.</summary>
        #nullable enable
        public bool? Resolved { get; set; }
        #nullable restore
        /// <summary>
        /// Instantiates a new <see cref="global::Google.Apis.Kiota.Drive.Models.Comment"/> and sets the default values.
        /// </summary>
        public Comment() {
            // Empty map for unknown fields. Kind is preset to "drive#comment".
            AdditionalData = new Dictionary<string, object>();
            Kind = "drive#comment";
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::Google.Apis.Kiota.Drive.Models.Comment CreateFromDiscriminatorValue(IParseNode parseNode) {
            // The node is ignored. Every input yields a plain Comment.
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new global::Google.Apis.Kiota.Drive.Models.Comment();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers()
        {
            // AssigneeEmailAddress and MentionedEmailAddresses have private setters, so only this
            // map can fill them from JSON. An absent "mentionedEmailAddresses" key leaves that
            // list null rather than empty.
            return new Dictionary<string, Action<IParseNode>> {
                {"anchor", n => { Anchor = n.GetStringValue(); } },
                {"assigneeEmailAddress", n => { AssigneeEmailAddress = n.GetStringValue(); } },
                {"author", n => { Author = n.GetObjectValue<User>(global::Google.Apis.Kiota.Drive.Models.User.CreateFromDiscriminatorValue); } },
                {"content", n => { Content = n.GetStringValue(); } },
                {"createdTime", n => { CreatedTime = n.GetDateTimeOffsetValue(); } },
                {"deleted", n => { Deleted = n.GetBoolValue(); } },
                {"htmlContent", n => { HtmlContent = n.GetStringValue(); } },
                {"id", n => { Id = n.GetStringValue(); } },
                {"kind", n => { Kind = n.GetStringValue(); } },
                {"mentionedEmailAddresses", n => { MentionedEmailAddresses = n.GetCollectionOfPrimitiveValues<string>()?.AsList(); } },
                {"modifiedTime", n => { ModifiedTime = n.GetDateTimeOffsetValue(); } },
                {"quotedFileContent", n => { QuotedFileContent = n.GetObjectValue<global::Google.Apis.Kiota.Drive.Models.Comment_quotedFileContent>(global::Google.Apis.Kiota.Drive.Models.Comment_quotedFileContent.CreateFromDiscriminatorValue); } },
                {"replies", n => { Replies = n.GetCollectionOfObjectValues<Reply>(global::Google.Apis.Kiota.Drive.Models.Reply.CreateFromDiscriminatorValue)?.AsList(); } },
                {"resolved", n => { Resolved = n.GetBoolValue(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer)
        {
            // Fail fast on a missing writer.
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            // "assigneeEmailAddress" and "mentionedEmailAddresses" are never written here. A
            // Comment that is read and then written again drops both fields, so they are
            // effectively read-only on this side.
            writer.WriteStringValue("anchor", Anchor);
            writer.WriteObjectValue<User>("author", Author);
            writer.WriteStringValue("content", Content);
            writer.WriteDateTimeOffsetValue("createdTime", CreatedTime);
            writer.WriteBoolValue("deleted", Deleted);
            writer.WriteStringValue("htmlContent", HtmlContent);
            writer.WriteStringValue("id", Id);
            writer.WriteStringValue("kind", Kind);
            writer.WriteDateTimeOffsetValue("modifiedTime", ModifiedTime);
            writer.WriteObjectValue<global::Google.Apis.Kiota.Drive.Models.Comment_quotedFileContent>("quotedFileContent", QuotedFileContent);
            // Replies are written in list order. The property notes describe that order as
            // chronological.
            writer.WriteCollectionOfObjectValues<Reply>("replies", Replies);
            writer.WriteBoolValue("resolved", Resolved);
            // Unknown fields are written last.
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
