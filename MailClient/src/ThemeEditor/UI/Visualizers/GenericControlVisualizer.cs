/*
 * Base for visualizers that preview a single control. A subclass supplies the control through
 * CreateControl and may adjust it in InitializeControl, and the base then adds it to the preview
 * panel. Theming walks the control and all its descendants, and Deactivate disposes the control.
 */
using MailClient.Common.UI.Themes;
using MailClient.ThemeEditor.Model;
using MailClient.ThemeEditor.UI.Controls;
using MailClient.UI.Themes;

namespace MailClient.ThemeEditor.UI.Visualizers
{
	public abstract class GenericControlVisualizer<T> : IThemeVisualizer where T : System.Windows.Forms.Control
	{
		protected T control;

		protected System.Windows.Forms.Control parentControl;

		protected abstract T CreateControl();

		public GenericControlVisualizer()
		{
		}

		public virtual void Deactivate()
		{
			System.ComponentModel.Component control = this.control;
			if (control == null)
			{
				return;
			}
			control.Dispose();
		}

		protected virtual void InitializeControl(T control)
		{
		}

		public virtual void Visualize(ControlPreviewPanel parent)
		{
			this.parentControl = parent;
			// A new control is created on each Visualize call and replaces the field; a null
			// result skips initialization and adding.
			this.control = this.CreateControl();
			if (this.control != null)
			{
				// Initialization runs before the control joins the panel, so its settings are in
				// place when it is first parented.
				this.InitializeControl(this.control);
				parent.Controls.Add(this.control);
			}
		}

		public virtual void SetActiveThemeProperty(ThemeProperty property)
		{
		}

		public virtual void ApplyTheme(SerializableColorTheme theme)
		{
			this.ApplyThemeForControl(this.control, theme);
		}

		/// <summary>
		/// Depth first, parent before children; e.g. a panel holding a button themes the panel,
		/// then the button, then the button's children.
		/// </summary>
		protected void ApplyThemeForControl(System.Windows.Forms.Control control, IColorTheme theme)
		{
			ThemeSetter.SetThemeForControl(control, theme);
			foreach (System.Windows.Forms.Control item in control.Controls)
			{
				this.ApplyThemeForControl(item, theme);
			}
		}
	}
}
