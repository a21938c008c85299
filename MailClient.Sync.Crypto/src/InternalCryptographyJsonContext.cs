namespace MailClient.Sync.Crypto
{
    using global::System.Text.Json.Serialization;

    [global::System.Text.Json.Serialization.JsonSourceGenerationOptionsAttribute(PropertyNameCaseInsensitive = true)]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::MailClient.Sync.Crypto.ProtectedSymmetricKeyJsonModel))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::MailClient.Sync.Crypto.ProtectedAsymmetricKeyJsonModel))]
    internal partial class InternalCryptographyJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
    }
}
