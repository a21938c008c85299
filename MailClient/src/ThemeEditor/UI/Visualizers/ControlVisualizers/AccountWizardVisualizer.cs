/*
 * Previews the new-account wizard form inside the theme editor's preview panel, held on its first
 * page. The base class moves the wizard form's controls into a container. This class then widens
 * the container, expands the options panel for the Cards kind, disables the autodiscover panel's
 * children and blocks page navigation. Theming runs the base recursive pass first and then the
 * form's own child-control theming on the container.
 */
using MailClient.Common.UI.Forms;
using MailClient.Common.UI.Themes;
using MailClient.ThemeEditor.UI.Controls;
using MailClient.UI.Controls.WizardControls;
using MailClient.UI.Forms;
using MailClient.UI.Themes;
using MailClient.UI.Wizard;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace MailClient.ThemeEditor.UI.Visualizers.ControlVisualizers
{
	public class AccountWizardVisualizer : GenericFormVisualizer<wizardInitial>
	{
		/// <summary>
		/// Set at construction; only Cards triggers ExpandPanel.
		/// </summary>
		private AccountWizardVisualizer.WizardKind kind;

		/// <summary>
		/// UnsafeAccessor binds this extern to the instance method setThemeForChildControl of
		/// ThemeForm, which is not otherwise callable from here; the first argument is the
		/// instance.
		/// </summary>
		[UnsafeAccessor(UnsafeAccessorKind.Method, Name = "setThemeForChildControl")]
		private static extern void InvokeThemeFormSetThemeForChildControl(ThemeForm form, System.Windows.Forms.Control control, IColorTheme theme);

		public AccountWizardVisualizer(AccountWizardVisualizer.WizardKind kind)
		{
			this.kind = kind;
		}

		public override void Visualize(ControlPreviewPanel parent)
		{
			parent.DrawBorder = true;
			base.Visualize(parent);
		}

		protected override void VisualizeAfterCreateControl()
		{
			base.VisualizeAfterCreateControl();
			// The base created the container at the form's size; only the width is overridden
			// here.
			this.containerControl.Width = 500;
			System.Windows.Forms.Control control = this.containerControl;
			if (this.kind == AccountWizardVisualizer.WizardKind.Cards)
			{
				this.ExpandPanel(control);
			}
			this.DisableAutodiscover(control);
			// Only direct children of the container are checked for a Wizard.
			foreach (object item in control.Controls)
			{
				if (item is MailClient.UI.Wizard.Wizard wizard)
				{
					wizard.BeforePageActivated += new CancelEventHandler(this.Wizard_BeforePageActivated);
					wizard.NextEnabled = false;
					wizard.BackEnabled = false;
				}
			}
		}

		protected override wizardInitial CreateForm()
		{
			return new wizardInitial(wizardInitial.WizardType.NewAccount);
		}

		private void Wizard_BeforePageActivated(object sender, CancelEventArgs e)
		{
			// Cancelling every page activation keeps the wizard on its initial page, even if
			// navigation is triggered some other way than Next or Back.
			e.Cancel = true;
		}

		/// <summary>
		/// Depth-first search that expands only the first ControlExpandablePanelOptions it finds. A
		/// true result is returned straight up through every level of the recursion and stops the
		/// search there; false means the tree has no such panel.
		/// </summary>
		private bool ExpandPanel(System.Windows.Forms.Control parent)
		{
			bool found = false;
			foreach (System.Windows.Forms.Control control in parent.Controls)
			{
				if (control is ControlExpandablePanelOptions)
				{
					(control as ControlExpandablePanelOptions).Expanded = true;
					found = true;
					break;
				}
				found = this.ExpandPanel(control);
				if (found)
				{
					return found;
				}
			}
			return found;
		}

		/// <summary>
		/// Same first-match, depth-first search as ExpandPanel. On the match, each direct child of
		/// the autodiscover panel is disabled, while the panel itself stays enabled.
		/// </summary>
		private bool DisableAutodiscover(System.Windows.Forms.Control parent)
		{
			bool found = false;
			foreach (System.Windows.Forms.Control control in parent.Controls)
			{
				if (control is ControlExpandablePanelAutodiscover)
				{
					foreach (object child in control.Controls)
					{
						(child as System.Windows.Forms.Control).Enabled = false;
					}
					found = true;
					break;
				}
				found = this.DisableAutodiscover(control);
				if (found)
				{
					return found;
				}
			}
			return found;
		}

		public override void ApplyTheme(SerializableColorTheme theme)
		{
			base.ApplyTheme(theme);
			// This compiles only because the form converts to ThemeForm. The theming targets the
			// container, which now holds the form's controls, rather than the form.
			AccountWizardVisualizer.InvokeThemeFormSetThemeForChildControl(this.form, this.containerControl, theme);
		}

		public enum WizardKind
		{
			Normal,
			Cards
		}
	}
}
