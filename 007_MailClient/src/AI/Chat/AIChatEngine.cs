using System;
using System.ClientModel;
using System.ClientModel.Primitives;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.AI;
using OpenAI;

namespace MailClient.AI.Chat;

/// <summary>
/// Runs the AI chat's conversation against an OpenAI-style endpoint: each prompt is added to the
/// conversation, sent with the conversation so far, and the answer's contents are handed to the
/// prompt's observer and kept for the next prompt. Failures the endpoint reports as passing are
/// retried a few times, each retry reported to the observer.
/// </summary>
public sealed class AIChatEngine
{
    public const string EndpointSettingKey = "CustomAIEndpoint";
    public const string ApiKeySettingKey = "CustomAIApiKey";
    public const string ModelSettingKey = "CustomAIModel";

    /// <summary>
    /// Attempts after the first, and the wait before each, doubled every time.
    /// </summary>
    private const int MaxRetries = 3;
    private static readonly TimeSpan FirstRetryDelay = TimeSpan.FromSeconds(1);

    private readonly IChatClient chatClient;
    private readonly List<ChatMessage> conversation = [];
    private readonly object sync = new();
    private long session;

    public AIChatEngine(IChatClient chatClient)
    {
        this.chatClient = chatClient;
    }

    /// <summary>
    /// Creates the engine for the endpoint, API key and model the settings name, or gives the
    /// first of them that is missing or wrong.
    /// </summary>
    public static AIChatConfigurationError Create(Settings.Settings settings, out AIChatEngine? engine)
    {
        engine = null;
        string endpoint = settings.GetValue(EndpointSettingKey, string.Empty).Trim();
        string apiKey = settings.GetValue(ApiKeySettingKey, string.Empty).Trim();
        string model = settings.GetValue(ModelSettingKey, string.Empty).Trim();

        if (endpoint.Length == 0)
            return AIChatConfigurationError.EndpointMissing;
        if (!Uri.TryCreate(endpoint, UriKind.Absolute, out Uri? endpointUri) || (endpointUri.Scheme != Uri.UriSchemeHttp && endpointUri.Scheme != Uri.UriSchemeHttps))
            return AIChatConfigurationError.EndpointInvalid;
        if (apiKey.Length == 0)
            return AIChatConfigurationError.ApiKeyMissing;
        if (model.Length == 0)
            return AIChatConfigurationError.ModelsMissing;

        // The engine retries and reports each retry itself, so the client does not retry.
        var options = new OpenAIClientOptions { Endpoint = endpointUri, RetryPolicy = new ClientRetryPolicy(0) };
        engine = new AIChatEngine(new OpenAIClient(new ApiKeyCredential(apiKey), options).GetChatClient(model).AsIChatClient());
        return AIChatConfigurationError.None;
    }

    /// <summary>
    /// Forgets the conversation; prompts still running then end outside the current session.
    /// </summary>
    public void StartNewConversation()
    {
        lock (sync)
        {
            conversation.Clear();
            session++;
        }
    }

    /// <summary>
    /// Sends <paramref name="messageToSend"/> with the conversation so far and hands the answer to
    /// <paramref name="observer"/>. The prompt carries the current local date and time, which the
    /// assistant's skills expect with every prompt.
    /// </summary>
    /// <param name="planSupported">Whether the user allows a plan first; this engine answers directly.</param>
    public async Task<AIChatPromptResult> RunPromptAsync(ChatMessage messageToSend, bool planSupported, IAIChatPromptObserver observer, CancellationToken cancellationToken)
    {
        DateTimeOffset now = DateTimeOffset.Now;
        messageToSend.Contents.Add(new TextContent($"[APPLICATION CONTEXT - CURRENT TIME] Local date and time: {now:yyyy-MM-dd HH:mm:ss zzz} ({now:dddd})"));

        long promptSession;
        List<ChatMessage> messages;
        lock (sync)
        {
            promptSession = session;
            conversation.Add(messageToSend);
            messages = [.. conversation];
        }

        ChatResponse? response = await GetResponseWithRetriesAsync(messages, observer, cancellationToken).ConfigureAwait(false);

        lock (sync)
        {
            if (promptSession != session)
                return new AIChatPromptResult(false);

            if (response == null)
            {
                // A prompt without an answer is not kept, so the next prompt is not sent after an
                // unanswered one.
                conversation.Remove(messageToSend);
                return new AIChatPromptResult(true);
            }

            conversation.AddRange(response.Messages);
        }

        string responseId = response.ResponseId ?? Guid.NewGuid().ToString("N");
        bool answered = false;

        foreach (ChatMessage message in response.Messages)
        {
            foreach (AIContent content in message.Contents)
            {
                answered |= content is TextContent text && text.Text.Length > 0;
                observer.OnResponseContent(responseId, content);
            }
        }

        if (response.Usage != null)
            observer.OnResponseContent(responseId, new UsageContent(response.Usage));

        if (response.FinishReason == ChatFinishReason.Length)
            observer.OnTerminalError(AIChatTerminalErrorStatusKind.ResponseTruncated);
        else if (response.FinishReason == ChatFinishReason.ContentFilter)
            observer.OnTerminalError(AIChatTerminalErrorStatusKind.ContentRestricted);
        else if (!answered)
            observer.OnTerminalError(AIChatTerminalErrorStatusKind.ResponseIncomplete);

        return new AIChatPromptResult(true);
    }

    /// <summary>
    /// Gives the endpoint's answer, or null when it failed for good (the observer has then been
    /// told why). Cancellation is passed on as it is.
    /// </summary>
    private async Task<ChatResponse?> GetResponseWithRetriesAsync(List<ChatMessage> messages, IAIChatPromptObserver observer, CancellationToken cancellationToken)
    {
        TimeSpan delay = FirstRetryDelay;

        for (int attempt = 0; ; attempt++)
        {
            AIChatTransientErrorStatusKind kind;

            try
            {
                return await chatClient.GetResponseAsync(messages, null, cancellationToken).ConfigureAwait(false);
            }
            catch (ClientResultException ex) when (ex.Status == 429)
            {
                kind = AIChatTransientErrorStatusKind.ServiceBusy;
            }
            catch (ClientResultException ex) when (ex.Status >= 500)
            {
                kind = AIChatTransientErrorStatusKind.TemporarilyUnavailable;
            }
            catch (Exception ex) when (!cancellationToken.IsCancellationRequested && (ex is HttpRequestException || ex is IOException || ex is ClientResultException { Status: 0 }))
            {
                kind = AIChatTransientErrorStatusKind.ConnectionLost;
            }

            if (attempt == MaxRetries)
            {
                observer.OnTerminalError(AIChatTerminalErrorStatusKind.TryAgainLater);
                return null;
            }

            observer.OnTransientError(new AIChatTransientErrorStatus(kind, attempt + 1));
            await Task.Delay(delay, cancellationToken).ConfigureAwait(false);
            delay += delay;
        }
    }
}
