/*
 * Turns head position into mouse-wheel scrolling at a fixed point, and ends the session when the
 * face is held toward one side. startAction records the point, picks the exit side and shows the
 * arrow window; updateAction is then fed face ratios, scrolls up or down outside a dead zone, and
 * starts or cancels the exit countdown. A 50 ms timer on a pool thread advances that countdown,
 * and at 2000 ms it hides the window and sets closeOnNextUpdate, which the next updateAction call
 * turns into IsInMidAction = false. Window changes are posted to the main thread because of these
 * two threads.
 */
using System;
using System.Linq;
using System.Windows;
using OpenSesameApp.Actions.Interfaces;
using OpenSesameApp.Analytica;
using OpenSesameApp.Utils;

namespace OpenSesameApp.Actions.SesameActions
{
    public class ScrollAction : SesameActionBase
    {
        /// <summary>
        /// Time in milliseconds the face must stay in the exit zone before the session ends; 2000 /
        /// 50 gives 40 ticks.
        /// </summary>
        private double exitTimerInterval = 2000d;
        /// <summary>
        /// Both the timer period and the amount added to exitTimerCurrent on each tick.
        /// </summary>
        private double exitTimerUpdateInterval = 50d;

        /// <summary>
        /// Unscaled start point; the wheel is sent here on every scroll, wherever the pointer is.
        /// </summary>
        private double referenceX;
        private double referenceY;
        private ScrollActionWindow scrollInterface;

        private bool exitOnRight;
        /// <summary>
        /// -1, 0 or +1 for the arrow currently highlighted, so the window is touched only when the
        /// sign changes.
        /// </summary>
        private int scrollDirection;
        private bool exiting;
        /// <summary>
        /// Set by the timer thread and consumed by the next updateAction, which ends the action on
        /// its own thread.
        /// </summary>
        private bool closeOnNextUpdate;
        private double exitTimerCurrent;
        private System.Timers.Timer exitTimer;

        public ScrollAction() : base("Scroll", FLAG_MULTISTEP | FLAG_DISABLE_TIMER | FLAG_UPDATABLE | FLAG_DISABLES_POINTER_MOVEMENT)
        {
            scrollDirection = 0;

            // Created disabled; it is enabled only once the face enters the exit zone.
            exitTimer = new System.Timers.Timer(exitTimerUpdateInterval);
            exitTimer.Elapsed += OnExitTimerTick; // Add the event handler.
            exitTimer.AutoReset = true;
            exitTimer.Enabled = false; // Whether run tick event

            closeOnNextUpdate = false;
        }

        public override void startAction(double x, double y)
        {
            IsInMidAction = true;

            Analytics.Instance.TrackAsync(AnalyticEvents.ScrollSelected, null);
            referenceX = x;
            referenceY = y;
            int scaledX = SystemHelpers.fixDpiX((int)x);
            int scaledY = SystemHelpers.fixDpiY((int)y);

            // The exit is a right turn only if 200 scaled pixels fit right of the point; at x 1800
            // on a 1920-wide screen, 2000 > 1920, so the exit is a left turn.
            exitOnRight = scaledX + 200 <= SystemHelpers.fixDpiX((int)FrameworkUtils.getScreenSize().Width);

            // One window serves every scroll session; it is only hidden between them.
            if (scrollInterface == null)
                scrollInterface = new ScrollActionWindow();
            // setPoint dims both arrows, so no direction is shown yet.
            scrollDirection = 0;
            scrollInterface.setPoint(scaledX, scaledY);
            scrollInterface.setExitProgress(0);
            scrollInterface.Show();
        }

        public override void updateAction(double mouseX, double mouseY, double faceRatioX, double faceRatioY)
        {
            // Close on next loop from exiting.
            if (closeOnNextUpdate)
            {
                // Ends the session one update after the countdown hid the window, and skips
                // scrolling for this frame.
                IsInMidAction = false;
                closeOnNextUpdate = false;
                return;
            }

            // Map from [0, 1] to -1, 1
            double faceLocXAdjusted = 2 * MathUtils.clamp(faceRatioX, 0, 1) - 1;
            // Y is negated so that looking up gives positive values; faceRatioY 0.1 gives +0.8.
            double faceLocYAdjusted = -(2 * MathUtils.clamp(faceRatioY, 0, 1) - 1);

            // The exit zone is the outer quarter of the range on the chosen side; faceRatioX 0.9
            // maps to 0.8 and is inside it on the right.
            if ((exitOnRight && faceLocXAdjusted > 0.75) || (!exitOnRight && faceLocXAdjusted < -0.75))
            {
                if (!exiting)
                {
                    // Starting only on entry keeps repeated updates inside the zone from
                    // restarting the countdown.
                    exiting = true;
                    // Both arrows are dimmed, so scrolling on afterwards highlights its arrow again.
                    scrollDirection = 0;
                    FrameworkUtils.runOnMainThread(() =>
                    {
                        scrollInterface.stopScroll(false);
                        scrollInterface.stopScroll(true);
                        scrollInterface.showExit(true);
                        exitTimer.Enabled = true;
                    });
                }
            }
            else
            {
                if (exiting)
                {
                    exiting = false;
                    // Leaving the zone cancels the countdown and clears its bar, so re-entering
                    // starts again from zero.
                    exitTimer.Enabled = false;
                    FrameworkUtils.runOnMainThread(() => {
                        exitTimerCurrent = 0;
                        scrollInterface.setExitProgress(0);
                        scrollInterface.showExit(false);
                    });
                }

                double absYDiff = Math.Abs(faceLocYAdjusted);
                // Values within 0.4 of center are a dead zone where nothing scrolls.
                if (absYDiff > 0.4)
                {
                    // Speed grows with the square root of the distance past the dead zone, signed
                    // by direction: 0.55 gives sqrt(0.25) = 0.5, and 1.0 gives 1.
                    double speed = Math.Sign(faceLocYAdjusted) * Math.Sqrt((absYDiff - 0.4) / 0.6);

                    if (Math.Abs(speed) > 0.01)
                    {
                        MouseController.Wheel((int)referenceX, (int)referenceY, speed);
                        if (scrollDirection != Math.Sign(faceLocYAdjusted))
                        {
                            scrollDirection = Math.Sign(faceLocYAdjusted);

                            bool up = scrollDirection > 0;
                            FrameworkUtils.runOnMainThread(() =>
                            {
                                // Dims the opposite arrow before lighting this one.
                                scrollInterface.stopScroll(!up);
                                scrollInterface.startScroll(up);
                            });
                        }
                    }
                }
                else if (scrollDirection != 0)
                {
                    // Back in the dead zone, both arrows are dimmed once and the direction is
                    // reset.
                    FrameworkUtils.runOnMainThread(() =>
                    {
                        scrollInterface.stopScroll(true);
                        scrollInterface.stopScroll(false);
                    });
                    scrollDirection = 0;
                }
            }
        }

        /// <summary>
        /// Synchronized locks on the instance, so overlapping Elapsed events from the pool never
        /// run this body at the same time.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private void OnExitTimerTick(Object source, System.Timers.ElapsedEventArgs e)
        {
            // Ticks already queued when the timer was disabled or the face left the zone are
            // ignored.
            if (!exitTimer.Enabled || !exiting)
                return;

            exitTimerCurrent += exitTimerUpdateInterval; // 50ms = 50
            if (exitTimerCurrent >= exitTimerInterval)
            {
                // IsInMidAction is cleared by updateAction, not on this thread.
                closeOnNextUpdate = true;
                FrameworkUtils.runOnMainThread(() =>
                {
                    scrollInterface.Hide();
                    scrollInterface.setExitProgress(0);
                });
                exitTimer.Enabled = false;
                exitTimerCurrent = 0;
                return;
            }
            else
            {
                // Fraction from 0 to 1. For example, 1000 ms gives 0.5. The bar is a UI element,
                // so the value is set on the main thread.
                double progress = exitTimerCurrent / exitTimerInterval;
                FrameworkUtils.runOnMainThread(() => scrollInterface.setExitProgress(progress));
            }
        }

        public override void clearAction()
        {
            IsInMidAction = false;
            exitTimer.Enabled = false; // No need to wait for timer.
            // The window is hidden, not closed, so startAction can reuse it.
            scrollInterface.Hide();
        }
    }
}
