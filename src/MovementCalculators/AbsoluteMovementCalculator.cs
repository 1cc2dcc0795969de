/*
 * Maps face-position ratios linearly onto one display-sized span of the screen whose left edge is
 * currentLeft. In Discrete multi-display mode, when the mapped X leaves the display that held the
 * previous cursor X, the span jumps to the left edge of the newly reached display.
 */
using System.Drawing;
using System.Windows;

using OpenSesameApp.Displays;

namespace OpenSesameApp.MovementCalculators
{
    class AbsoluteMovementCalculator : BaseMovementCalculator
    {
        /// <summary>
        /// Screen X offset added to every mapped position; it starts at 0 and only changes in
        /// Discrete mode when a display is crossed.
        /// </summary>
        private int currentLeft;

        public AbsoluteMovementCalculator(int screenWidth, int screenHeight)
            : base(screenWidth, screenHeight)
        {
            currentLeft = 0;
        }

        public override void translateRelativeObjectPositionToScreen(double faceLocXRatio, double faceLocYRatio, out double newScreenX, out double newScreenY)
        {
            Rectangle before = DisplayManager.Instance.getBoundsForAbsolute(lastMouseX);
            
            // Example: ratio 0.5, width 1920 and currentLeft 0 give X 960; ratios outside 0..1
            // land beyond the current span.
            newScreenX = faceLocXRatio * screenResolutionWidth + currentLeft;
            newScreenY = faceLocYRatio * screenResolutionHeight;

            Rectangle after = DisplayManager.Instance.getBoundsForAbsolute(newScreenX);

            if (Properties.Settings.Default.MultipleDisplaySupport == MultipleDisplaySupport.Discrete)
            {
                if (newScreenX > before.Right && before != after)
                {
                    currentLeft = DisplayManager.Instance.getBoundsForAbsolute(newScreenX).Left;
                    // newScreenX should be unchanged
                }
                else if (newScreenX < before.Left && before != after)
                {
                    currentLeft = DisplayManager.Instance.getBoundsForAbsolute(newScreenX).Left;
                    // newScreenX should be unchanged
                }
            }
        }
    }
}
