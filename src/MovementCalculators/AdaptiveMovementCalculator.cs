/*
 * Maps face ratios into a movable control rectangle rather than the whole screen, and slides that
 * rectangle toward an edge while the ratio is outside 0..1, so the cursor keeps travelling while
 * the head is held past the tracking area's edge. The rectangle's size is the screen size times
 * screenRatio; updateScreenRatio stores the ratio and re-runs setMovementRange, which resizes the
 * rectangle and recenters it when not tracking. Display crossings are found by comparing the
 * display bounds for the previous cursor X and the new X, and small overshoots past a display edge
 * are snapped back.
 */
using System.Windows;
using OpenSesameApp.Properties;

using System;
using System.Drawing;
using OpenSesameApp.Displays;

namespace OpenSesameApp.MovementCalculators
{
    class AdaptiveMovementCalculator : BaseMovementCalculator
    {
        private const double movementToScreenRatio = 60; // the ration of the mouse to screen movement. higher value = more screen movement each face movement

        private Rect controlRegionRect;

        /// <summary>
        /// Scale of the control rectangle relative to the screen resolution; 1 makes the rectangle
        /// exactly screen-sized.
        /// </summary>
        private float screenRatio = 1;


        public AdaptiveMovementCalculator(int screenWidth, int screenHeight) : base(screenWidth, screenHeight)
        {
            // Starts as the full screen at the origin; setMovementRange later resizes and
            // repositions it.
            controlRegionRect = new Rect(0, 0, screenWidth, screenHeight);
        }

        public override void translateRelativeObjectPositionToScreen(double faceLocXRatio, double faceLocYRatio, out double newScreenX, out double newScreenY)
        {
            // Pixels the control rectangle moves per call while the face ratio is outside 0..1,
            // multiplied by the DPI scale below.
            int controlChangeSpeed = Properties.Settings.Default.adaptiveControlChangeSpeed;


            // Example: rectangle X 100, width 1000 and ratio 0.3 give X 400.
            newScreenX = controlRegionRect.X + (faceLocXRatio) * controlRegionRect.Width;
            newScreenY = controlRegionRect.Y + (faceLocYRatio) * controlRegionRect.Height;

            Rectangle beforeTransitionRect = DisplayManager.Instance.getBoundsForAbsolute(lastMouseX);


            double comfortZoneBuffer = 0.2; // how much user should be able to cross the screen without code making the cursor bounce back.

            // An overshoot past the previous display's right edge by less than 20% of the control
            // width is pulled back 2 px inside that edge, so a small head movement does not reach
            // the next display; the left check below does the same on the other side.
            if (newScreenX > beforeTransitionRect.Right && newScreenX < beforeTransitionRect.Right + comfortZoneBuffer * controlRegionRect.Width)
            {
                newScreenX = beforeTransitionRect.Right - 2;
            }

            if (newScreenX < beforeTransitionRect.Left && newScreenX > beforeTransitionRect.Left - comfortZoneBuffer * controlRegionRect.Width)
            {
                newScreenX = beforeTransitionRect.Left;
            }


            // calculate center and new rect
            Rectangle afterTransitionRect = DisplayManager.Instance.getBoundsForAbsolute(newScreenX);

            // Counts as a crossing only when X is outside the previous display and the lookup
            // returns different bounds for the new X.
            bool didCrossScreen = ((newScreenX > beforeTransitionRect.Right || newScreenX < beforeTransitionRect.Left) && beforeTransitionRect != afterTransitionRect);


            // Ratios below 0 or above 1 mean the face is past the tracking area's edge; only then
            // does the rectangle move horizontally.
            if (faceLocXRatio < 0)
            {
                // In Multiple mode a crossing aligns the rectangle's right edge to the new
                // display's right edge; otherwise the rectangle slides left by the speed but never
                // past the previous display's left edge.
                if (Settings.Default.MultipleDisplaySupport == MultipleDisplaySupport.Multiple && didCrossScreen)
                {
                    // treat the second screen as a boot, we wont do anything special.
                    controlRegionRect.X = afterTransitionRect.Right - controlRegionRect.Width* SystemHelpers.getDpiXScale();

                }
                else
                {

                    controlRegionRect.X = Math.Max(beforeTransitionRect.Left, controlRegionRect.X - controlChangeSpeed * SystemHelpers.getDpiXScale());
                }
           }
            else if (faceLocXRatio > 1)
            {
                if (Settings.Default.MultipleDisplaySupport == MultipleDisplaySupport.Multiple && didCrossScreen)
                {
                    controlRegionRect.X = afterTransitionRect.Left;
                    
                }
                else
                {
                    // Slides right, but stops where the rectangle's right edge meets the previous
                    // display's right edge.
                    controlRegionRect.X = Math.Min(beforeTransitionRect.Right - controlRegionRect.Width, controlRegionRect.X + controlChangeSpeed* SystemHelpers.getDpiXScale());

                }
            }

            // Vertical sliding is clamped to the display that holds the new X.
            if (faceLocYRatio < 0)
            {
                // dont check for screen crossed, since there are not multiple y screens (existing laws of physics)
                controlRegionRect.Y = Math.Max(afterTransitionRect.Top, controlRegionRect.Y - controlChangeSpeed * SystemHelpers.getDpiYScale());
            }
            else if (faceLocYRatio > 1)
            {
                controlRegionRect.Y = Math.Min(afterTransitionRect.Bottom - controlRegionRect.Height, controlRegionRect.Y + controlChangeSpeed * SystemHelpers.getDpiYScale());
            }

            // After a crossing, Y is pulled into the new display's vertical bounds, with the top
            // bound applied last.
            if (didCrossScreen)
            {
                controlRegionRect.Y = Math.Min(controlRegionRect.Y, afterTransitionRect.Bottom - controlRegionRect.Height * SystemHelpers.getDpiYScale());
                controlRegionRect.Y = Math.Max(controlRegionRect.Y, afterTransitionRect.Top);
            }
        }

        public Rect getControlRegion()
        {
            return controlRegionRect;
        }

        public override void setMovementRange(Rect movementRect, Rect objectRect, bool isTracking)
        {
            base.setMovementRange(movementRect, objectRect, isTracking);

            // Rect is a struct, so this holds the old size for keeping the centre fixed below.
            Rect oldControlRect = controlRegionRect;
            controlRegionRect.Width = screenResolutionWidth * screenRatio;
            controlRegionRect.Height = screenResolutionHeight * screenRatio;

            if (!isTracking)
            {
                // re-center the rectangle
                controlRegionRect.X = (screenResolutionWidth - controlRegionRect.Width) / 2;
                controlRegionRect.Y = (screenResolutionHeight - controlRegionRect.Height) / 2;
            }
            else
            {
                // Shifting by half the size change keeps the centre in place; example: width 1000
                // to 800 moves X right by 100.
                controlRegionRect.X -= (controlRegionRect.Width - oldControlRect.Width) / 2;
                controlRegionRect.Y -= (controlRegionRect.Height - oldControlRect.Height) / 2;
            }

        }

        public void updateScreenRatio(float ratio)
        {
            screenRatio = ratio;
            // Reapplies the stored movement range with tracking set to true, so the resized
            // rectangle stays centred where it was.
            setMovementRange(movementRange, new Rect(), true);
        }
    }
}
