/*
 * Bit flags for rectangle corners; All combines the four, giving 15.
 */
namespace Plasmoid.Extensions
{
    public enum RectangleEdgeFilter
    {
        None = 0,
        TopLeft = 1,
        TopRight = 2,
        BottomLeft = 4,
        BottomRight = 8,
        All = TopLeft | TopRight | BottomLeft | BottomRight,
    }
}
