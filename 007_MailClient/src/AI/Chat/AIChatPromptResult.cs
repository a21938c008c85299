namespace MailClient.AI.Chat;

/// <summary>
/// The outcome of one prompt. <see cref="IsCurrentSession"/> is false when a new conversation was
/// started while the prompt ran, so its end must not touch the conversation shown.
/// </summary>
public sealed record AIChatPromptResult(bool IsCurrentSession);
