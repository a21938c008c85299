using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using MailClient.AI.Chat;
using MailClient.Storage.Data;
using Microsoft.Extensions.AI;
using Xunit;

namespace MailClient.Tests.AI
{
    public class AIChatTests
    {
        [Fact]
        public void ChatSendsTheQuestionsToTheEndpointOfTheSettingsAndGetsTheAnswers()
        {
            string key = Guid.NewGuid().ToString("N");
            using (var endpoint = new ChatEndpoint(key))
            {
                AIChatEngine engine = CreateEngine(endpoint.Url, key);
                var observer = new Observer();

                AIChatPromptResult result = engine.RunPromptAsync(new ChatMessage(ChatRole.User, "How many unread emails?"), false, observer, CancellationToken.None).Result;
                Assert.True(result.IsCurrentSession);
                Assert.Equal("1 messages; you asked: How many unread emails?", observer.Text.Single());
                Assert.Single(observer.Usage);

                // The second question goes with the first and its answer.
                engine.RunPromptAsync(new ChatMessage(ChatRole.User, "And yesterday?"), false, observer, CancellationToken.None).Wait();
                Assert.Equal("3 messages; you asked: And yesterday?", observer.Text.Last());
                Assert.Empty(observer.Errors);
            }
        }

        [Fact]
        public void FailingEndpointIsRetriedAndMissingSettingsAreNamed()
        {
            string key = Guid.NewGuid().ToString("N");
            using (var endpoint = new ChatEndpoint(key))
            {
                AIChatEngine engine = CreateEngine(endpoint.Url, key);
                var observer = new Observer();
                endpoint.FailuresToGive = 1;
                engine.RunPromptAsync(new ChatMessage(ChatRole.User, "Hello"), false, observer, CancellationToken.None).Wait();
                Assert.Equal(new[] { "TemporarilyUnavailable 1" }, observer.Errors);
                Assert.Equal("1 messages; you asked: Hello", observer.Text.Single());

                endpoint.FailuresToGive = 4;
                engine.RunPromptAsync(new ChatMessage(ChatRole.User, "Again"), false, observer, CancellationToken.None).Wait();
                Assert.Equal("TryAgainLater", observer.Errors.Last());
                Assert.Single(observer.Text);
            }

            var settings = NewSettings();
            AIChatEngine none;
            Assert.Equal(AIChatConfigurationError.EndpointMissing, AIChatEngine.Create(settings, out none));
            settings.SetValue(AIChatEngine.EndpointSettingKey, "127.0.0.1:1/v1");
            Assert.Equal(AIChatConfigurationError.EndpointInvalid, AIChatEngine.Create(settings, out none));
            settings.SetValue(AIChatEngine.EndpointSettingKey, "http://127.0.0.1:1/v1");
            Assert.Equal(AIChatConfigurationError.ApiKeyMissing, AIChatEngine.Create(settings, out none));
        }

        private static MailClient.Settings.Settings NewSettings()
        {
            return new MailClient.Settings.Settings(new DataStore(Path.Combine(Path.GetTempPath(), "mc-ai-" + Guid.NewGuid().ToString("N") + ".dat")));
        }

        private static AIChatEngine CreateEngine(string url, string key)
        {
            var settings = NewSettings();
            settings.SetValue(AIChatEngine.EndpointSettingKey, url);
            settings.SetValue(AIChatEngine.ApiKeySettingKey, key);
            settings.SetValue(AIChatEngine.ModelSettingKey, "stand-in");
            AIChatEngine engine;
            Assert.Equal(AIChatConfigurationError.None, AIChatEngine.Create(settings, out engine));
            return engine;
        }

        private sealed class Observer : IAIChatPromptObserver
        {
            public readonly List<string> Text = new List<string>();
            public readonly List<UsageContent> Usage = new List<UsageContent>();
            public readonly List<string> Errors = new List<string>();

            public void OnResponseContent(string responseId, AIContent content)
            {
                if (content is TextContent text)
                    Text.Add(text.Text);
                else if (content is UsageContent usage)
                    Usage.Add(usage);
            }

            public void OnTransientError(AIChatTransientErrorStatus status)
            {
                Errors.Add(status.Kind + " " + status.RetryAttempt);
            }

            public void OnTerminalError(AIChatTerminalErrorStatusKind status)
            {
                Errors.Add(status.ToString());
            }
        }
    }
}
