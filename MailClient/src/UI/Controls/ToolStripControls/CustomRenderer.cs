/*
 * Renders tool strip items in colours from ThemeManager's active theme, with a custom background
 * drawn only for ToolStripExpandableButton items. An expanded button gets a gradient header that
 * is rounded on top, a border around the whole item and a line under the header. A collapsed
 * button gets a fully rounded gradient shape with a light inner outline and a dark outer one. Text
 * is drawn twice, first offset and then in place, and the tool strip background is left unpainted.
 */
using MailClient.UI.Themes;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Extended;
using System.Windows.Forms;

namespace MailClient.UI.Controls.ToolStripControls
{
	public class CustomRenderer : ToolStripRenderer
	{
		public CustomRenderer()
		{
		}

		protected override void OnRenderItemBackground(ToolStripItemRenderEventArgs e)
		{
			ToolStripExpandableButton item = e.Item as ToolStripExpandableButton;
			if (item != null)
			{
				Graphics graphic = e.Graphics;
				// The gradient bounds cover the header inset by the system border size on each
				// side; for a 100-wide item with a 30-high header and 1-pixel borders this gives
				// (1, 1, 98, 28).
				Rectangle rectangle = new Rectangle(SystemInformation.BorderSize.Width, SystemInformation.BorderSize.Height, item.Width - SystemInformation.BorderSize.Width * 2, item.HeaderHeight - SystemInformation.BorderSize.Height * 2);
				// Factor 0.5 at position 0.65 means the colour is only halfway to the end colour
				// at 65% of the height, so most of the change happens in the lower part.
				Blend blend = new Blend()
				{
					Factors = new Single[] { 0f, 0.5f, 1f },
					Positions = new Single[] { 0f, 0.65f, 1f }
				};
				if (item.Expanded)
				{
					ExtendedGraphics extendedGraphic = new ExtendedGraphics(graphic);
					LinearGradientBrush linearGradientBrush = new LinearGradientBrush(rectangle, ThemeManager.Instance.ActiveTheme.LeftSpineHeaderStart, ThemeManager.Instance.ActiveTheme.LeftSpineHeaderEnd, LinearGradientMode.Vertical);
					linearGradientBrush.Blend = blend;
					extendedGraphic.FillRoundRectangle(linearGradientBrush, 0, 0, item.Width - 1, item.HeaderHeight, 5, true, false);
					GraphicsPath roundedRect = extendedGraphic.GetRoundedRect(new RectangleF(1f, 1f, (float)item.Width - 2f, (float)item.HeaderHeight - 2f), 3f, true, false);
					using (Pen pen = new Pen(ThemeManager.Instance.ActiveTheme.LeftSpineBorderLight))
					{
						graphic.DrawPath(SystemPens.ControlLightLight, roundedRect);
					}
					using (Pen pen1 = new Pen(ThemeManager.Instance.ActiveTheme.LeftSpineBorder))
					{
						extendedGraphic.DrawRoundRectangle(pen1, 0, 0, item.Width - 1, item.Height - 1, 5, true, false);
						// Separates the header from the expanded body on the last pixel row of the
						// header.
						graphic.DrawLine(pen1, new Point(0, item.HeaderHeight - 1), new Point(item.Width, item.HeaderHeight - 1));
					}
				}
				else
				{
					ExtendedGraphics extendedGraphic1 = new ExtendedGraphics(graphic);
					GraphicsPath graphicsPath = extendedGraphic1.GetRoundedRect(new RectangleF(0f, 0f, (float)item.Width - 1f, (float)item.Height - 1f), 3f);
					LinearGradientBrush linearGradientBrush1 = new LinearGradientBrush(rectangle, ThemeManager.Instance.ActiveTheme.LeftSpineHeaderStart, ThemeManager.Instance.ActiveTheme.LeftSpineHeaderEnd, LinearGradientMode.Vertical);
					linearGradientBrush1.Blend = blend;
					graphic.FillPath(linearGradientBrush1, graphicsPath);
					GraphicsPath roundedRect1 = extendedGraphic1.GetRoundedRect(new RectangleF(1f, 1f, (float)item.Width - 2f, (float)item.Height - 2f), 3f);
					using (Pen pen2 = new Pen(ThemeManager.Instance.ActiveTheme.LeftSpineBorderLight))
					{
						graphic.DrawPath(pen2, roundedRect1);
					}
					using (Pen pen3 = new Pen(ThemeManager.Instance.ActiveTheme.LeftSpineBorder))
					{
						graphic.DrawPath(SystemPens.ControlDark, graphicsPath);
					}
				}
			}
			base.OnRenderItemBackground(e);
			return;
		}

		protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
		{
			// The copy is shifted one pixel right and down and uses the theme's light header
			// colour; the second call then draws the item's own colour on top, which leaves a
			// shadow-like edge.
			Rectangle rectangle = new Rectangle(e.TextRectangle.Left + 1, e.TextRectangle.Top + 1, e.TextRectangle.Size.Width, e.TextRectangle.Size.Height);
			ToolStripItemTextRenderEventArgs toolStripItemTextRenderEventArg = new ToolStripItemTextRenderEventArgs(e.Graphics, e.Item, e.Text, rectangle, ThemeManager.Instance.ActiveTheme.LeftSpineHeaderFontLight, e.TextFont, e.TextFormat);
			base.OnRenderItemText(toolStripItemTextRenderEventArg);
			base.OnRenderItemText(e);
			return;
		}

		/// <summary>
		/// Left empty so that nothing is painted behind the items.
		/// </summary>
		protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
		{
			return;
		}
	}
}
