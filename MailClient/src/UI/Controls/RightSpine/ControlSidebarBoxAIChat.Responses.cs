/*
 * Renders the pieces of an AI chat response into the embedded CEF browser and handles the browser
 * messages that come back from it. Each Append/Report/Remove method builds a small JavaScript
 * block that calls a page function, keyed by message id and response id. Every text value goes
 * through JsUtils.JavaScriptStringEncode before it is placed inside quotes. The On* handlers
 * decode arguments sent from the page and then do one of three things: complete the pending
 * tool-approval task, replace placeholder images for referenced items with avatars or icons, or
 * show and hide hover balloons. State shared with the rest of the class includes toolApprovalTCS,
 * avatarsTracker, balloonManager, baloonCancelledCheck and the inline image protocol cache.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Microsoft.Extensions.AI;
using MailClient.AI;
using MailClient.AI.Chat;
using MailClient.AI.Services;
using MailClient.AppLinks;
using MailClient.Common;
using MailClient.Common.Cefs;
using MailClient.Common.UI;
using MailClient.Common.UI.FormControls;
using MailClient.Common.UI.Themes;
using MailClient.HtmlOperations;
using MailClient.Http;
using MailClient.Utils;
using MailClient.Accounts;
using MailClient.Accounts.Mail;
using MailClient.Contact;
using MailClient.Mail;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Contact;
using MailClient.Storage.Application.Conversation;
using MailClient.Storage.Application.Mail;
using MailClient.Storage.Application.NotesRecipients;
using MailClient.Storage.Mail;
using MailClient.Storage.Mail.Data;
using MailClient.Storage.Mail.Query;
using MailClient.Storage.Query;
using MailClient.Storage.Storages.Mail;
using MailClient.UI.BalloonDetail;
using MailClient.UI.Controls.Content;
using MailClient.UI.Controls.Content.History;
using MailClient.UI.Controls.ControlSidebar;
using MailClient.UI.Controls.DetailControls;
using MailClient.UI.Controls.Folders.controlFolders;
using MailClient.UI.Controls.OnlineMeetingsManager;
using MailClient.UI.Controls.ToDoTodayManager;
using MailClient.UI.Dialog;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Extensions.Logging;
using Xilium.CefGlue;
using Xilium.CefGlue.WindowsForms;
using McInlineProtocol = MailClient.Common.UI.Controls.CefWebBrowserEx.InternetProtocol;
using System.Drawing.Drawing2D;
using MailClient.Common.UI.Controls.CefWebBrowserEx;

namespace MailClient.UI.Controls.RightSpine
{
    public partial class ControlSidebarBoxAIChat :
        ControlSidebarBox,
        IAIChatContextSource
    {
        /// <summary>
        /// Returns early when the control is being or has been disposed, so no script is sent to a
        /// torn-down browser. The page call gets an empty string in the response-id slot, because
        /// the error belongs to the message as a whole.
        /// </summary>
        private void ReportModelUnavailableError(string messageId, string model)
        {
            if (Disposing || IsDisposed)
            {
                return;
            }

            webBrowser.ExecuteJavaScript($$"""
            {
                addModelUnavailableErrorResponse("{{messageId}}", "", "{{JsUtils.JavaScriptStringEncode(model)}}");
            }
            """);
        }

        /// <summary>
        /// Uses the same disposal guard and argument layout as ReportModelUnavailableError. Only
        /// the page function differs, so the page can word an unsupported model differently from an
        /// unreachable one.
        /// </summary>
        private void ReportModelUnsupportedError(string messageId, string model)
        {
            if (Disposing || IsDisposed)
            {
                return;
            }

            webBrowser.ExecuteJavaScript($$"""
            {
                addModelUnsupportedErrorResponse("{{messageId}}", "", "{{JsUtils.JavaScriptStringEncode(model)}}");
            }
            """);
        }

        /// <summary>
        /// Same guard and argument layout as the built-in model variants, but it calls the page
        /// function for custom AI models.
        /// </summary>
        private void ReportCustomAIModelUnavailableError(string messageId, string model)
        {
            if (Disposing || IsDisposed)
            {
                return;
            }

            webBrowser.ExecuteJavaScript($$"""
            {
                addCustomAIModelUnavailableErrorResponse("{{messageId}}", "", "{{JsUtils.JavaScriptStringEncode(model)}}");
            }
            """);
        }

        /// <summary>
        /// Reports a custom model that is reachable but not supported. The guard and arguments
        /// match the other three Report methods.
        /// </summary>
        private void ReportCustomAIModelUnsupportedError(string messageId, string model)
        {
            if (Disposing || IsDisposed)
            {
                return;
            }

            webBrowser.ExecuteJavaScript($$"""
            {
                addCustomAIModelUnsupportedErrorResponse("{{messageId}}", "", "{{JsUtils.JavaScriptStringEncode(model)}}");
            }
            """);
        }

        /// <summary>
        /// Appends one text chunk to the response named by responseId. Unlike the Report methods,
        /// it has no disposal check, so callers run it only while the browser is alive.
        /// </summary>
        private void AppendResponseTextContent(string messageId, string responseId, TextContent content)
        {
            webBrowser.ExecuteJavaScript($$"""
            {
            	addTextResponse("{{messageId}}", "{{JsUtils.JavaScriptStringEncode(responseId)}}", "{{JsUtils.JavaScriptStringEncode(content.Text)}}");
            }
            """);
        }

        private void AppendResponseUsageContent(string messageId, string responseId, UsageContent content)
        {
            var details = content.Details;
            // The cache-write count is not a standard field, so it is looked up by name in
            // AdditionalCounts. When the dictionary is null, `?.TryGetValue` yields null, `null ==
            // true` is false, and the count becomes 0. When the key is present with 1200, the
            // count is 1200.
            long cacheCreationInputTokens = details.AdditionalCounts?.TryGetValue("CacheCreationInputTokens", out var cacheCreationValue) == true ? cacheCreationValue : 0;

            // Numbers are written as bare JavaScript literals, and missing counts become 0 through
            // GetValueOrDefault. The usageBreakdown field is emitted as a `true`/`false` literal,
            // so the page decides whether to show the per-category figures.
            webBrowser.ExecuteJavaScript($$"""
            {
            	addUsageResponse("{{messageId}}", "{{JsUtils.JavaScriptStringEncode(responseId)}}", {
            		breakdown: {{(usageBreakdown ? "true" : "false")}},
            		total: {{details.TotalTokenCount.GetValueOrDefault()}},
            		input: {{details.InputTokenCount.GetValueOrDefault()}},
            		cached: {{details.CachedInputTokenCount.GetValueOrDefault()}},
            		cacheWrites: {{cacheCreationInputTokens}},
            		output: {{details.OutputTokenCount.GetValueOrDefault()}},
            		reasoning: {{details.ReasoningTokenCount.GetValueOrDefault()}},
            	});
            }
            """);
        }

        /// <summary>
        /// The call is shown as a single label of the form `Name(key: value, ...)`. For example,
        /// Name "search" with Arguments {query: "x", limit: 5} gives "search(query: x, limit: 5)",
        /// and null Arguments gives "search()". The whole label is encoded once, after it is
        /// assembled.
        /// </summary>
        private void AppendResponseFunctionCallContent(string messageId, string responseId, FunctionCallContent content)
        {
            webBrowser.ExecuteJavaScript($$"""
            {
            	addToolCallResponse(
            		"{{messageId}}",
            		"{{JsUtils.JavaScriptStringEncode(responseId)}}",
            		"{{JsUtils.JavaScriptStringEncode(content.CallId)}}",
            		"{{JsUtils.JavaScriptStringEncode($"{content.Name}({string.Join(", ", content.Arguments?.Select(kvp => $"{kvp.Key}: {kvp.Value}") ?? [])})")}}");
            }
            """);
        }

        /// <summary>
        /// The result is formatted through string interpolation, so a null Result becomes an empty
        /// string. CallId lets the page attach the result to the entry created earlier by
        /// AppendResponseFunctionCallContent.
        /// </summary>
        private void AppendResponseFunctionResultContent(string messageId, string responseId, FunctionResultContent content)
        {
            webBrowser.ExecuteJavaScript($$"""
            {
            	addToolResultResponse("{{messageId}}", "{{JsUtils.JavaScriptStringEncode(responseId)}}", "{{JsUtils.JavaScriptStringEncode(content.CallId)}}", "{{JsUtils.JavaScriptStringEncode($"{content.Result}")}}");
            }
            """);
        }

        /// <summary>
        /// Each query is encoded and wrapped in quotes separately, then passed as its own trailing
        /// argument rather than as an array. Queries ["a", "b"] become `"a", "b"`. A null Queries
        /// list adds no query arguments.
        /// </summary>
        private void AppendResponseWebSearchToolCallContent(string messageId, string responseId, WebSearchToolCallContent content)
        {
            webBrowser.ExecuteJavaScript($$"""
            {
            	addWebSearchResponse(
            		"{{messageId}}",
            		"{{JsUtils.JavaScriptStringEncode(responseId)}}",
            		"{{JsUtils.JavaScriptStringEncode(content.CallId)}}",
            		{{string.Join(", ", (content.Queries ?? []).Select(q => "\"" + JsUtils.JavaScriptStringEncode(q) + "\""))}});
            }
            """);
        }

        /// <summary>
        /// Streams reasoning text into a separate section of the response, encoded the same way as
        /// normal text chunks.
        /// </summary>
        private void AppendResponseReasoningContent(string messageId, string responseId, TextReasoningContent content)
        {
            webBrowser.ExecuteJavaScript($$"""
            {
            	addReasoningResponse("{{messageId}}", "{{JsUtils.JavaScriptStringEncode(responseId)}}", "{{JsUtils.JavaScriptStringEncode(content.Text)}}");
            }
            """);
        }

        /// <summary>
        /// Shows a provider error inside the response, using only the error's Message text.
        /// </summary>
        private void AppendResponseErrorContent(string messageId, string responseId, ErrorContent content)
        {
            webBrowser.ExecuteJavaScript($$"""
            {
            	addErrorResponse("{{messageId}}", "{{JsUtils.JavaScriptStringEncode(responseId)}}", "{{JsUtils.JavaScriptStringEncode(content.Message)}}");
            }
            """);
        }

        /// <summary>
        /// The code shown comes from ExtractCode, not from the content object directly. The page
        /// function name is used exactly as the page defines it.
        /// </summary>
        private void AppendResponseCodeInterpreterToolCallContent(string messageId, string responseId, CodeInterpreterToolCallContent content)
        {
            webBrowser.ExecuteJavaScript($$"""
            {
            	addAddInterpreterCodeResponse(
            	"{{messageId}}",
            	"{{JsUtils.JavaScriptStringEncode(responseId)}}",
            	"{{JsUtils.JavaScriptStringEncode(content.CallId)}}",
            	"{{JsUtils.JavaScriptStringEncode(ExtractCode(content))}}");
            }
            """);
        }

        /// <summary>
        /// The interpreter output is also taken through ExtractCode and is linked by CallId to the
        /// code entry added before it.
        /// </summary>
        private void AppendResponseCodeInterpreterToolResultContent(string messageId, string responseId, CodeInterpreterToolResultContent content)
        {
            webBrowser.ExecuteJavaScript($$"""
            {
            	addInterpreterResultResponse(
            	"{{messageId}}",
            	"{{JsUtils.JavaScriptStringEncode(responseId)}}",
            	"{{JsUtils.JavaScriptStringEncode(content.CallId)}}",
            	"{{JsUtils.JavaScriptStringEncode(ExtractCode(content))}}");
            }
            """);
        }

        /// <summary>
        /// The tool name comes from casting ToolCall to FunctionCallContent, so any other tool-call
        /// type throws InvalidCastException here. The script from BuildToolApprovalStringsJS is
        /// appended to the same script, so it runs in the same execution as the approval entry.
        /// </summary>
        private void AppendResponseToolApprovalRequestContent(string messageId, string responseId, ToolApprovalRequestContent content, string description)
        {
            webBrowser.ExecuteJavaScript($$"""
            {
            	addToolApprovalResponse(
            	"{{messageId}}",
            	"{{JsUtils.JavaScriptStringEncode(responseId)}}",
            	"{{JsUtils.JavaScriptStringEncode(content.RequestId)}}",
            	"{{JsUtils.JavaScriptStringEncode(content.ToolCall.CallId)}}",
            	"{{JsUtils.JavaScriptStringEncode(((FunctionCallContent)content.ToolCall).Name)}}",
            	"{{JsUtils.JavaScriptStringEncode(description)}}");
            }
            """ + BuildToolApprovalStringsJS());
        }

        /// <summary>
        /// Removes the approval prompt, matching it by both RequestId and the tool call's CallId,
        /// the same pair that AppendResponseToolApprovalRequestContent passed in.
        /// </summary>
        private void RemoveResponseToolApprovalRequestContent(string messageId, string responseId, ToolApprovalRequestContent content)
        {
            webBrowser.ExecuteJavaScript($$"""
            {
            	removeToolApprovalResponse(
            	"{{messageId}}",
            	"{{JsUtils.JavaScriptStringEncode(responseId)}}",
            	"{{JsUtils.JavaScriptStringEncode(content.RequestId)}}",
            	"{{JsUtils.JavaScriptStringEncode(content.ToolCall.CallId)}}");
            }
            """);
        }

        /// <summary>
        /// Shows content that has no dedicated renderer. The caller has already turned it into
        /// display text.
        /// </summary>
        private void AppendResponseUnknownContent(string messageId, string responseId, string content)
        {
            webBrowser.ExecuteJavaScript($$"""
            {
            	addUnknownResponse("{{messageId}}", "{{JsUtils.JavaScriptStringEncode(responseId)}}", "{{JsUtils.JavaScriptStringEncode(content)}}");
            }
            """);
        }

        /// <summary>
        /// The handler reads argument 1 as the approval choice and argument 2 as optional steering
        /// text; a missing argument becomes null, and argument 0 is not read. The rest runs on the
        /// UI thread so that toolApprovalTCS is read there. A reply with no pending request is
        /// logged and dropped. "approve" maps to Approved and "approve-session" to
        /// ApprovedForSession; anything else, including null, counts as Rejected. TrySetResult
        /// ignores a second reply for a task that is already complete instead of throwing.
        /// </summary>
        private void OnToolApprovalResult(CefProcessMessage message, CefListValue messageArguments)
        {
            AIChatLog.ToolApprovalMessageReceived(logger, messageArguments.Count);

            var approval = messageArguments.Count > 1 ? messageArguments.GetString(1) : null;
            var steer = messageArguments.Count > 2 ? messageArguments.GetString(2) : null;

            this.SafeBeginInvoke(() =>
            {
                if (toolApprovalTCS is not { } tcs)
                {
                    AIChatLog.ToolApprovalResponseWithoutRequest(logger, approval);
                    return;
                }

                // The IsEnabled check skips computing the steering flag when Information logging
                // is off. Only the presence of steering text is logged, never the text itself.
                if (logger.IsEnabled(LogLevel.Information))
                {
                    var hasSteering = !string.IsNullOrWhiteSpace(steer);
                    AIChatLog.ToolApprovalResponseReceived(logger, approval, hasSteering);
                }

                tcs.TrySetResult(new AIChatToolApprovalResult(
                    approval switch
                    {
                        "approve" => AIChatToolApproval.Approved,
                        "approve-session" => AIChatToolApproval.ApprovedForSession,
                        _ => AIChatToolApproval.Rejected
                    },
                    steer));
            });
        }

        /// <summary>
        /// Argument 1 is the item id, and argument 2 says whether the image sits in an outgoing
        /// message body. That flag picks the `[outgoing]` or `:not([outgoing])` selector, so only
        /// images on the matching side are updated. Folders, accounts and attachments write their
        /// icons directly. Only mail items and conversations set `email`, so only those two reach
        /// the avatar step at the end.
        /// </summary>
        private void OnItemImageAdded(CefProcessMessage message, CefListValue messageArguments)
        {
            var itemId = messageArguments.GetString(1);
            if (string.IsNullOrWhiteSpace(itemId))
            {
                return;
            }

            var isBodyOutgoing = messageArguments.GetBool(2);
            var outgoingSelector = isBodyOutgoing ? "[outgoing]" : ":not([outgoing])";

            UIAvatar? avatar = null;
            MailAddress? email = null;

            var item = ItemIdUtils.GetItemFromId(itemId);
            if (item is MailItem mailItem)
            {
                email = mailItem.Envelope.From;
                // For mail the user sent, the other party is the first To recipient; if there are
                // no recipients, it falls back to the sender.
                if (mailItem.Flags.HasFlag(MailFlags.SenderIsMe) || mailItem.Flags.HasFlag(MailFlags.ImSender))
                {
                    email = mailItem.Envelope.To.FirstOrDefault() ?? mailItem.Envelope.From;
                }
            }
            else if (item is ConversationItem conversationItem)
            {
                var account = AccountUtils.GetMailAccount(conversationItem);
                var myAddress = account?.MailAddresses.FirstOrDefault();
                // The method picks the last sender whose address differs from the account's first
                // address. If every sender is the user, it uses the user's own address, or
                // MailAddress.Invalid when the account has none.
                email = conversationItem.Senders.Where(s => !s.Address.EqualAddress(myAddress)).LastOrDefault()?.Address;
                if (email is null)
                {
                    email = myAddress ?? MailAddress.Invalid;
                }
            }
            else if (item is Folder folder)
            {
                var iconFile = folder.SpecialType switch
                {
                    SpecialFolderType.Inbox => "aichat_inbox",
                    SpecialFolderType.Drafts => "aichat_drafts",
                    SpecialFolderType.SentItems => "aichat_sent",
                    SpecialFolderType.DeletedItems => "aichat_trash",
                    SpecialFolderType.Junk => "aichat_spam",
                    SpecialFolderType.Archive => "aichat_archive",
                    _ => "aichat_folder",
                };

                // A folder without its own color uses the active theme's tree-view image color.
                var iconColor = folder.Color != null ? folder.GetFolderColor() : ThemeManager.Instance.GetActiveTheme(this).TreeViewColors.ItemImageColor;
                var iconUrl = GetIconUrl(iconFile, iconColor);

                webBrowser.ExecuteJavaScript($$"""
                {
                	for (const img of document.querySelectorAll("img[item-id='{{itemId}}']")) {
                		img.classList.add("folder");
                		img.src = "{{JsUtils.JavaScriptStringEncode(iconUrl)}}";
                	}
                }
                """);
            }
            else if (item is IAccount account)
            {
                var mailAccount = AccountUtils.GetRootAccount(account) as MailAccount;
                if (mailAccount is null)
                {
                    return;
                }

                // The image is requested at 128x128 but shown at 16x16, scaled for the control's
                // DPI. It is stored only once per account configuration key.
                var iconSize = ScaleUtils.Scale(this, new Size(16, 16));
                var imageKey = $"ai_chat_account_avatar_{account.Configuration.ConfigurationUID}";
                if (!McInlineProtocol.ImageProtocol.ContainsKey(imageKey, false))
                {
                    var image = AccountAvatarCache.GetAccountImage(mailAccount.MailConfiguration, new Size(128, 128));
                    McInlineProtocol.ImageProtocol.AddOrReplaceImage(imageKey, image);
                }

                // A null URL from the image protocol becomes an empty `src` rather than the
                // literal text "null".
                var iconUrl = McInlineProtocol.ImageProtocol.GetImageUrl(imageKey, iconSize, false) ?? "";
                webBrowser.ExecuteJavaScript($$"""
                {
                	for (const img of document.querySelectorAll("img[item-id='{{itemId}}']")) {
                		img.classList.add("account-avatar");
                		img.src = "{{JsUtils.JavaScriptStringEncode(iconUrl)}}";
                		img.setAttribute("account-uid", "{{JsUtils.JavaScriptStringEncode(account.Configuration.ConfigurationUID)}}");
                	}
                }
                """);
            }
            else if (item is MailAttachmentId mailAttachment)
            {
                // For image placeholders the generator only swaps in the file-type icon; the name
                // and size values are not used here.
                HandleMailAttachmentIdHtmlAdded(mailAttachment, itemId, (attachment, iconUrl, sizeStr) =>
                $$"""
                {
                	for (const img of document.querySelectorAll("img[item-id='{{itemId}}']")) {
                		img.classList.add("attachment-icon");
                		img.src = "{{JsUtils.JavaScriptStringEncode(iconUrl)}}";
                	}
                }
                """);
            }


            if (email is not null)
            {
                // Find the matching contact
                var contactItem = contactsCache.FindContactByEmailAndDisplayName(email.Address, email.Name);

                // The avatar comes from the contact when one is found, or from the address and
                // display name otherwise.
                avatar = AvatarHelper.GetAvatarWithFallback(contactItem, email.Address, Program.AvatarManager, email.Name);

                if (avatar.Key is not null)
                {
                    // The image work and the script run on the UI thread. The `finally` block
                    // disposes the avatar even if adding the image or running the script throws.
                    this.SafeBeginInvoke(() =>
                    {
                        try
                        {
                            // Each avatar key is rendered into the protocol only once; later calls
                            // reuse the stored image.
                            if (!McInlineProtocol.ImageProtocol.ContainsKey(avatar.Key, false))
                            {
                                var image = avatar.GetImage(AvatarHelper.StandardAvatarSize);
                                McInlineProtocol.ImageProtocol.AddImage(avatar.Key, image);
                            }

                            var iconSize = ScaleUtils.Scale(this, new Size(16, 16));
                            var iconUrl = McInlineProtocol.ImageProtocol.GetImageUrl(avatar.Key, iconSize, false) ?? "";

                            webBrowser.ExecuteJavaScript($$"""
                            {
                            	for (const img of document.querySelectorAll("img[item-id='{{itemId}}']{{outgoingSelector}}")) {
                            		img.classList.add("avatar");
                            		img.src = "{{JsUtils.JavaScriptStringEncode(iconUrl)}}";
                            		img.setAttribute("avatar-email", "{{JsUtils.JavaScriptStringEncode(email.Address)}}");
                            		img.setAttribute("avatar-name", "{{JsUtils.JavaScriptStringEncode(email.Name)}}");
                            	}
                            }
                            """);

                            // Records each address whose avatar was placed in the page.
                            avatarsTracker.Add(email.Address);
                        }
                        finally
                        {
                            avatar.Dispose();
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Handles attachment link markers. It fills the icon, the file name and the formatted size
        /// inside every matching `a.attachment`. A missing file name is shown as "attachment.bin".
        /// </summary>
        private void OnItemMarkerAdded(CefProcessMessage message, CefListValue messageArguments)
        {
            var itemId = messageArguments.GetString(1);
            if (string.IsNullOrWhiteSpace(itemId))
            {
                return;
            }

            var item = ItemIdUtils.GetItemFromId(itemId);
            if (item is MailAttachmentId mailAttachment)
            {
                HandleMailAttachmentIdHtmlAdded(mailAttachment, itemId, (attachment, iconUrl, sizeStr) =>
                $$"""
                {
                	for (const a of document.querySelectorAll("a.attachment[item-id='{{itemId}}']")) {
                		a.querySelector("img").src = "{{JsUtils.JavaScriptStringEncode(iconUrl)}}";
                		a.querySelector(".name").innerText = "{{JsUtils.JavaScriptStringEncode(attachment.FileName ?? "attachment.bin")}}";
                		a.querySelector(".size").innerText = "{{JsUtils.JavaScriptStringEncode(sizeStr)}}";
                	}
                }
                """);
            }
        }

        /// <summary>
        /// The icon size is computed on the calling thread because it reads the control's scaling.
        /// The rest runs as a fire-and-forget task, so nothing in the page changes when the
        /// attachment resolves to null.
        /// </summary>
        private void HandleMailAttachmentIdHtmlAdded(
            MailAttachmentId mailAttachmentId,
            string itemId,
            MailAttachmentIdHtmlAddedScriptGenerator scriptGenerator)
        {
            var iconSize = ScaleUtils.Scale(this, new Size(16, 16));

            _ = Task.Run(async () =>
            {
                var attachment = await mailAttachmentId.GetAttachmentAsync().ConfigureAwait(false);
                if (attachment != null)
                {
                    var filename = attachment.FileName ?? "bin";
                    // The icon key depends only on the lowercase extension. "Report.PDF" gives
                    // "attachment_pdf". A null file name becomes "bin", which has no extension and
                    // gives "attachment_".
                    var ext = Path.GetExtension(PathUtils.ReplaceInvalidPathCharsWithUnderscore(filename)).ToLowerInvariant().TrimStart('.');
                    var key = $"attachment_{ext}";
                    var iconUrl = McInlineProtocol.ImageProtocol.GetImageUrl(key, iconSize, false);
                    var sizeStr = BaseTextHelpers.SizeToString(attachment.Size);

                    if (!McInlineProtocol.ImageProtocol.ContainsKey(key, false))
                    {
                        // SafeInvoke runs the icon creation on the UI thread and waits for it. The
                        // image is therefore registered before the script that references its URL
                        // is executed.
                        this.SafeInvoke(() =>
                        {
                            var image = UIUtils.GetItemIcon(
                                UIUtils.GetItemType(filename),
                                filename,
                                IconReader.IconSize.Small);
                            McInlineProtocol.ImageProtocol.AddImage(key, image);
                        });
                    }
                    webBrowser.ExecuteJavaScript(scriptGenerator(attachment, iconUrl, sizeStr));
                }
            });
        }

        /// <summary>
        /// Arguments 2 to 5 are the link rectangle in page units, and the scale factor comes from
        /// argument 6. Both are multiplied by the browser zoom. For example, x 100, factor 1.5 and
        /// zoom 125 give 100 × 1.5 × 1.25 = 187.5, which the int cast truncates to 187.
        /// </summary>
        private void OnItemMouseEnter(CefProcessMessage message, CefListValue messageArguments)
        {
            var itemId = messageArguments.GetString(1);
            if (string.IsNullOrWhiteSpace(itemId))
            {
                return;
            }

            var factor = Xilium.CefGlue.WindowsForms.UIUtils.GetScaleFactor(messageArguments, 6);
            var zoomFactor = webBrowser.Zoom / 100d;
            var x = (int)(messageArguments.GetNumber(2) * factor * zoomFactor);
            var y = (int)(messageArguments.GetNumber(3) * factor * zoomFactor);
            var width = (int)(messageArguments.GetNumber(4) * factor * zoomFactor);
            var height = (int)(messageArguments.GetNumber(5) * factor * zoomFactor);
            var linkRect = new Rectangle(x, y, width, height);

            // The rectangle is converted to screen coordinates so it can be compared with the
            // balloon already shown. If the two overlap, no new balloon is opened.
            var balloonRect = new Rectangle(
                webBrowser.PointToScreen(linkRect.Location),
                linkRect.Size);

            if (balloonManager.CurrentBalloonBounds.IntersectsWith(balloonRect))
            {
                return;
            }

            // Ids that cannot be decoded are ignored without showing a balloon.
            var itemDecode = ItemIdUtils.DecodeItemIdString(itemId);
            if (itemDecode != null)
            {
                MailItem? mailItem = null;

                var item = ItemIdUtils.GetItemFromId(itemId);
                if (item is MailItem mailItemCast)
                {
                    mailItem = mailItemCast;
                }
                else if (item is ConversationItem conversationItem)
                {
                    // The conversation is resolved through the account's all-items folder,
                    // filtered to non-deleted items with this conversation id and ordered by
                    // received date. The earliest unread message is chosen, or the earliest
                    // message when all have been read.
                    var orderedMailItems = conversationItem.Folder.Account.FolderCache
                        .AllItemFolder
                        .CreateFilteredFolder(
                            BooleanQuery.MatchAll(
                                new NotDeletedQuery(),
                                new ConversationIdQuery(conversationItem.ConversationId)),
                            false).MailItems
                        .OrderBy(m => m.ReceivedDate);
                    mailItem = orderedMailItems.FirstOrDefault(m => !m.Flags.HasFlag(MailFlags.Seen))
                        ?? orderedMailItems.FirstOrDefault();
                }
                else if (item is Folder folder)
                {
                    // The count is started as a task and passed to the balloon together with the
                    // folder. The `return` keeps the mail-detail balloon below from also opening.
                    var countTask = GetFolderItemCountAsync(folder);

                    this.SafeBeginInvokeShowBalloon<ControlBalloonFolderCount>(
                        (countTask, folder),
                        webBrowser,
                        linkRect,
                        BalloonAlignment.Bottom,
                        null,
                        true,
                        false,
                        new Padding(5, 3, 5, 3)); return;
                }
                else if (item is IAccountWithFolder accountWithFolder)
                {
                    // Counts items in the account's all-items folder, but the balloon is given the
                    // account folder for display.
                    var countTask = GetFolderItemCountAsync(accountWithFolder.FolderCache.AllItemFolder);

                    this.SafeBeginInvokeShowBalloon<ControlBalloonFolderCount>(
                        (countTask, accountWithFolder.FolderCache.AccountFolder),
                        webBrowser,
                        linkRect,
                        BalloonAlignment.Bottom,
                        null,
                        true,
                        false,
                        new Padding(5, 3, 5, 3)); return;
                }
                else if (item is LocalAttachmentId or MailAttachmentId)
                {
                    // The cancel flag is reset before the attachment balloon task starts on the
                    // thread pool. mailItem stays null, so the check below returns.
                    baloonCancelledCheck = false;
                    _ = Task.Run(() => ShowBaloonAsync(item, linkRect));
                }

                if (mailItem is null)
                {
                    return;
                }

                // Shows the detail balloon for the resolved mail item, aligned under the hovered
                // link.
                this.SafeBeginInvokeShowBalloon<ControlBalloonMailDetail>(
                    mailItem,
                    webBrowser,
                    linkRect,
                    BalloonAlignment.Bottom,
                    null,
                    false,
                    true);
            }
        }

        /// <summary>
        /// Leaving any item hides the current balloon, whatever kind of item it was.
        /// </summary>
        private void OnItemMouseLeave(CefProcessMessage message, CefListValue messageArguments)
        {
            SafeBeginInvokeHideBalloon();
        }
    }
}
