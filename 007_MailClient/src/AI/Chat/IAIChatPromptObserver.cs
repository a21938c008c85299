using Microsoft.Extensions.AI;

namespace MailClient.AI.Chat;

/// <summary>
/// Receives what happens to one prompt while the engine runs it: the contents of the answer as
/// they arrive, retries, and the error that ends it without an answer.
/// </summary>
public interface IAIChatPromptObserver
{
    void OnResponseContent(string responseId, AIContent content);

    void OnTransientError(AIChatTransientErrorStatus status);

    void OnTerminalError(AIChatTerminalErrorStatusKind status);
}
