/*
 * Declares absolute or adaptive cursor modes, and a contract that turns a face rectangle or face
 * position ratios into screen coordinates.
 */
using System.Windows;

namespace OpenSesameApp.MovementCalculators
{
    [System.Serializable]
    public enum CursorControlModes
    {
        Absolute, Adaptive
    }

    interface CursorMovementCalculator
    {
        void calculate(Rect objectRect, out double newMouseX, out double newMouseY, bool onlyRatio);

        void translateRelativeObjectPositionToScreen(double faceLocXRatio, double faceLocYRatio, out double newScreenX, out double newScreenY);

        double getFaceLocXRatio();

        double getFaceLocYRatio();
    }
}
