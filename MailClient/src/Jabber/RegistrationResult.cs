/*
 * Results of a Jabber registration, with explicit codes; Success is 0 and every other value is a
 * failure or a cancellation.
 */
namespace MailClient.Jabber {
    public enum RegistrationResult {
        Success = 0,
        SomeRequiredInformationNotProvided = 1,
        UsernameConflict = 2,
        UnknownError = 3,
        Forbidden = 4,
        BadRequest = 5,
        NotAllowed = 6,
        RegistrationRequired = 7,
        Canceled = 8
    }
}
