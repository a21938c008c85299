namespace MailClient.Sync.Crypto
{
    [global::System.Text.Json.Serialization.JsonSourceGenerationOptionsAttribute(PropertyNameCaseInsensitive = true)]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::MailClient.Sync.Crypto.ProtectedSymmetricKeyDto))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::MailClient.Sync.Crypto.ProtectedAsymmetricKeyDto))]
    public partial class CryptographyJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
    }
}
