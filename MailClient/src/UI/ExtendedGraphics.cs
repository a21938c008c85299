/*
 * Builds rectangle outlines whose upper and lower corner pairs are rounded or square
 * independently, and draws or fills them. Each draw or fill call builds a path with
 * GetRoundedRect, paints it on the Graphics passed to the constructor, and disposes the path. A
 * path that GetRoundedRect returns to a caller belongs to that caller to dispose.
 */
using System;
using System.Drawing.Drawing2D;

namespace System.Drawing.Extended
{
    /// <summary>
    /// Rounded rectangles on a Graphics. The two flags say whether the upper and the lower
    /// corners are rounded; the others stay square.
    /// </summary>
    public class ExtendedGraphics
    {
        private readonly Graphics graphics;

        public ExtendedGraphics(Graphics graphics)
        {
            this.graphics = graphics;
        }

        public void DrawRoundRectangle(Pen pen, float x, float y, float width, float height, float radius)
        {
            DrawRoundRectangle(pen, x, y, width, height, radius, true, true);
        }

        public void DrawRoundRectangle(Pen pen, float x, float y, float width, float height, float radius, bool roundUpper, bool roundLower)
        {
            using (GraphicsPath path = GetRoundedRect(new RectangleF(x, y, width, height), radius, roundUpper, roundLower))
            {
                graphics.DrawPath(pen, path);
            }
        }

        public void FillRoundRectangle(Brush brush, float x, float y, float width, float height, float radius, bool roundUpper, bool roundLower)
        {
            using (GraphicsPath path = GetRoundedRect(new RectangleF(x, y, width, height), radius, roundUpper, roundLower))
            {
                graphics.FillPath(brush, path);
            }
        }

        public GraphicsPath GetRoundedRect(RectangleF bounds, float radius)
        {
            return GetRoundedRect(bounds, radius, true, true);
        }

        /// <summary>
        /// The outline of bounds with corners of the given radius, clockwise from the upper left.
        /// The radius is at most half the shorter side.
        /// </summary>
        public GraphicsPath GetRoundedRect(RectangleF bounds, float radius, bool roundUpper, bool roundLower)
        {
            // The diameter is capped by the shorter side: a radius of 10 on a 100 by 15 rectangle
            // gives min(20, 15) = 15, so the corners are drawn with radius 7.5.
            float diameter = Math.Min(2 * radius, Math.Min(bounds.Width, bounds.Height));
            GraphicsPath path = new GraphicsPath();

            // A zero or negative diameter falls back to straight edges, so a radius of 0 gives a
            // plain rectangle.
            if (roundUpper && diameter > 0)
            {
                // GDI+ angles run clockwise from the positive x axis, so 180 to 270 sweeps the
                // upper left corner from the left edge up to the top edge.
                path.AddArc(bounds.Left, bounds.Top, diameter, diameter, 180, 90);
                // The path joins this arc to the previous one with a straight line, which forms
                // the top edge; 270 to 360 turns down into the right edge.
                path.AddArc(bounds.Right - diameter, bounds.Top, diameter, diameter, 270, 90);
            }
            else
            {
                path.AddLine(bounds.Left, bounds.Top, bounds.Right, bounds.Top);
            }

            if (roundLower && diameter > 0)
            {
                // 0 to 90 turns from the right edge to the bottom edge; the right edge is the line
                // the path adds from the upper part's last point.
                path.AddArc(bounds.Right - diameter, bounds.Bottom - diameter, diameter, diameter, 0, 90);
                path.AddArc(bounds.Left, bounds.Bottom - diameter, diameter, diameter, 90, 90);
            }
            else
            {
                // Drawn right to left so the outline keeps going clockwise.
                path.AddLine(bounds.Right, bounds.Bottom, bounds.Left, bounds.Bottom);
            }

            // Closing adds the left edge back to the starting point.
            path.CloseFigure();
            return path;
        }
    }
}
