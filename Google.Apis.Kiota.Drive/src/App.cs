#pragma warning disable CS0618
using Microsoft.Kiota.Abstractions.Extensions;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
namespace Google.Apis.Kiota.Drive.Models {
    // Model for one installed app. Every property is nullable, so a field the server leaves out
    // stays null instead of turning into false or an empty string. Fields without a matching
    // deserializer are kept in AdditionalData.
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    #pragma warning disable CS1591
    public class App : IAdditionalDataHolder, IParsable {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>Whether the app is authorized to access data on the user's Drive.</summary>
        public bool? Authorized { get; set; }
        /// <summary>The template url to create a new file with this app in a given folder. The template will contain the {folderId} to be replaced by the folder to create the new file in.</summary>
        public string CreateInFolderTemplate { get; set; }
        /// <summary>The url to create a new file with this app.</summary>
        public string CreateUrl { get; set; }
        /// <summary>Whether the app has drive-wide scope. An app with drive-wide scope can access all files in the user's drive.</summary>
        public bool? HasDriveWideScope { get; set; }
        /// <summary>The various icons for the app.</summary>
        public List<AppIcons> Icons { get; set; }
        /// <summary>The ID of the app.</summary>
        public string Id { get; set; }
        /// <summary>Whether the app is installed.</summary>
        public bool? Installed { get; set; }
        /// <summary>The type of the resource.</summary>
        public string Kind { get; set; }
        /// <summary>A long description of the app.</summary>
        public string LongDescription { get; set; }
        /// <summary>The name of the app.</summary>
        public string Name { get; set; }
        /// <summary>The type of object this app creates (e.g. Chart). If empty, the app name should be used instead.</summary>
        public string ObjectType { get; set; }
        /// <summary>The template url to open a file with this app. The template will contain {ids} and/or {exportIds} to be replaced by the actual file ids.</summary>
        public string OpenUrlTemplate { get; set; }
        /// <summary>The list of primary file extensions.</summary>
        public List<string> PrimaryFileExtensions { get; set; }
        /// <summary>The list of primary mime types.</summary>
        public List<string> PrimaryMimeTypes { get; set; }
        /// <summary>The ID of the product listing for this app.</summary>
        public string ProductId { get; set; }
        /// <summary>A link to the product listing for this app.</summary>
        public string ProductUrl { get; set; }
        /// <summary>The list of secondary file extensions.</summary>
        public List<string> SecondaryFileExtensions { get; set; }
        /// <summary>The list of secondary mime types.</summary>
        public List<string> SecondaryMimeTypes { get; set; }
        /// <summary>A short description of the app.</summary>
        public string ShortDescription { get; set; }
        /// <summary>Whether this app supports creating new objects.</summary>
        public bool? SupportsCreate { get; set; }
        /// <summary>Whether this app supports importing Google Docs.</summary>
        public bool? SupportsImport { get; set; }
        /// <summary>Whether this app supports opening more than one file.</summary>
        public bool? SupportsMultiOpen { get; set; }
        /// <summary>Whether this app supports creating new files when offline.</summary>
        public bool? SupportsOfflineCreate { get; set; }
        /// <summary>Whether the app is selected as the default handler for the types it supports.</summary>
        public bool? UseByDefault { get; set; }
        /// <summary>
        /// Instantiates a new app and sets the default values.
        /// </summary>
        public App() {
            // AdditionalData must be non-null before parsing, because unknown JSON fields get
            // stored in it and Serialize writes it back out.
            AdditionalData = new Dictionary<string, object>();
            // This default is only the starting value. A "kind" field in the payload overwrites
            // it, and an explicit null in the payload leaves it null.
            Kind = "drive#app";
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="App"/></returns>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static App CreateFromDiscriminatorValue(IParseNode parseNode) {
            // There is no discriminator, so every node produces a plain App. The null check is
            // only there to reject a missing node.
            if(parseNode == default) throw new ArgumentNullException(nameof(parseNode));
            return new App();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A IDictionary<string, Action<IParseNode>></returns>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers() {
            // The keys must match the JSON property names exactly, since they are used for lookup.
            // A misspelled key sends that field into AdditionalData and leaves the property null.
            // Collections stay null when the field is absent.
            return new Dictionary<string, Action<IParseNode>> {
                {"authorized", n => { Authorized = n.GetBoolValue(); } },
                {"createInFolderTemplate", n => { CreateInFolderTemplate = n.GetStringValue(); } },
                {"createUrl", n => { CreateUrl = n.GetStringValue(); } },
                {"hasDriveWideScope", n => { HasDriveWideScope = n.GetBoolValue(); } },
                {"icons", n => { Icons = n.GetCollectionOfObjectValues<AppIcons>(AppIcons.CreateFromDiscriminatorValue)?.AsList(); } },
                {"id", n => { Id = n.GetStringValue(); } },
                {"installed", n => { Installed = n.GetBoolValue(); } },
                {"kind", n => { Kind = n.GetStringValue(); } },
                {"longDescription", n => { LongDescription = n.GetStringValue(); } },
                {"name", n => { Name = n.GetStringValue(); } },
                {"objectType", n => { ObjectType = n.GetStringValue(); } },
                {"openUrlTemplate", n => { OpenUrlTemplate = n.GetStringValue(); } },
                {"primaryFileExtensions", n => { PrimaryFileExtensions = n.GetCollectionOfPrimitiveValues<string>()?.AsList(); } },
                {"primaryMimeTypes", n => { PrimaryMimeTypes = n.GetCollectionOfPrimitiveValues<string>()?.AsList(); } },
                {"productId", n => { ProductId = n.GetStringValue(); } },
                {"productUrl", n => { ProductUrl = n.GetStringValue(); } },
                {"secondaryFileExtensions", n => { SecondaryFileExtensions = n.GetCollectionOfPrimitiveValues<string>()?.AsList(); } },
                {"secondaryMimeTypes", n => { SecondaryMimeTypes = n.GetCollectionOfPrimitiveValues<string>()?.AsList(); } },
                {"shortDescription", n => { ShortDescription = n.GetStringValue(); } },
                {"supportsCreate", n => { SupportsCreate = n.GetBoolValue(); } },
                {"supportsImport", n => { SupportsImport = n.GetBoolValue(); } },
                {"supportsMultiOpen", n => { SupportsMultiOpen = n.GetBoolValue(); } },
                {"supportsOfflineCreate", n => { SupportsOfflineCreate = n.GetBoolValue(); } },
                {"useByDefault", n => { UseByDefault = n.GetBoolValue(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer) {
            // Throw before anything is written, so a null writer never leaves a partly written
            // object behind.
            if (writer == null) {
                throw new ArgumentNullException(nameof(writer));
            }
            // Every property is written, including the Kind default set in the constructor. That
            // means a freshly built App round-trips with kind set to "drive#app".
            writer.WriteBoolValue("authorized", Authorized);
            writer.WriteStringValue("createInFolderTemplate", CreateInFolderTemplate);
            writer.WriteStringValue("createUrl", CreateUrl);
            writer.WriteBoolValue("hasDriveWideScope", HasDriveWideScope);
            writer.WriteCollectionOfObjectValues<AppIcons>("icons", Icons);
            writer.WriteStringValue("id", Id);
            writer.WriteBoolValue("installed", Installed);
            writer.WriteStringValue("kind", Kind);
            writer.WriteStringValue("longDescription", LongDescription);
            writer.WriteStringValue("name", Name);
            writer.WriteStringValue("objectType", ObjectType);
            writer.WriteStringValue("openUrlTemplate", OpenUrlTemplate);
            writer.WriteCollectionOfPrimitiveValues<string>("primaryFileExtensions", PrimaryFileExtensions);
            writer.WriteCollectionOfPrimitiveValues<string>("primaryMimeTypes", PrimaryMimeTypes);
            writer.WriteStringValue("productId", ProductId);
            writer.WriteStringValue("productUrl", ProductUrl);
            writer.WriteCollectionOfPrimitiveValues<string>("secondaryFileExtensions", SecondaryFileExtensions);
            writer.WriteCollectionOfPrimitiveValues<string>("secondaryMimeTypes", SecondaryMimeTypes);
            writer.WriteStringValue("shortDescription", ShortDescription);
            writer.WriteBoolValue("supportsCreate", SupportsCreate);
            writer.WriteBoolValue("supportsImport", SupportsImport);
            writer.WriteBoolValue("supportsMultiOpen", SupportsMultiOpen);
            writer.WriteBoolValue("supportsOfflineCreate", SupportsOfflineCreate);
            writer.WriteBoolValue("useByDefault", UseByDefault);
            // Unknown fields are written last, so they follow the known ones. A key here that
            // duplicates a known property name would be emitted a second time.
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
#pragma warning restore CS0618
