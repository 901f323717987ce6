using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace OddishClientLib.Util
{
    public static class UnitConvertor
    {
        /// <summary>
        /// Despite the names, this maps device pixels (unitX, unitY) to device-independent units
        /// (pixelX, pixelY). At 150% scaling, 300 gives 200. Before the visual is shown, a
        /// temporary HwndSource supplies the scale.
        /// </summary>
        public static void ConvertPixelToDeviceIndependentUnits(Visual visual, double unitX, double unitY, out double pixelX, out double pixelY)
        {
            PresentationSource source = PresentationSource.FromVisual(visual);
            Matrix matrix;
            if (source != null)
            {
                matrix = source.CompositionTarget.TransformFromDevice;
            }
            else
            {
                using (var hwndSource = new HwndSource(new HwndSourceParameters()))
                    matrix = hwndSource.CompositionTarget.TransformFromDevice;
            }

            pixelX = matrix.M11 * unitX;
            pixelY = matrix.M22 * unitY;
        }
    }
}
