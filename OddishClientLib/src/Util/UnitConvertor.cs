using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace OddishClientLib.Util
{
    public static class UnitConvertor
    {
        /// <summary>
        /// Maps device pixels (pixelX, pixelY) to device-independent units (unitX, unitY). At 150%
        /// scaling, 300 gives 200. Before the visual is shown, a temporary HwndSource supplies the
        /// scale.
        /// </summary>
        public static void ConvertPixelToDeviceIndependentUnits(Visual visual, double pixelX, double pixelY, out double unitX, out double unitY)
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

            unitX = matrix.M11 * pixelX;
            unitY = matrix.M22 * pixelY;
        }
    }
}
