/*
 * Task states numbered from 1, so NoStatus is 1 and Cancelled is 5, and 0 names no member.
 */
namespace MailClient.Schedule.Task {
    public enum TaskStatus {
        NoStatus = 1,
        NeedsAction,
        Completed,
        InProcess,
        Cancelled
    }
}
