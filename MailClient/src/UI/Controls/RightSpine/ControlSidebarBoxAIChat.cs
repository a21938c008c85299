/*
 * Builds the JavaScript that drives the chat sidebar's embedded browser page and sends the status
 * and error scripts to it. One large script block pushes the active theme colours, the option-menu
 * visibility switches and all localised captions into CSS custom properties on document.body, plus
 * a few window globals. Smaller blocks appended after it relabel elements already rendered inside
 * .responses, using those globals. The remaining helpers wrap calls to page functions such as
 * startPrompt, endPrompt and addTerminalErrorResponse. The error reporters skip disposed controls,
 * log through AIChatLog and pass a kebab-case kind string to webBrowser.ExecuteJavaScript.
 */
using MailClient.AI.Chat;
using MailClient.Common.UI.Themes;
using MailClient.HtmlOperations;
using MailClient.UI.Controls.ControlSidebar;
using MailClient.Utils;
using System;
using System.Windows.Forms;

namespace MailClient.UI.Controls.RightSpine;

/// <summary>
/// AI chat sidebar.
/// </summary>
public partial class ControlSidebarBoxAIChat : ControlSidebarBox, AI.Chat.IAIChatContextSource
{
	/// <summary>
	/// Returns the whole styling and localisation script as one string. It reads the theme, this
	/// control's BackColor and the Checked state of the six Show menu items at call time, so it has
	/// to be rebuilt whenever any of those change.
	/// </summary>
	private string BuildChatBrowserDynamicStylesJS()
	{
		CheckCulture();

		// The theme is resolved for this control rather than globally, and every colour below is
		// turned into an HTML colour string with ToHtml.
		var colorTheme = ThemeManager.Instance.GetActiveTheme(this);

		var colorShadow = colorTheme.LightLine.ToHtml();
		var colorMain = colorTheme.FormForeground.ToHtml();
		// The caption colour has no theme entry of its own; it is the main foreground colour
		// darkened with ControlPaint.Dark.
		var colorCaption = ControlPaint.Dark(colorTheme.FormForeground).ToHtml();
		var colorLink = colorTheme.Link.ToHtml();

		// The page and prompt backgrounds come from the control's own BackColor, not from the
		// theme, so both custom properties follow whatever the host control is painted with.
		string backgroundColor = BackColor.ToHtml();
		string borderRadius = $"{colorTheme.RoundedCornersRadius}px";
		// The radius drives two properties: a length and a 0/1 switch. For example, a radius of 6
		// gives "6px" and "1", while a radius of 0 gives "0px" and "0", which lets the stylesheet
		// turn off rounded-corner rules entirely.
		string useRoundedCorners = colorTheme.RoundedCornersRadius > 0 ? "1" : "0";

		// Each message containing a placeholder is split into the text before and after it, so the
		// page can place the model name between the two pieces. These two pairs feed the
		// --response-error-model-* properties, and the pairs from the CustomAI resources feed the
		// --response-error-custom-ai-model-* properties.
		var (customAIModelUnavailablePrefix, customAIModelUnavailableSuffix) = SplitMessageAroundPlaceholder(Resources.UI.AIAssistant.AIChatErrorModelUnavailable);
		var (customAIModelUnsupportedPrefix, customAIModelUnsupportedSuffix) = SplitMessageAroundPlaceholder(Resources.UI.AIAssistant.AIChatErrorModelUnsupported);
		var (errorMissingModelsPrefix, errorMissingModelsSuffix) = SplitMessageAroundPlaceholder(Resources.UI.AIAssistant.AIChatErrorCustomAIModelUnavailable);
		var (errorNotValidModelPrefix, errorNotValidModelSuffix) = SplitMessageAroundPlaceholder(Resources.UI.AIAssistant.AIChatErrorCustomAIModelUnsupported);
		var (fixItFormattedPrefix, fixItFormattedSuffix) = SplitMessageAroundPlaceholder(Resources.UI.AIAssistant.AIChatErrorCustomAIFixIt);
		// A space is added on each side of the fix-it prefix so it does not run into the
		// neighbouring text when the page joins the pieces. For example, "Fix it" becomes " Fix it
		// ".
		fixItFormattedPrefix = $" {fixItFormattedPrefix} ";

		// The split stops at the first "{0}" and yields at most two parts. If the resource has no
		// placeholder, there is only one part and the suffix becomes empty. For example, "{0} of
		// context used" gives the prefix ", " and the suffix " of context used".
		var contextUsageParts = Resources.UI.AIAssistant.AIChatContextUsage.Split(["{0}"], 2, StringSplitOptions.None);
		var contextUsagePrefix =
			$", {contextUsageParts[0]}";
		var contextUsageSuffix = contextUsageParts.Length == 2 ? contextUsageParts[1] : string.Empty;

		// These are the colours for the suggestion-style action buttons: the toolbar button text
		// colours, combined with the dedicated AI chat suggestion backgrounds.
		var buttonColor = colorTheme.ToolStripColors.ButtonColors.ButtonTextColor.ToHtml();
		var buttonBackgroundColor = colorTheme.AIChatSuggestionBackground.ToHtml();
		var buttonBorderColor = colorTheme.LightLine.ToHtml();
		var buttonHoverColor = colorTheme.ToolStripColors.ButtonColors.ButtonHoverTextColor.ToHtml();
		var buttonHoverBackgroundColor = colorTheme.AIChatSuggestionHoverBackground.ToHtml();
		var buttonHoverBorderColor = colorTheme.ToolStripColors.ButtonColors.ButtonBorderHoverColor.ToHtml();

		// Approval buttons take their colours from the highlighted-button palette, so they stand
		// out from the ordinary action buttons.
		var approvalButtonColor = colorTheme.HighlightedButtonColors.ButtonTextColor.ToHtml();
		var approvalButtonBackgroundColor = colorTheme.HighlightedButtonColors.ButtonBackColor.ToHtml();
		var approvalButtonBorderColor = colorTheme.HighlightedButtonColors.ButtonBorderColor.ToHtml();
		var approvalButtonHoverColor = colorTheme.HighlightedButtonColors.ButtonHoverTextColor.ToHtml();
		var approvalButtonHoverBackgroundColor = colorTheme.HighlightedButtonColors.ButtonHoverBackColor.ToHtml();
		var approvalButtonHoverBorderColor = colorTheme.HighlightedButtonColors.ButtonBorderHoverColor.ToHtml();

		// The $$ raw string keeps single braces as literal JavaScript block braces and treats only
		// double braces as interpolation. Each caption is first made a valid JS string literal by
		// JavaScriptStringEncode, then passed through CSS.escape in the browser and wrapped in
		// quotes, so the property holds a CSS string. Each show switch sets "" or "none". Setting
		// an empty value removes the property, so the stylesheet default applies. The greeting has
		// "\r" stripped, and the importance and flag titles are stored on window for the marker
		// blocks appended later.
		var sheet = $$"""
{
	document.body.style.setProperty('--background-color', '{{backgroundColor}}');
	document.body.style.setProperty('--input-border-color', '{{colorTheme.UnfocusedInputControlBorder.ToHtml()}}');
	document.body.style.setProperty('--link-color', '{{colorLink}}');
	document.body.style.setProperty('--input-background-color', '{{colorTheme.TextBoxBackground.ToHtml()}}');
	document.body.style.setProperty('--focused-input-border-color', '{{colorTheme.FocusedInputControlBorder.ToHtml()}}');
	document.body.style.setProperty('--rounded-corners-radius', '{{borderRadius}}');
	document.body.style.setProperty('--use-rounded-corners', '{{useRoundedCorners}}');
	document.body.style.setProperty('--select-picker-color', '{{colorTheme.DataGridColors.FontColor.ToHtml()}}');
	document.body.style.setProperty('--select-picker-background-color', '{{colorTheme.DataGridColors.Background.ToHtml()}}');
	document.body.style.setProperty('--select-option-hover-color', '{{colorTheme.DataGridColors.SelectedItemFontColor.ToHtml()}}');
	document.body.style.setProperty('--select-option-hover-background-color', '{{colorTheme.DataGridColors.FocusedItemBackgroundStart.ToHtml()}}');
	document.body.style.setProperty('--color', '{{colorMain}}');
	document.body.style.setProperty('--caption-color', '{{colorCaption}}');

	document.body.style.setProperty('--action-color', '{{buttonColor}}');
	document.body.style.setProperty('--action-border-color', '{{colorShadow}}');
	document.body.style.setProperty('--action-background-color', '{{buttonBackgroundColor}}');
	document.body.style.setProperty('--action-hover-color', '{{buttonHoverColor}}');
	document.body.style.setProperty('--action-hover-background-color', '{{buttonHoverBackgroundColor}}');
	document.body.style.setProperty('--action-hover-border-color', '{{buttonHoverBorderColor}}');

	document.body.style.setProperty('--prompt-background-color', '{{backgroundColor}}');
	document.body.style.setProperty('--prompt-border-color', '{{colorShadow}}');
	document.body.style.setProperty('--attachment-border-color', '{{colorTheme.AttachmentBorder.ToHtml()}}');
	document.body.style.setProperty('--response-other-color', 'gray');
	document.body.style.setProperty('--response-error-color', 'red');
	document.body.style.setProperty('--web-search-color', 'gray');

	document.body.style.setProperty('--tools-color', 'gray');
	document.body.style.setProperty('--tools-collapsed-hover-background-color', '#808080');
	document.body.style.setProperty('--tools-collapsed-hover-background-opacity', '12%');
	document.body.style.setProperty('--approval-button-color', '{{approvalButtonColor}}');
	document.body.style.setProperty('--approval-button-background-color', '{{approvalButtonBackgroundColor}}');
	document.body.style.setProperty('--approval-button-border-color', '{{approvalButtonBorderColor}}');
	document.body.style.setProperty('--approval-button-hover-color', '{{approvalButtonHoverColor}}');
	document.body.style.setProperty('--approval-button-hover-background-color', '{{approvalButtonHoverBackgroundColor}}');
	document.body.style.setProperty('--approval-button-hover-border-color', '{{approvalButtonHoverBorderColor}}');
	document.body.style.setProperty('--sources-color', 'gray');
	document.body.style.setProperty('--source-color', 'gray');
	document.body.style.setProperty('--usage-color', 'gray');
	document.body.style.setProperty('--thinking-color', 'gray');

	document.body.style.setProperty('--show-tools', '{{(menuItem_AIOptions_Show_ToolCalls.Checked ? "" : "none")}}');
	document.body.style.setProperty('--show-reasoning', '{{(menuItem_AIOptions_Show_Reasoning.Checked ? "" : "none")}}');
	document.body.style.setProperty('--show-code', '{{(menuItem_AIOptions_Show_CodeInterpreter.Checked ? "" : "none")}}');
	document.body.style.setProperty('--show-sources', '{{(menuItem_AIOptions_Show_Sources.Checked ? "" : "none")}}');
	document.body.style.setProperty('--show-usage', '{{(menuItem_AIOptions_Show_Usage.Checked ? "" : "none")}}');
	document.body.style.setProperty('--show-web-searches', '{{(menuItem_AIOptions_Show_WebSearches.Checked ? "" : "none")}}');

	document.body.style.setProperty('--thinking-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatThinking)}}')}'`);
	document.body.style.setProperty('--waiting-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatWaiting)}}')}'`);
	document.body.style.setProperty('--cancelling-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatCancelling)}}')}'`);
	document.body.style.setProperty('--usage-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatUsage)}}')}'`);
	document.body.style.setProperty('--tokens-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatTokens)}}')}'`);
	document.body.style.setProperty('--context-usage-prefix-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(contextUsagePrefix)}}')}'`);
	document.body.style.setProperty('--context-usage-suffix-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(contextUsageSuffix)}}')}'`);
	document.body.style.setProperty('--sources-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatSources)}}')}'`);
	document.body.style.setProperty('--tools-call-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatToolCall)}}')}'`);
	document.body.style.setProperty('--tools-result-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatToolResult)}}')}'`);
	document.body.style.setProperty('--code-output-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatCodeOutput)}}')}'`);
	document.body.style.setProperty('--web-search-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatWebSearch)}}')}'`);
	document.body.style.setProperty('--web-search-for-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatWebSearchFor)}}')}'`);
	document.body.style.setProperty('--approval-required-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatApprovalRequired)}}')}'`);
	document.body.style.setProperty('--approval-description-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatApprovalDescription)}}')}'`);
	document.body.style.setProperty('--status-retrying-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatRetrying)}}')}'`);
	document.body.style.setProperty('--status-retry-attempt-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatRetryAttempt)}}')}'`);
	document.body.style.setProperty('--status-connection-lost-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatConnectionLost)}}')}'`);
	document.body.style.setProperty('--status-service-busy-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatServiceBusy)}}')}'`);
	document.body.style.setProperty('--status-detecting-provider-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatDetectingProvider)}}')}'`);
	document.body.style.setProperty('--status-temporarily-unavailable-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatTemporarilyUnavailable)}}')}'`);
	document.body.style.setProperty('--response-error-interrupted-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatResponseInterrupted)}}')}'`);
	document.body.style.setProperty('--response-error-truncated-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatResponseTruncated)}}')}'`);
	document.body.style.setProperty('--response-error-restricted-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatContentRestricted)}}')}'`);
	document.body.style.setProperty('--response-error-try-later-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatTryAgainLater)}}')}'`);
	document.body.style.setProperty('--response-error-incomplete-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatResponseIncomplete)}}')}'`);
	document.body.style.setProperty('--response-context-compacted-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatContextCompacted)}}')}'`);
	document.body.style.setProperty('--response-conversation-restarted-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatConversationRestarted)}}')}'`);
	document.body.style.setProperty('--response-context-nearly-full-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatContextNearlyFull)}}')}'`);
	document.body.style.setProperty('--response-session-compacted-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatSessionCompacted)}}')}'`);
	document.body.style.setProperty('--response-chat-only-model-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatChatOnlyModel)}}')}'`);
	document.body.style.setProperty('--status-compacting-session-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatCompactingSession)}}')}'`);
	document.body.style.setProperty('--response-error-model-unavailable-prefix-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(customAIModelUnavailablePrefix)}}')}'`);
	document.body.style.setProperty('--response-error-model-unavailable-suffix-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(customAIModelUnavailableSuffix)}}')}'`);
	document.body.style.setProperty('--response-error-model-unsupported-prefix-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(customAIModelUnsupportedPrefix)}}')}'`);
	document.body.style.setProperty('--response-error-model-unsupported-suffix-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(customAIModelUnsupportedSuffix)}}')}'`);
	document.body.style.setProperty('--response-error-custom-ai-endpoint-missing-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatErrorCustomAIEndpointMissing)}}')}'`);
	document.body.style.setProperty('--response-error-custom-ai-endpoint-invalid-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatErrorCustomAIEndpointInvalid)}}')}'`);
	document.body.style.setProperty('--response-error-custom-ai-apikey-missing-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatErrorCustomAIApiKeyMissing)}}')}'`);
	document.body.style.setProperty('--response-error-custom-ai-apikey-invalid-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatErrorCustomAIApiKeyInvalid)}}')}'`);
	document.body.style.setProperty('--response-error-custom-ai-models-missing-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatErrorCustomAIModelsMissing)}}')}'`);
	document.body.style.setProperty('--response-error-custom-ai-model-unavailable-prefix-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(errorMissingModelsPrefix)}}')}'`);
	document.body.style.setProperty('--response-error-custom-ai-model-unsupported-prefix-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(errorNotValidModelPrefix)}}')}'`);
	document.body.style.setProperty('--response-error-custom-ai-model-unavailable-suffix-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(errorMissingModelsSuffix)}}')}'`);
	document.body.style.setProperty('--response-error-custom-ai-model-unsupported-suffix-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(errorNotValidModelSuffix)}}')}'`);
	document.body.style.setProperty('--response-error-custom-ai-fix-it-prefix-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(fixItFormattedPrefix)}}')}'`);
	document.body.style.setProperty('--response-error-custom-ai-fix-it-suffix-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(fixItFormattedSuffix)}}')}'`);
	document.body.style.setProperty('--response-error-custom-ai-fix-it-in-settings-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatErrorCustomAIFixItInSettings)}}')}'`);
	window.aiChatImportanceHighTitle = '{{JsUtils.JavaScriptStringEncode(Mail.Resources.Mail_base.HighImportance)}}';
	window.aiChatImportanceLowTitle = '{{JsUtils.JavaScriptStringEncode(Mail.Resources.Mail_base.LowImportance)}}';
	window.aiChatFlaggedTitle = '{{JsUtils.JavaScriptStringEncode(Resources.UI.Controls_base.Flagged)}}';
	window.aiChatUsageBreakdownText = '{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatUsageBreakdown)}}';
	window.aiChatUsageDetailsText = '{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatUsageDetails)}}';
	document.body.style.setProperty('--importance-high-title', `'${CSS.escape(window.aiChatImportanceHighTitle)}'`);
	document.body.style.setProperty('--importance-low-title', `'${CSS.escape(window.aiChatImportanceLowTitle)}'`);
	document.body.style.setProperty('--flagged-title', `'${CSS.escape(window.aiChatFlaggedTitle)}'`);

	document.body.style.setProperty('--action1-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatGenericAction1)}}')}'`);
	document.body.style.setProperty('--action2-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatGenericAction2)}}')}'`);
	document.body.style.setProperty('--action3-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatGenericAction3)}}')}'`);
	document.body.style.setProperty('--action4-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatGenericAction4)}}')}'`);
	document.body.style.setProperty('--footer-link-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatFooterLink)}}')}'`);
	document.body.style.setProperty('--hero-text', `'${CSS.escape('{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatGenericGreeting.Replace("\r", ""))}}')}'`);
}
""";

		// The approval relabelling is appended only while toolApprovalTCS is set. Otherwise, the
		// script contains no approval block at all.
		if (toolApprovalTCS is not null)
			sheet += BuildToolApprovalStringsJS();
		// These two blocks must come after the main block because they read the
		// window.aiChat*Title globals it assigns. Placed before it, they would label markers with
		// stale or undefined values.
		sheet += BuildImportanceMarkerTitlesJS();
		sheet += BuildFlaggedMarkerStringsJS();

		return sheet;
	}

	/// <summary>
	/// This relabels importance markers that are already rendered, so existing responses pick up
	/// the titles set by the main block. It has no parameters and reads nothing from the control,
	/// so it is static.
	/// </summary>
	private static string BuildImportanceMarkerTitlesJS()
	{
		// The $$ string has no interpolation holes, so the script text is the same on every call.
		return $$"""
{
	for (const marker of document.querySelectorAll(".responses .importance-marker.importance-high"))
		marker.title = window.aiChatImportanceHighTitle;
	for (const marker of document.querySelectorAll(".responses .importance-marker.importance-low"))
		marker.title = window.aiChatImportanceLowTitle;
}
""";
	}

	/// <summary>
	/// Each flag image under .responses gets the same label as its tooltip, its alt text and its
	/// aria-label, which keeps hover text and screen-reader text in step.
	/// </summary>
	private static string BuildFlaggedMarkerStringsJS()
	{
		return $$"""
{
	const label = window.aiChatFlaggedTitle;
	for (const marker of document.querySelectorAll(".responses img.flag-marker")) {
		marker.title = label;
		marker.alt = label;
		marker.setAttribute("aria-label", label);
	}
}
""";
	}

	/// <summary>
	/// This rewrites the option captions and steering placeholder for every approval element in
	/// .responses. Each such element must contain a select, the four option values named here and a
	/// textarea; otherwise the script throws at that element.
	/// </summary>
	private string BuildToolApprovalStringsJS()
	{
		// The captions sit inside double-quoted JS literals. JavaScriptStringEncode escapes quotes
		// and backslashes in the resource text so the literal stays intact.
		return $$"""
{
	for (const approvalEl of document.querySelectorAll(".responses .approval")) {
		const selectEl = approvalEl.querySelector("select");
		approvalEl.querySelector("option[value='approve']").textContent = "{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatApprove)}}";
		approvalEl.querySelector("option[value='approve-session']").textContent = "{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatApproveForSession)}}";
		approvalEl.querySelector("option[value='reject']").textContent = "{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatReject)}}";
		approvalEl.querySelector("option[value='reject-steer']").textContent = "{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatRejectAndSteer)}}";
		selectEl.value = selectEl.value; // hack to force refresh

		approvalEl.querySelector("textarea").placeholder = "{{JsUtils.JavaScriptStringEncode(Resources.UI.AIAssistant.AIChatSteeringPlaceholder)}}";
	}
}
""";
	}

	/// <summary>
	/// The prompt text is encoded into a single-quoted literal. The messageId is inserted as is, so
	/// it must not contain quotes or backslashes.
	/// </summary>
	private string StartPromptJS(string messageId, string prompt)
	{
		return $$"""
{
	startPrompt("{{messageId}}", '{{JsUtils.JavaScriptStringEncode(prompt)}}');
}
""";
	}

	/// <summary>
	/// The filename, icon URL and size text are encoded. The message and attachment ids are
	/// inserted as is and must not contain quotes or backslashes.
	/// </summary>
	private string AddPromptAttachmentJS(string messageId, string attachmentId, string filename, string iconUrl, string fileSize)
	{
		return $$"""
{
	addPromptAttachment("{{messageId}}", "{{attachmentId}}", "{{JsUtils.JavaScriptStringEncode(filename)}}", "{{JsUtils.JavaScriptStringEncode(iconUrl)}}", "{{JsUtils.JavaScriptStringEncode(fileSize)}}");
}
""";
	}

	/// <summary>
	/// Wraps endPrompt for one message id; the id is inserted without encoding.
	/// </summary>
	private string EndPromptJS(string messageId)
	{
		return $$"""
{
	endPrompt("{{messageId}}");
}
""";
	}

	/// <summary>
	/// Wraps cancelPrompt for one message id; the id is inserted without encoding.
	/// </summary>
	private string CancelPromptJS(string messageId)
	{
		return $$"""
{
	cancelPrompt("{{messageId}}");
}
""";
	}

	/// <summary>
	/// The retry attempt is written as a bare number literal, while the status keyword is encoded
	/// into a string literal.
	/// </summary>
	private string UpdatePromptTransientErrorStatusJS(string messageId, string status, int retryAttempt)
	{
		return $$"""
{
	updatePromptTransientErrorStatus("{{messageId}}", "{{JsUtils.JavaScriptStringEncode(status)}}", {{retryAttempt}});
}
""";
	}

	/// <summary>
	/// Pushes a retry or outage status for an in-flight message to the page. Kinds not listed in
	/// the switch produce an empty status string instead of failing.
	/// </summary>
	private void UpdateChatTransientErrorStatus(string messageId, AIChatTransientErrorStatus status)
	{
		// The browser control belongs to this control, so nothing is logged or executed once
		// disposal has started.
		if (Disposing || IsDisposed)
			return;

		AI.Chat.AIChatLog.TransientError(logger, status.Kind, status.RetryAttempt);

		// These keywords match the middle of the --status-*-text property names set in the styling
		// script. For example, ServiceBusy with RetryAttempt 2 produces
		// updatePromptTransientErrorStatus(id, "service-busy", 2).
		var statusKind = status.Kind switch
		{
			AIChatTransientErrorStatusKind.ConnectionLost => "connection-lost",
			AIChatTransientErrorStatusKind.ServiceBusy => "service-busy",
			AIChatTransientErrorStatusKind.TemporarilyUnavailable => "temporarily-unavailable",
			_ => string.Empty,
		};

		webBrowser.ExecuteJavaScript(UpdatePromptTransientErrorStatusJS(
			messageId,
			statusKind,
			status.RetryAttempt));
	}

	/// <summary>
	/// Adds a final error response to an existing message. Any kind not listed in the switch is
	/// reported as "response-incomplete".
	/// </summary>
	private void ReportChatTerminalErrorStatus(string messageId, AIChatTerminalErrorStatusKind status)
	{
		if (Disposing || IsDisposed)
			return;

		AI.Chat.AIChatLog.TerminalError(logger, status);

		// The four named kinds each get their own keyword. Everything else, including enum values
		// added later, falls through to the incomplete wording.
		var errorKind = status switch
		{
			AIChatTerminalErrorStatusKind.ResponseInterrupted => "response-interrupted",
			AIChatTerminalErrorStatusKind.ResponseTruncated => "response-truncated",
			AIChatTerminalErrorStatusKind.ContentRestricted => "content-restricted",
			AIChatTerminalErrorStatusKind.TryAgainLater => "try-again-later",
			_ => "response-incomplete",
		};

		// The second argument to addTerminalErrorResponse is always an empty string here. The kind
		// is one of the fixed literals above, so encoding it changes nothing but keeps the pattern
		// uniform.
		webBrowser.ExecuteJavaScript($$"""
{ addTerminalErrorResponse("{{messageId}}", "", "{{JsUtils.JavaScriptStringEncode(errorKind)}}"); }
""");
	}

	/// <summary>
	/// Shows a configuration error as a separate exchange in the chat. It opens a prompt with empty
	/// text, adds the error response and closes the prompt in one script. The type keyword selects
	/// the matching --response-error-{type}-text caption. The errorLog text only goes to the log.
	/// </summary>
	private void ReportCustomAIErrorStatus(string type, string errorLog)
	{
		// Skipping work after disposal keeps the method from touching a browser control that has
		// already been released.
		if (Disposing || IsDisposed)
			return;

		AI.Chat.AIChatLog.TerminalErrorMessage(logger, errorLog);

		// A fresh id keeps the error bubble from attaching to any existing message. Its default
		// string form holds only hex digits and hyphens, so it can sit inside the quotes
		// unencoded.
		string id = Guid.NewGuid().ToString();
		// The three calls run in one script, so the page receives the start, the error and the end
		// together, in that order.
		webBrowser.ExecuteJavaScript($$"""
{
	startPrompt("{{id}}", '');
	addCustomAIErrorResponse("{{id}}", "", "{{JsUtils.JavaScriptStringEncode(type)}}");
	endPrompt("{{id}}");
}
""");
	}

	/// <summary>
	/// Each of these wrappers pairs a page keyword with a fixed English log line. The keyword must
	/// match a --response-error-custom-ai-*-text property defined in the styling script, or the
	/// page has no caption for it.
	/// </summary>
	private void ReportCustomAIEndpointMissingErrorStatus()
	{
		ReportCustomAIErrorStatus("custom-ai-endpoint-missing", "custom AI endpoint is missing");
	}

	/// <summary>
	/// Reports an endpoint value that is present but is not a valid URL, as distinct from the
	/// missing case above.
	/// </summary>
	private void ReportCustomAIEndpointInvalidErrorStatus()
	{
		ReportCustomAIErrorStatus("custom-ai-endpoint-invalid", "custom AI endpoint is invalid URL");
	}

	/// <summary>
	/// Reports that no API key is configured; the invalid-key case has its own keyword below.
	/// </summary>
	private void ReportCustomAIApiKeyMissingErrorStatus()
	{
		ReportCustomAIErrorStatus("custom-ai-apikey-missing", "custom AI API key is missing");
	}

	/// <summary>
	/// Reports a configured API key that is not valid, using the custom-ai-apikey-invalid caption.
	/// </summary>
	private void ReportCustomAIApiKeyInvalidErrorStatus()
	{
		ReportCustomAIErrorStatus("custom-ai-apikey-invalid", "custom AI API key is not valid");
	}

	/// <summary>
	/// Reports that no models are configured. Unavailable or unsupported models go through the
	/// split prefix and suffix captions instead.
	/// </summary>
	private void ReportCustomAIModelsMissingErrorStatus()
	{
		ReportCustomAIErrorStatus("custom-ai-models-missing", "custom AI models are missing");
	}

}
