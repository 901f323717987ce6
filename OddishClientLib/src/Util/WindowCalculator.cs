/*
 * Sorts a mouse position relative to a window into left, right, middle or outside horizontally,
 * and likewise vertically, using the thickness edges as resize bands. With width 100 and side
 * thickness 5, x=3 is Left, x=97 is Right, x=50 is Middle and x=-10 is Outside.
 */
using System;
using System.Windows;

namespace OddishClientLib.Util
{
    public static class WindowCalculator
    {
        public static void CalculateMousePosition(double x, double y, double width, double height, Thickness thickness, 
            out HorizontalPosition horizontalPosition, out VerticalPosition verticalPosition)
        {
            // Math.Abs makes a point just left of the edge, such as x=-3, count as the left band
            // too.
            if (Math.Abs(x) <= thickness.Left)
            {
                // Left is tested before right, so in a window narrower than both bands a point in
                // both is classed Left.
                horizontalPosition = HorizontalPosition.LeftResizeRange;
            }
            else if (Math.Abs(width - x) <= thickness.Right)
            {
                horizontalPosition = HorizontalPosition.RightResizeRange;
            }
            else if (thickness.Left < x && x < width - thickness.Right)
            {
                horizontalPosition = HorizontalPosition.Middle;
            }
            else
            {
                horizontalPosition = HorizontalPosition.Outside;
            }

            if (Math.Abs(y) <= thickness.Top)
            {
                verticalPosition = VerticalPosition.TopResizeRange;
            }
            else if (Math.Abs(height - y) <= thickness.Bottom)
            {
                verticalPosition = VerticalPosition.BottomResizeRange;
            }
            else if (thickness.Top < y && y < height - thickness.Bottom)
            {
                verticalPosition = VerticalPosition.Middle;
            }
            else
            {
                verticalPosition = VerticalPosition.Outside;
            }
        }
    }
}
