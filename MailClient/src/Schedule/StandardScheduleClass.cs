/*
 * Access class of a schedule item, with None as 0 and explicit values 1 to 3.
 */
namespace MailClient.Schedule {
    public enum StandardScheduleClass {
        None           = 0,
        Public         = 1,
        Private        = 2,
        Confidential   = 3
    }
}
