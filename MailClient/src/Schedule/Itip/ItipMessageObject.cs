/*
 * Kind of calendar object an iTIP message carries: an event, a task, or an unsupported object.
 */
namespace MailClient.Schedule.Itip {
    public enum ItipMessageObject {
        Event,
        Task,
        UnsupportedObject
    }
}
