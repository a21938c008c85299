/*
 * Prepares an outgoing user chat message for the AI engine, runs the prompt, and then reflects the
 * result in the embedded web chat view. OnPromptSent puts the composer attachments' metadata at
 * the front of the message. It then appends UI-state notes only when the conversations mode, the
 * mail format settings or the visible message differ from what was last reported. Those notes are
 * tracked in the reported and currentVisible fields, which persist between prompts. After awaiting
 * engine.RunPromptAsync, it stores the returned mode and, for the current session only, sends
 * notices, context usage and the end-of-prompt script to the browser.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;
using CefGlue.WindowsForms;
using MailClient.AI;
using MailClient.AI.Chat;
using MailClient.AI.Reading;
using MailClient.AI.Tools;
using MailClient.AppLinks;
using MailClient.Attachments;
using MailClient.Calendar;
using MailClient.Common.UI;
using MailClient.Common.UI.Algorithms;
using MailClient.Common.UI.WebBrowser;
using MailClient.Data;
using MailClient.Mail;
using MailClient.Native;
using MailClient.Settings;
using MailClient.Settings.AI;
using MailClient.Storage.Application.Conversation;
using MailClient.Storage.Application.Mail;
using MailClient.Storage.Data;
using MailClient.Storage.Mail;
using MailClient.Storage.Search;
using MailClient.UI.Controls.ControlSidebar;
using MailClient.UI.Forms;
using MailClient.UI.Mail;
using Microsoft.Extensions.AI;
using MailClient.Utils;
using MailClient.Utils.Collections;
using MailClient.Utils.Net.Http;
using MailClient.Utils.Storage;
using MailClient.Utils.WebBrowser;

#pragma warning disable CA1707
namespace MailClient.UI.Controls.RightSpine;

public partial class ControlSidebarBoxAIChat : ControlSidebarBox, IAIChatContextSource
{
    /// <summary>
    /// Signature for a function that builds a script string from an attachment, its icon URL and
    /// its formatted size string.
    /// </summary>
    private delegate string MailAttachmentIdHtmlAddedScriptGenerator(
        Attachment             attachment,
        string                 iconUrl,
        string                 sizeStr);

    [SupportedOSPlatform("windows")]
    private async Task OnPromptSent(AIChatEngine engine, Size scale, string messageId, ChatMessage message, CancellationToken cancellationToken)
    {
        // The attachment block runs only when the control has items, and it clears them at the end
        // so the next prompt does not resend them.
        if (this.controlAttachments.HasItems)
        {
            this.controlAttachments.Visible = false;

            StringBuilder sbAttachments = new StringBuilder();
            sbAttachments.AppendLine("[APPLICATION CONTEXT - USER ATTACHMENTS]");
            sbAttachments.AppendLine("For detailed attachment-handling guidance, use the `attachments` skill.");

            // Only composer attachments whose Source path still exists on disk are described and
            // shown. Any others are skipped but are still removed by ClearAttachments below.
            foreach (AttachmentComposer attachment in this.controlAttachments.Attachments.OfType<AttachmentComposer>()
                                                          .Where(ac => ac.Source    != null &&
                                                                       File.Exists(ac.Source)))
            {
                // The file is registered with the engine's validation utilities, and the returned
                // value is turned into the attachmentId that the model sees.
                string attachmentId = ItemIdUtils.GetAttachmentId(engine.ValidationUtils.AddFileAttachment(attachment.Source));

                sbAttachments.AppendLine($"attachmentId: {attachmentId}");
                sbAttachments.AppendLine($"name: \"{attachment.Filename}\"");
                sbAttachments.AppendLine($"content-type: {attachment.ContentType}");
                sbAttachments.AppendLine($"size: {attachment.Size}");
                sbAttachments.AppendLine();

                string sizeStr    = BaseTextHelpers.SizeToString(attachment.Size);
                // The icon key comes from the lower-cased extension of the sanitized filename. For
                // example, "Report.PDF" gives "attachment_pdf", and a name with no extension gives
                // "attachment_".
                string key        = "attachment_" + Path.GetExtension(PathUtils.ReplaceInvalidPathCharsWithUnderscore(attachment.Filename)).ToLowerInvariant().TrimStart('.');
                string iconUrl    = InternetProtocol.ImageProtocol.GetImageUrl(key, scale);

                // An icon is added once per key, so all files sharing an extension reuse the same
                // image URL. The icon lookup and registration run through this control's
                // SafeInvoke.
                if (!InternetProtocol.ImageProtocol.ContainsKey(key))
                {
                    this.SafeInvoke(() =>
                    {
                        Image iconImage = UIUtils.GetItemIcon(UIUtils.GetItemType(attachment.Filename), attachment.Filename, IconReader.IconSize.Small);

                        InternetProtocol.ImageProtocol.AddImage(key, iconImage);
                    });
                }

                // Adds the attachment chip to the chat bubble identified by messageId, once for
                // each attachment in the loop.
                this.webBrowser.ExecuteJavaScript(this.AddPromptAttachmentJS(messageId, attachmentId, attachment.Filename, iconUrl, sizeStr));
            }

            sbAttachments.AppendLine("[END APPLICATION CONTEXT]");
            // Inserted at index 0 so that the attachment context comes before the user's own text
            // in the message.
            message.Contents.Insert(0, new TextContent(sbAttachments.ToString()));

            this.controlAttachments.ClearAttachments();
        }

        // This check and the two below compare against the last value told to the model. A note is
        // added only after a change, and the stored value is updated first so it is reported just
        // once.
        if (this.reportedConversationsMode != CommonSettings.ConversationsMode)
        {
            this.reportedConversationsMode = CommonSettings.ConversationsMode;

            message.Contents.Add(new TextContent("[APPLICATION CONTEXT - UI STATE] Conversations mode changed: " +
                                                 AIChatInstructions.GetConversationsInstructions(this.reportedConversationsMode)));
        }

        if (this.reportedNewMailFormat != (MessageFormatType)Program.Settings.NewMailFormat)
        {
            this.reportedNewMailFormat = (MessageFormatType)Program.Settings.NewMailFormat;

            message.Contents.Add(new TextContent("[APPLICATION CONTEXT - UI STATE] New mail preferred format changed: " +
                                                 AIChatInstructions.GetNewMailFormatInstructions(this.reportedNewMailFormat)));
        }

        if (this.reportedReplyMailFormat != Program.Settings.ReplyMailFormat)
        {
            this.reportedReplyMailFormat = Program.Settings.ReplyMailFormat;

            message.Contents.Add(new TextContent("[APPLICATION CONTEXT - UI STATE] Reply mail preferred format changed: " +
                                                AIChatInstructions.GetReplyMailFormatInstructions(this.reportedReplyMailFormat)));
        }

        // If no parent formMain is found, newMessage is null and the switch below reports that no
        // email is visible.
        IMailMessageItem? newMessage = UIUtils.GetParent<formMain>(this)?.CurrentMessage;
        // The count is tracked so that a conversation gaining messages is reported again even
        // while the same object stays visible. Non-conversation items use 0.
        long messageCount = (newMessage as ConversationItem)?.MessageCount ?? 0;

        // Uses reference identity, so a new instance representing the same mail still counts as a
        // change.
        if (!ReferenceEquals(this.currentVisibleMessage, newMessage) ||
            this.currentVisibleMessageCount != messageCount)
        {
            this.currentVisibleMessage = newMessage;
            this.currentVisibleMessageCount = messageCount;

            message.Contents.Add(new TextContent(newMessage switch
            {
                MailItem           mailItem           => $"[APPLICATION CONTEXT - UI STATE] User now sees email with emailId: {ItemIdUtils.GetEmailId(mailItem)} and accountId: {ItemIdUtils.GetAccountId(mailItem)} next to the AI assistant chat",
                ConversationItem conversationItem => GetVisibleConversationContext(ItemIdUtils.GetConversationId(conversationItem),
                                                                                   ItemIdUtils.GetAccountId(conversationItem),
                                                                                   conversationItem.MessageCount,
                                                                                   GetOnlyEmailId(conversationItem)),
                _ => "[APPLICATION CONTEXT - UI STATE] User now sees no email or conversation next to the AI assistant chat"
            }));
        }

        // Plan support follows the Plan Mode menu item's checked state at send time.
        AIChatPromptResult result = await engine.RunPromptAsync(
            messageToSend:     message,
            planSupported:     this.menuItem_PlanMode.Checked,
            observer:          new PromptObserver(this, messageId),
            cancellationToken: cancellationToken);

        AIChatEngineMode?   mode    = result.Mode;
        if (mode != null)
        {
            // The mode is assigned through SafeBeginInvoke, and the returned value is discarded
            // without awaiting, so the mode update is not awaited here.
            _ = this.SafeBeginInvoke<bool>(() => { this.mode = mode; return true; });
        }

        // Results from a session that is no longer current skip these notices and the final view
        // updates.
        if (result is { ConversationRestarted: true, IsCurrentSession: true })
        {
            this.webBrowser.ExecuteJavaScript("{ addTerminalErrorResponse(\"" + messageId + "\", \"\", \"conversation-restarted\"); }");
        }

        if (result is { ContextCompacted: true, IsCurrentSession: true })
        {
            this.webBrowser.ExecuteJavaScript("{ addTerminalErrorResponse(\"" + messageId + "\", \"\", \"context-compacted\"); }");
        }

        // The end-of-prompt script runs last, after context usage and the chat-only notice have
        // been shown for this message.
        if (result.IsCurrentSession)
        {
            this.ShowContextUsage(messageId, engine);
            this.ShowChatOnlyNotice(messageId, engine);

            this.webBrowser.ExecuteJavaScript(this.EndPromptJS(messageId));
        }
    }
}
#pragma warning restore CA1707
