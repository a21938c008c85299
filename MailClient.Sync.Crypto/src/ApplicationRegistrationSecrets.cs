/*
 * Groups a registration's password hash with the protected symmetric and asymmetric key DTOs;
 * Deconstruct returns them in constructor order, and ToString yields a fixed placeholder instead
 * of any value.
 */
namespace MailClient.Sync.Crypto;

public sealed record ApplicationRegistrationSecrets(string PasswordHash,
    ProtectedSymmetricKeyWithHashDto ProtectedSymmetricKey, ProtectedAsymmetricKeyDto ProtectedAsymmetricKey)
{
    public void Deconstruct(out string PasswordHash,
        out ProtectedSymmetricKeyWithHashDto ProtectedSymmetricKey,
        out ProtectedAsymmetricKeyDto ProtectedAsymmetricKey)
    {
        PasswordHash = this.PasswordHash;
        ProtectedSymmetricKey = this.ProtectedSymmetricKey;
        ProtectedAsymmetricKey = this.ProtectedAsymmetricKey;
    }

    public override string ToString()
    {
        return "<protected data>";
    }
}
