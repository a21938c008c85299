/*
 * Turns events into print blocks for the base preview, one block per event. Each block has the
 * summary, then start and end, location and description, and any line with an empty value is left
 * out.
 */
using System.Collections.Generic;
using MailClient.Storage.Application.Event;

namespace MailClient.UI.Forms.PrintingForms
{
	/// <summary>
	/// The print preview of events: subject, time, location and description of each.
	/// </summary>
	public class FormEventPrintPreview : ItemPrintPreview
	{
		public FormEventPrintPreview()
		{
			this.Text = "Print events";
		}

		/// <summary>
		/// The events to print.
		/// </summary>
		public IEnumerable<EventItem> Events
		{
			set
			{
				List<string[]> blocks = new List<string[]>();
				foreach (EventItem item in value)
				{
					List<string> lines = new List<string>();
					lines.Add(item.Summary);
					if (item.IsAllDay)
					{
						AddLine(lines, Resources.UI_base.Start, item.StartLocal.ToShortDateString());
						// End is taken as the day after the last day: an all-day event with End on
						// the 6th prints the 5th.
						AddLine(lines, Resources.UI_base.End, item.EndLocal.AddDays(-1).ToShortDateString());
					}
					else
					{
						// "g" is the culture's short date followed by its short time.
						AddLine(lines, Resources.UI_base.Start, item.StartLocal.ToString("g"));
						AddLine(lines, Resources.UI_base.End, item.EndLocal.ToString("g"));
					}
					AddLine(lines, Resources.UI_base.Location, item.Location);
					AddLine(lines, Resources.UI_base.Description, item.Description);
					blocks.Add(lines.ToArray());
				}
				SetBlocks(blocks);
			}
		}
	}
}
