/*
 * Contract for a runnable Sieve action, which Perform carries out; ToString is redeclared here.
 */
namespace MailClient.Filters.Sieve {
    public interface ISieveAction {
        void Perform();
        string ToString();
    }
}
