/*
 * Bundles the old and new password hashes with both protected key DTOs for a password change;
 * Deconstruct returns them in constructor order, and ToString returns a fixed placeholder so
 * printing the record shows none of these values.
 */
namespace MailClient.Sync.Crypto;

public sealed record ApplicationPasswordChangeSecrets(string OldPasswordHash, string NewPasswordHash,
    ProtectedSymmetricKeyWithHashDto ProtectedSymmetricKey, ProtectedAsymmetricKeyDto ProtectedAsymmetricKey)
{
    public void Deconstruct(out string OldPasswordHash, out string NewPasswordHash,
        out ProtectedSymmetricKeyWithHashDto ProtectedSymmetricKey,
        out ProtectedAsymmetricKeyDto ProtectedAsymmetricKey)
    {
        OldPasswordHash = this.OldPasswordHash;
        NewPasswordHash = this.NewPasswordHash;
        ProtectedSymmetricKey = this.ProtectedSymmetricKey;
        ProtectedAsymmetricKey = this.ProtectedAsymmetricKey;
    }

    public override string ToString()
    {
        return "<protected data>";
    }
}
