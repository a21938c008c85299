namespace MailClient.AI.Chat;

/// <summary>
/// Why a prompt is being retried; the chat shows it while it waits.
/// </summary>
public enum AIChatTransientErrorStatusKind
{
    /// <summary>The endpoint could not be reached or the connection broke.</summary>
    ConnectionLost,

    /// <summary>The endpoint asked to slow down (HTTP 429).</summary>
    ServiceBusy,

    /// <summary>The endpoint failed on its side (HTTP 5xx).</summary>
    TemporarilyUnavailable,
}

/// <summary>
/// A retry in progress: its reason and the number of the attempt about to be made.
/// </summary>
public readonly record struct AIChatTransientErrorStatus(AIChatTransientErrorStatusKind Kind, int RetryAttempt);

/// <summary>
/// Why a prompt ended without a complete answer.
/// </summary>
public enum AIChatTerminalErrorStatusKind
{
    /// <summary>The answer stopped before it was finished.</summary>
    ResponseInterrupted,

    /// <summary>The answer reached the model's length limit.</summary>
    ResponseTruncated,

    /// <summary>The endpoint withheld the answer by its content rules.</summary>
    ContentRestricted,

    /// <summary>The endpoint kept failing after every retry.</summary>
    TryAgainLater,

    /// <summary>The endpoint gave no usable answer.</summary>
    ResponseIncomplete,
}

/// <summary>
/// What in the AI settings keeps the chat from reaching its endpoint.
/// </summary>
public enum AIChatConfigurationError
{
    None,
    EndpointMissing,
    EndpointInvalid,
    ApiKeyMissing,
    ModelsMissing,
}
