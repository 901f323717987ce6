/*
 * Two parallel enums, one per axis, each with a resize range at both edges plus Middle and
 * Outside.
 */
namespace OddishClientLib.Util
{
    public enum HorizontalPosition
    {
        LeftResizeRange,
        RightResizeRange,
        Middle,
        Outside
    }

    public enum VerticalPosition
    {
        TopResizeRange,
        BottomResizeRange,
        Middle,
        Outside
    }
}
