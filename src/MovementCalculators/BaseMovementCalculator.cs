using System;
using OpenSesameApp.Displays;
using OpenSesameApp.Properties;
using System.Windows;

namespace OpenSesameApp.MovementCalculators
{
    abstract class BaseMovementCalculator : CursorMovementCalculator
    {

        private const double CursorAgingFactor = 0.5;
        protected int screenResolutionWidth;
        protected int screenResolutionHeight;

        protected Rect movementRange; // x, y is the top left corner    , width and height are the dimentions


        private double lastFaceXRatio; // the current ratio for the faceLocation compared to the padding
        private double lastFaceYRatio; // the current ratio for the faceLocation compared to the padding

        protected double lastMouseX = Double.NaN;
        protected double lastMouseY = Double.NaN;
        public BaseMovementCalculator(int screenWidth, int screenHeight)
        {
            screenResolutionWidth = screenWidth;
            screenResolutionHeight = screenHeight;
        }

        /// <summary>
        /// A ratio is 0 when the object is at the range's left or top edge, and 1 when its far edge
        /// reaches the range's far edge. Example: range X 100, width 300, object width 100 gives a
        /// span of 200, so object X 200 gives 0.5. A zero span gives infinity or NaN, not an
        /// exception.
        /// </summary>
        public void calculate(Rect objectRect, out double newMouseX, out double newMouseY, bool onlyRatio)
        {

            if (screenResolutionWidth == 0 || screenResolutionHeight == 0)
            {
                throw new InvalidOperationException("Screen resolution has not been set");
            }

            //Our pad tracking area
            double movementWidth = movementRange.Width - objectRect.Width;
            double movementHeight = movementRange.Height - objectRect.Height;

            //ratios of the head in our pad tracking area
            double faceLocXRatio = (objectRect.X - movementRange.X) / movementWidth;
            double faceLocYRatio = (objectRect.Y - movementRange.Y) / movementHeight;

            lastFaceXRatio = faceLocXRatio;
            lastFaceYRatio = faceLocYRatio;

            // Only the ratios are updated here. The returned position is the last one, which is
            // NaN until a position has been calculated.
            if (onlyRatio)
            {
                //return the last state since calibration is in place
                newMouseX = lastMouseX;
                newMouseY = lastMouseY;
                return;
            }

            double newScreenX;
            double newScreenY;

            translateRelativeObjectPositionToScreen(faceLocXRatio, faceLocYRatio, out newScreenX, out newScreenY);


            // The first position is taken as is, because smoothing with NaN would keep every later
            // position NaN.
            if (double.IsNaN(lastMouseX) || double.IsNaN(lastMouseY))
            {
                //this is the first time the mouse loc was set
                newMouseX = newScreenX;
                newMouseY = newScreenY;
            }
            else//averaging the mouse position to make it smoother
            {
                // A factor of 0.5 moves halfway to the target each frame. Example: last 100 and
                // target 300 give 200.
                newMouseX = lastMouseX * CursorAgingFactor + (1 - CursorAgingFactor) * newScreenX;
                newMouseY = lastMouseY * CursorAgingFactor + (1 - CursorAgingFactor) * newScreenY;
            }
            

            // In Discrete mode, the position is kept within 0 to width-1 and 0 to height-1.
            if (Settings.Default.MultipleDisplaySupport == MultipleDisplaySupport.Discrete)
            {
                newMouseX = newMouseX < 0 ? 0 : newMouseX;
                newMouseY = newMouseY < 0 ? 0 : newMouseY;
                newMouseX = newMouseX >= screenResolutionWidth ? screenResolutionWidth-1 : newMouseX;
                newMouseY = newMouseY >= screenResolutionHeight ? screenResolutionHeight - 1: newMouseY;
            }
            else
            {
                var maxX = DisplayManager.Instance.MaxX;

                //no limitations at this stage of multiple display support...
            }

            // The stored value is the clamped one, so smoothing starts from the on-screen
            // position.
            lastMouseX = newMouseX;
            lastMouseY = newMouseY;
        }

        public abstract void translateRelativeObjectPositionToScreen(double faceLocXRatio, double faceLocYRatio, out double newScreenX, out double newScreenY);

        public virtual void setMovementRange(Rect movementRect, Rect objectRect, bool isTracking)
        {
            movementRange = movementRect;
        }

        public double getFaceLocXRatio()
        {
            return lastFaceXRatio;
        }

        public double getFaceLocYRatio()
        {
            return lastFaceYRatio;
        }
    }
}
