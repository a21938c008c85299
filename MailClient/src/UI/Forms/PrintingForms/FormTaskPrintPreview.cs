/*
 * Turns each task into a block of text lines for the inherited print preview: the summary first,
 * then labelled dates, status, percent done and description. AddLine skips empty values, so blocks
 * can differ in length.
 */
using System;
using System.Collections.Generic;
using MailClient.Storage.Application.Task;

namespace MailClient.UI.Forms.PrintingForms
{
	/// <summary>
	/// The print preview of tasks: subject, dates, status, percent done and description of each.
	/// </summary>
	public class FormTaskPrintPreview : ItemPrintPreview
	{
		public FormTaskPrintPreview()
		{
			this.Text = "Print tasks";
		}

		/// <summary>
		/// The tasks to print.
		/// </summary>
		public IEnumerable<TaskItem> Tasks
		{
			set
			{
				List<string[]> blocks = new List<string[]>();
				foreach (TaskItem item in value)
				{
					List<string> lines = new List<string>();
					// Added first and without a label, so the preview prints it in the bold header
					// font.
					lines.Add(item.Summary);
					// DateTime.MinValue stands for no date, so that line is left out.
					if (item.StartLocal != DateTime.MinValue)
						AddLine(lines, Resources.UI_base.Start, item.StartLocal.ToShortDateString());
					if (item.EndLocal != DateTime.MinValue)
						AddLine(lines, Resources.UI_base.Due, item.EndLocal.ToShortDateString());
					AddLine(lines, Resources.UI_base.Status, item.Status.ToString());
					AddLine(lines, Resources.UI_base.Percent, item.PercentComplete + " %");
					AddLine(lines, Resources.UI_base.Description, item.Description);
					blocks.Add(lines.ToArray());
				}
				// SetBlocks clears earlier blocks, so setting Tasks again replaces the previous
				// list.
				SetBlocks(blocks);
			}
		}
	}
}
