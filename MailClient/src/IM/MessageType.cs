/*
 * Separates a plain instant message from a chat message.
 */
namespace MailClient.IM {
    public enum MessageType {
        Message,
        ChatMessage
    }
}
