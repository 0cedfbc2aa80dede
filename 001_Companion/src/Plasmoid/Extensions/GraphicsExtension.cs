using System.Drawing;
using System.Drawing.Drawing2D;

namespace Plasmoid.Extensions
{
    /// <summary>
    /// Draws and fills rectangles whose selected corners are rounded with the given radius.
    /// </summary>
    public static class GraphicsExtension
    {
        public static void FillRoundedRectangle(this Graphics graphics, Brush brush, Rectangle rectangle, int radius)
        {
            graphics.FillRoundedRectangle(brush, rectangle, radius, RectangleEdgeFilter.All);
        }

        public static void FillRoundedRectangle(this Graphics graphics, Brush brush, Rectangle rectangle, int radius, RectangleEdgeFilter filter)
        {
            SmoothingMode mode = graphics.SmoothingMode;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            using (GraphicsPath path = GenerateRoundedRectangle(rectangle, radius, filter))
                graphics.FillPath(brush, path);
            graphics.SmoothingMode = mode;
        }

        public static void DrawRoundedRectangle(this Graphics graphics, Pen pen, Rectangle rectangle, int radius)
        {
            graphics.DrawRoundedRectangle(pen, rectangle, radius, RectangleEdgeFilter.All);
        }

        public static void DrawRoundedRectangle(this Graphics graphics, Pen pen, Rectangle rectangle, int radius, RectangleEdgeFilter filter)
        {
            SmoothingMode mode = graphics.SmoothingMode;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            using (GraphicsPath path = GenerateRoundedRectangle(rectangle, radius, filter))
                graphics.DrawPath(pen, path);
            graphics.SmoothingMode = mode;
        }

        /// <summary>
        /// The outline, clockwise from the top left corner: an arc of diameter 2 * radius at each selected corner,
        /// a square corner elsewhere.
        /// </summary>
        private static GraphicsPath GenerateRoundedRectangle(Rectangle rectangle, int radius, RectangleEdgeFilter filter)
        {
            GraphicsPath path = new GraphicsPath();
            int diameter = radius * 2;
            if (radius <= 0 || filter == RectangleEdgeFilter.None || diameter > rectangle.Width || diameter > rectangle.Height)
            {
                path.AddRectangle(rectangle);
                return path;
            }

            if ((filter & RectangleEdgeFilter.TopLeft) != 0)
                path.AddArc(rectangle.Left, rectangle.Top, diameter, diameter, 180, 90);
            else
                path.AddLine(rectangle.Left, rectangle.Top, rectangle.Left, rectangle.Top);

            if ((filter & RectangleEdgeFilter.TopRight) != 0)
                path.AddArc(rectangle.Right - diameter, rectangle.Top, diameter, diameter, 270, 90);
            else
                path.AddLine(rectangle.Right, rectangle.Top, rectangle.Right, rectangle.Top);

            if ((filter & RectangleEdgeFilter.BottomRight) != 0)
                path.AddArc(rectangle.Right - diameter, rectangle.Bottom - diameter, diameter, diameter, 0, 90);
            else
                path.AddLine(rectangle.Right, rectangle.Bottom, rectangle.Right, rectangle.Bottom);

            if ((filter & RectangleEdgeFilter.BottomLeft) != 0)
                path.AddArc(rectangle.Left, rectangle.Bottom - diameter, diameter, diameter, 90, 90);
            else
                path.AddLine(rectangle.Left, rectangle.Bottom, rectangle.Left, rectangle.Bottom);

            path.CloseFigure();
            return path;
        }
    }
}
