using System.Windows;

namespace OpenSesameApp.MovementCalculators
{
    /// <summary>
    /// Steers within the open action selection menu: the face ratios map onto the menu's
    /// rectangle (screen pixels), so the whole movement range covers the menu and the pointer
    /// stays on it.
    /// </summary>
    class ASMMovementCalculator : BaseMovementCalculator
    {
        private Rect asmRect;

        public ASMMovementCalculator(int screenWidth, int screenHeight)
            : base(screenWidth, screenHeight)
        {
        }

        /// <summary>
        /// Set when the menu opens. The first position in it is taken as is, not smoothed from
        /// where the last menu was.
        /// </summary>
        public void setASMRect(double x, double y, double width, double height)
        {
            asmRect = new Rect(x, y, width, height);
            lastMouseX = double.NaN;
            lastMouseY = double.NaN;
        }

        public override void translateRelativeObjectPositionToScreen(double faceLocXRatio, double faceLocYRatio, out double newScreenX, out double newScreenY)
        {
            newScreenX = asmRect.X + MathUtils.clamp(faceLocXRatio, 0, 1) * asmRect.Width;
            newScreenY = asmRect.Y + MathUtils.clamp(faceLocYRatio, 0, 1) * asmRect.Height;
        }
    }
}
