using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using MailClient.Accounts;
using MailClient.iCalendar;
using MailClient.Mail;
using MailClient.Schedule.Imip;
using MailClient.Schedule.Itip;

namespace MailClient.UI.Schedule.Imip
{
	/// <summary>
	/// The part of the message view that shows a scheduling message (an invitation, a
	/// cancellation, a counter proposal, ...): what it is about, and links for the answers it
	/// allows. A link is itip://&lt;uid&gt;/&lt;action&gt;; the message view hands a clicked one
	/// to ProcessUserInterfaceAction, which performs the action through ImipProcessor (storing
	/// the event, queueing the answer in the outbox).
	/// </summary>
	public static class ImipUserInterface
	{
		private const string Accept = "accept";
		private const string Tentative = "tentative";
		private const string Decline = "decline";
		private const string Remove = "remove";
		private const string SendUpdate = "update";
		private const string AcceptCounter = "acceptcounter";
		private const string DeclineCounter = "declinecounter";

		/// <summary>
		/// The style sheet of the boxes CreateHTMLUserInterface makes.
		/// </summary>
		public static string GetHTMLUserInterfaceStylesheet()
		{
			return
				"div.imip { border: 1px solid #9bb3d0; background: #eef3fa; margin: 4px 0 12px 0; padding: 6px 10px; font-family: sans-serif; font-size: 9pt; } " +
				"div.imip-title { font-weight: bold; font-size: 10pt; margin-bottom: 4px; } " +
				"table.imip-details td { padding: 1px 8px 1px 0; vertical-align: top; } " +
				"div.imip-actions { margin-top: 6px; } " +
				"div.imip-actions a { margin-right: 12px; } " +
				"div.imip-note { color: #555555; margin-top: 4px; }";
		}

		/// <summary>
		/// The box of one scheduling message: its kind and summary, when and where, the organizer,
		/// and the links of the answers that the message allows and that were not given yet.
		/// </summary>
		public static string CreateHTMLUserInterface(ItipMessage itipMessage)
		{
			ScheduleComponent component = null;
			if (itipMessage.MasterItem != null)
				component = itipMessage.MasterItem.Component;
			else if (itipMessage.Items != null && itipMessage.Items.Count > 0)
				component = itipMessage.Items[0].Component;

			StringBuilder html = new StringBuilder();
			html.Append("<div class=\"imip\">");
			html.Append("<div class=\"imip-title\">").Append(encode(title(itipMessage.Type)));
			if (component != null && !String.IsNullOrEmpty(component.Summary))
				html.Append(": ").Append(encode(component.Summary));
			html.Append("</div>");

			if (component != null)
			{
				html.Append("<table class=\"imip-details\">");
				if (component.Start != DateTime.MinValue)
					row(html, "When", time(component.Start));
				if (!String.IsNullOrEmpty(component.Location))
					row(html, Resources.UI_base.Location, component.Location);
				if (!String.IsNullOrEmpty(component.Organizer))
					row(html, "Organizer", component.Organizer);
				html.Append("</table>");
			}

			if (isProcessed(itipMessage))
			{
				html.Append("<div class=\"imip-note\">This message has been answered.</div>");
			}
			else
			{
				List<KeyValuePair<string, string>> links = actions(itipMessage.Type);
				if (links.Count > 0)
				{
					html.Append("<div class=\"imip-actions\">");
					foreach (KeyValuePair<string, string> link in links)
					{
						html.Append("<a href=\"itip://").Append(encode(itipMessage.Uid)).Append('/').Append(link.Key).Append("\">");
						html.Append(encode(link.Value)).Append("</a>");
					}
					html.Append("</div>");
				}
			}

			html.Append("</div>");
			return html.ToString();
		}

		/// <summary>
		/// Performs the answer a clicked link names (the last part of its address) for the mail
		/// account the message came to. The sender of the message is the calendar user of the
		/// answers that go to one attendee.
		/// </summary>
		public static void ProcessUserInterfaceAction(ItipMessage itipMessage, string address, IMail mail, MailAccount account)
		{
			Uri uri = new Uri(address);
			string name = uri.AbsolutePath.Trim('/').ToLowerInvariant();
			MailAddress sender = mail.Envelope != null ? mail.Envelope.From : null;

			ItipAction action;
			switch (name)
			{
				case Accept:
					action = new ItipAction(ItipActionType.ReplyAccept);
					break;
				case Tentative:
					action = new ItipAction(ItipActionType.ReplyTentative);
					break;
				case Decline:
					action = new ItipAction(ItipActionType.ReplyDecline);
					break;
				case Remove:
					action = new ItipAction(ItipActionType.Remove);
					break;
				case SendUpdate:
					action = new ItipAction(ItipActionType.RequestAttendee, sender);
					break;
				case AcceptCounter:
					action = new ItipAction(ItipActionType.AcceptCounter);
					break;
				case DeclineCounter:
					action = new ItipAction(ItipActionType.DeclineCounter, sender);
					break;
				default:
					throw new MailExceptions.Exception("Unknown scheduling action: " + name);
			}

			ImipProcessor.PerformAction(itipMessage, action, mail, account);
		}

		private static bool isProcessed(ItipMessage itipMessage)
		{
			if (itipMessage.Items == null || itipMessage.Items.Count == 0)
				return false;
			foreach (ItipMessageItem item in itipMessage.Items)
			{
				if ((item.Flags & ItipMessageItemFlags.SchedulingProcessed) != ItipMessageItemFlags.SchedulingProcessed)
					return false;
			}
			return true;
		}

		private static string title(ItipType type)
		{
			switch (type)
			{
				case ItipType.RequestAll:
				case ItipType.RequestInstance:
					return "Invitation";
				case ItipType.Reply:
					return "Reply to an invitation";
				case ItipType.CancelAll:
				case ItipType.CancelInstance:
					return "Cancelled";
				case ItipType.RefreshAll:
				case ItipType.RefreshInstance:
					return "Request for the latest version";
				case ItipType.CounterAll:
				case ItipType.CounterInstance:
					return "New time proposed";
				case ItipType.DeclineCounterAll:
				case ItipType.DeclineCounterInstance:
					return "Proposal declined";
				case ItipType.Publish:
				case ItipType.Add:
					return "Published event";
				default:
					return "Unsupported scheduling message";
			}
		}

		/// <summary>
		/// The answers a kind of message allows: the link's action name and its text.
		/// </summary>
		private static List<KeyValuePair<string, string>> actions(ItipType type)
		{
			List<KeyValuePair<string, string>> links = new List<KeyValuePair<string, string>>();
			switch (type)
			{
				case ItipType.RequestAll:
				case ItipType.RequestInstance:
					links.Add(new KeyValuePair<string, string>(Accept, Resources.UI_base.Attending));
					links.Add(new KeyValuePair<string, string>(Tentative, Resources.UI_base.MaybeAttending));
					links.Add(new KeyValuePair<string, string>(Decline, Resources.UI_base.NotAttending));
					break;
				case ItipType.CancelAll:
				case ItipType.CancelInstance:
					links.Add(new KeyValuePair<string, string>(Remove, "Remove from calendar"));
					break;
				case ItipType.RefreshAll:
				case ItipType.RefreshInstance:
					links.Add(new KeyValuePair<string, string>(SendUpdate, "Send the latest version"));
					break;
				case ItipType.CounterAll:
				case ItipType.CounterInstance:
					links.Add(new KeyValuePair<string, string>(AcceptCounter, "Accept the proposal"));
					links.Add(new KeyValuePair<string, string>(DeclineCounter, "Decline the proposal"));
					break;
			}
			return links;
		}

		private static void row(StringBuilder html, string label, string value)
		{
			html.Append("<tr><td>").Append(encode(label)).Append("</td><td>").Append(encode(value)).Append("</td></tr>");
		}

		private static string time(DateTime value)
		{
			if (value.Kind == DateTimeKind.Utc)
				value = value.ToLocalTime();
			return value.TimeOfDay == TimeSpan.Zero ? value.ToLongDateString() : value.ToString("f");
		}

		private static string encode(string text)
		{
			return WebUtility.HtmlEncode(text ?? String.Empty);
		}
	}
}
