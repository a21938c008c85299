/*
 * Carries a login password hash and replaces its string form with a fixed placeholder.
 */
namespace MailClient.Sync.Crypto;

public sealed record ApplicationLoginSecrets(string PasswordHash)
{
    public void Deconstruct(out string PasswordHash)
    {
        PasswordHash = this.PasswordHash;
    }

    public override string ToString()
    {
        return "<protected data>";
    }
}
