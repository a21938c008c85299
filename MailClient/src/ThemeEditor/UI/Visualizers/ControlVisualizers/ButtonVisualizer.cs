/*
 * Previews a toolstrip-style button with sample text, edit icons and a dropdown of three sample
 * items. When the editor selects a theme property, the button switches into the visual state of
 * that property's group: disabled, checked, hovered or pressed. That way the color being edited
 * shows on the preview.
 */
using MailClient.Common.UI;
using MailClient.Common.UI.Controls;
using MailClient.ThemeEditor.Model;
using MailClient.ThemeEditor.Resources;
using MailClient.ThemeEditor.UI.Controls;
using System.Windows.Forms;

namespace MailClient.ThemeEditor.UI.Visualizers.ControlVisualizers
{
	public class ButtonVisualizer : GenericControlVisualizer<ControlToolStripButtonWithState>
	{
		/// <summary>
		/// Only Highlighted changes anything in InitializeControl; Normal and Underline add no
		/// state here.
		/// </summary>
		private readonly ButtonVisualizer.ButtonStyle style;

		public ButtonVisualizer(ButtonVisualizer.ButtonStyle style)
		{
			this.style = style;
		}

		/// <summary>
		/// The base Visualize calls this after CreateControl and before the button is added to the
		/// panel.
		/// </summary>
		protected override void InitializeControl(ControlToolStripButtonWithState control)
		{
			base.InitializeControl(control);
			if (this.style == ButtonVisualizer.ButtonStyle.Highlighted)
			{
				control.IsHighlighted = true;
			}
			control.DropDownItems.Add(MailClient.ThemeEditor.Resources.DataProviders.Item1);
			control.DropDownItems.Add(MailClient.ThemeEditor.Resources.DataProviders.Item2);
			control.DropDownItems.Add(MailClient.ThemeEditor.Resources.DataProviders.Item3);
			control.Style = ControlToolStrip.ButtonDisplayStyle.TextImage;
			control.Padding = new Padding(14, 7, 14, 7);
			control.ToolStripStyle = false;
			control.ImageList = MultiResImageResources.Edit;
			control.Text = MailClient.ThemeEditor.Resources.Visualizers.SampleText;
		}

		public override void SetActiveThemeProperty(ThemeProperty property)
		{
			base.SetActiveThemeProperty(property);
			// A null property is looked up by an empty name.
			string groupByPropertyName = MailClient.ThemeEditor.UI.Controls.PropertyDataGrid.BehaviorHandlers.ButtonBehaviorHandler.GetGroupByPropertyName(property?.Name ?? string.Empty);
			this.control.Enabled = (groupByPropertyName != MailClient.ThemeEditor.Resources.DataGroups.Disabled);
			this.control.Checked = (groupByPropertyName == MailClient.ThemeEditor.Resources.DataGroups.Checked);
			// Hover and Pressed are cleared on every call so the previous property's state does
			// not linger; e.g. going from a Pressed property to a Checked one leaves only Checked.
			this.control.RemoveState(ControlToolStrip.ButtonState.Hover);
			this.control.RemoveState(ControlToolStrip.ButtonState.Pressed);
			if (groupByPropertyName == MailClient.ThemeEditor.Resources.DataGroups.Hovered)
			{
				this.control.AddState(ControlToolStrip.ButtonState.Hover);
			}
			else if (groupByPropertyName == MailClient.ThemeEditor.Resources.DataGroups.Pressed)
			{
				// Pressed is always shown together with Hover.
				this.control.AddState(ControlToolStrip.ButtonState.Hover);
				this.control.AddState(ControlToolStrip.ButtonState.Pressed);
			}
		}

		protected override ControlToolStripButtonWithState CreateControl()
		{
			return new ControlToolStripButtonWithState();
		}

		public enum ButtonStyle
		{
			Normal,
			Highlighted,
			Underline
		}
	}
}
