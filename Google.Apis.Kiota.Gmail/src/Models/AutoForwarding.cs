using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;

#pragma warning disable CS0618
namespace Google.Apis.Kiota.Gmail.Models
{
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    public partial class AutoForwarding : IAdditionalDataHolder, IParsable
    {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>An disposition property</summary>
        public AutoForwarding_disposition? Disposition { get; set; }
        /// <summary>An email_address property</summary>
        public string EmailAddress { get; set; }
        /// <summary>An enabled property</summary>
        public bool? Enabled { get; set; }
        /// <summary>
        /// Instantiates a new <see cref="global::Google.Apis.Kiota.Gmail.Models.AutoForwarding"/> and sets the default values.
        /// </summary>
        public AutoForwarding()
        {
            // Starts empty so unknown JSON members can be collected during parsing and written
            // back out.
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::Google.Apis.Kiota.Gmail.Models.AutoForwarding CreateFromDiscriminatorValue(IParseNode parseNode)
        {
            // The node is not inspected; there is no subtype to pick, so a plain instance is
            // always returned.
            if (parseNode is null) throw new ArgumentNullException(nameof(parseNode));
            return new global::Google.Apis.Kiota.Gmail.Models.AutoForwarding();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers()
        {
            // Keys are the JSON member names and are matched as written; a member with any other
            // name is not set by this table.
            return new Dictionary<string, Action<IParseNode>>
            {
                { "disposition", n => { Disposition = n.GetEnumValue<global::Google.Apis.Kiota.Gmail.Models.AutoForwarding_disposition>(); } },
                { "emailAddress", n => { EmailAddress = n.GetStringValue(); } },
                { "enabled", n => { Enabled = n.GetBoolValue(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer)
        {
            if (writer is null) throw new ArgumentNullException(nameof(writer));
            // Disposition and Enabled are nullable, so an unset value can be told apart from the
            // enum's first member or from false.
            writer.WriteEnumValue<global::Google.Apis.Kiota.Gmail.Models.AutoForwarding_disposition>("disposition", Disposition);
            writer.WriteStringValue("emailAddress", EmailAddress);
            writer.WriteBoolValue("enabled", Enabled);
            // Extra members are written last, after the known fields.
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
