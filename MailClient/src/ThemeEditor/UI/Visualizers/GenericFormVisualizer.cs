/*
 * Base for visualizers that preview a whole form without showing it. The form is created, its
 * top-level controls are moved into a plain container of the form's size, and the container is
 * placed in the preview panel. The container's Paint calls the form's OnPaint, so form-level
 * drawing appears on it. Subclasses hook in after the move through VisualizeAfterCreateControl,
 * and theming walks the container tree before setting the container's own colors.
 */
using MailClient.Common.UI;
using MailClient.Common.UI.Themes;
using MailClient.ThemeEditor.Model;
using MailClient.ThemeEditor.UI.Controls;
using MailClient.UI.Themes;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MailClient.ThemeEditor.UI.Visualizers
{
	public abstract class GenericFormVisualizer<T> : IThemeVisualizer where T : System.Windows.Forms.Form
	{
		protected T form;

		protected System.Windows.Forms.Control parentControl;

		protected System.Windows.Forms.Control containerControl;

		protected abstract T CreateForm();

		/// <summary>
		/// UnsafeAccessor binds this extern to Control's protected OnPaint, called here with the
		/// form as the instance.
		/// </summary>
		[UnsafeAccessor(UnsafeAccessorKind.Method, Name = "OnPaint")]
		private static extern void InvokeControlOnPaint(System.Windows.Forms.Control control, System.Windows.Forms.PaintEventArgs e);

		public GenericFormVisualizer()
		{
		}

		public virtual void Deactivate()
		{
			System.ComponentModel.Component form = this.form;
			if (form == null)
			{
			}
			else
			{
				form.Dispose();
			}
			// The container is disposed separately because it belongs to the preview panel, not to
			// the form.
			this.containerControl?.Dispose();
		}

		public virtual void Visualize(ControlPreviewPanel parent)
		{
			this.parentControl = parent;
			// Set before the form is created.
			parent.UseFormBorderColor = true;
			this.VisualizeCreateControl();
			this.VisualizeAfterCreateControl();
		}

		protected virtual void VisualizeCreateControl()
		{
			this.form = this.CreateForm();
		}

		/// <summary>
		/// Overrides call this first, since containerControl exists only after it returns.
		/// </summary>
		protected virtual void VisualizeAfterCreateControl()
		{
			this.form.SuspendLayout();
			this.containerControl = new System.Windows.Forms.Control
			{
				Size = this.form.Size
			};
			this.containerControl.SuspendLayout();
			this.containerControl.Paint += new System.Windows.Forms.PaintEventHandler(this.ContainerControl_Paint);
			// Always taking index 0 and appending it keeps the original order; e.g. controls A, B,
			// C arrive in the container as A, B, C.
			while (this.form.Controls.Count > 0)
			{
				System.Windows.Forms.Control item = this.form.Controls[0];
				this.form.Controls.RemoveAt(0);
				this.containerControl.Controls.Add(item);
			}
			this.containerControl.ResumeLayout();
			this.parentControl.Controls.Add(this.containerControl);
			this.form.ResumeLayout();
		}

		private void ContainerControl_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// The form paints with the container's Graphics and clip area from e.
			Visualizers.GenericFormVisualizer<T>.InvokeControlOnPaint(this.form, e);
		}

		public virtual void SetActiveThemeProperty(ThemeProperty property)
		{
		}

		public virtual void ApplyTheme(SerializableColorTheme theme)
		{
			// The colors set on the container after the recursive pass replace whatever the pass
			// set there; EnsureOpaque is applied only to the background.
			this.ApplyThemeForControl(this.containerControl, theme);
			this.containerControl.BackColor = CommonPaintUtils.EnsureOpaque(theme.FormBackground);
			this.containerControl.ForeColor = theme.FormForeground;
		}

		private void Form_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			e.Cancel = true;
		}

		private void Control_WindowStateChanging(object sender, Common.UI.Forms.BorderlessForm.WindowStateChangingEventArgs e)
		{
			e.Cancel = true;
		}

		/// <summary>
		/// Virtual here, unlike GenericControlVisualizer's version, so subclasses can change how
		/// each control in the container is themed.
		/// </summary>
		protected virtual void ApplyThemeForControl(System.Windows.Forms.Control control, IColorTheme theme)
		{
			ThemeSetter.SetThemeForControl(control, theme);
			foreach (System.Windows.Forms.Control item in control.Controls)
			{
				this.ApplyThemeForControl(item, theme);
			}
		}
	}
}
