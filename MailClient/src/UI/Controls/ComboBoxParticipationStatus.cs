using System;
using System.ComponentModel;
using MailClient.Collections;
using MailClient.Common.UI.Controls;
using MailClient.Resources;
using MailClient.Schedule.Attendee;

namespace MailClient.UI.Controls;

/// <summary>
/// Provides an extension of the <see cref="ComboBoxWithDataGrid"/> control with options for event participation.
/// </summary>
public class ComboBoxParticipationStatus : ComboBoxWithDataGrid
{
	/// <summary>
	/// Current attendee participation status.
	/// </summary>
	protected StandardAttendeePartStatus status;

	/// <summary>
	/// Gets current selected attendee participation status.
	/// </summary>
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	[Browsable(false)]
	public StandardAttendeePartStatus Status
	{
		get
		{
			return status;
		}
		set
		{
			// Items must be rebuilt before selecting, because index 3 exists only while the status
			// is NeedsAction.
			status = value;
			RebuildItems();
			switch (status)
			{
				case StandardAttendeePartStatus.Accepted:
					base.SelectedIndex = 0;
					break;
				case StandardAttendeePartStatus.Tentative:
					base.SelectedIndex = 1;
					break;
				case StandardAttendeePartStatus.Declined:
					base.SelectedIndex = 2;
					break;
				case StandardAttendeePartStatus.NeedsAction:
					base.SelectedIndex = 3;
					break;
				// Any other status shows as index 0, Accepted, but the field keeps the value that
				// was assigned.
				default:
					base.SelectedIndex = 0;
					break;
			}
		}
	}

	/// <summary>
	/// Initializes new instance of the <see cref="ComboBoxParticipationStatus"/> class.
	/// </summary>
	public ComboBoxParticipationStatus()
	{
		if (!UIUtils.DesignMode)
		{
			// Starts as NeedsAction outside the designer, so the fourth item exists at first.
			Status = StandardAttendeePartStatus.NeedsAction;
		}
	}

	/// <summary>
	/// Rebuilds the combobox items.
	/// </summary>
	protected void RebuildItems()
	{
		base.Items.Clear();
		base.Items.Add(UI_base.Attending);
		base.Items.Add(UI_base.MaybeAttending);
		base.Items.Add(UI_base.NotAttending);
		// NeedsAction is offered only while it is the current status; once another choice is made,
		// it stays in the list until Status is set again.
		if (status == StandardAttendeePartStatus.NeedsAction)
		{
			base.Items.Add(MailClient.Resources.Schedule_base.StatusNeedsAction);
		}
	}

	/// <summary>
	/// Affects the Status property value.
	/// </summary>
	/// <param name="e">A System.EventArgs that contains the event data.</param>
	protected override void OnSelectedIndexChanged(EventArgs e)
	{
		// The indices follow the order of the items added in RebuildItems; an index outside 0 to
		// 3, such as -1, leaves the status unchanged.
		switch (base.SelectedIndex)
		{
			case 0:
				status = StandardAttendeePartStatus.Accepted;
				break;
			case 1:
				status = StandardAttendeePartStatus.Tentative;
				break;
			case 2:
				status = StandardAttendeePartStatus.Declined;
				break;
			case 3:
				status = StandardAttendeePartStatus.NeedsAction;
				break;
		}
		base.OnSelectedIndexChanged(e);
	}
}
