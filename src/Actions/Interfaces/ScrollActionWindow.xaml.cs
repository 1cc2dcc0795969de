/*
 * A borderless, transparent overlay that shows up and down scroll arrows and an exit control
 * around a screen point. setPoint places the canvas and dims every control to 0.2; startScroll,
 * stopScroll and showExit fade single controls between that level and full opacity. Show and Hide
 * fade the whole canvas in and out.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using OpenSesameApp.Utils;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace OpenSesameApp.Actions.Interfaces
{
    /// <summary>
    /// Interaction logic for ScrollActionWindow.xaml
    /// </summary>
    public partial class ScrollActionWindow : Window
    {
        public ScrollActionWindow()
        {
            InitializeComponent();
            // WPF requires WindowStyle None whenever AllowsTransparency is true, so this is set
            // first, before the window is shown.
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
        }

        public void setPoint(double x, double y)
        {
            // Centres the canvas on (x, y) and clamps it inside the DPI-adjusted screen; for a
            // 200-wide canvas at x = 50, left is 50 - 100 = -50, clamped to 0.
            var left = MathUtils.clamp(x - rootCanvas.Width / 2, 0, SystemHelpers.fixDpiX((int) FrameworkUtils.getScreenSize().Width) - rootCanvas.Width);
            var top = MathUtils.clamp(y - rootCanvas.Height / 2, 0, SystemHelpers.fixDpiY((int) FrameworkUtils.getScreenSize().Height) - rootCanvas.Height);

            Canvas.SetLeft(rootCanvas, left);
            Canvas.SetTop(rootCanvas, top);

            AnimationUtils.animateOpacity(upArrow, 0.2);
            AnimationUtils.animateOpacity(downArrow, 0.2);
            AnimationUtils.animateOpacity(exitButton, 0.2);
            AnimationUtils.animateOpacity(exitLine, 0.2);

            // When the canvas would cross the right screen edge, the exit button, border and
            // connecting line move to the left side.
            if (x + rootCanvas.Width > SystemHelpers.fixDpiX((int) FrameworkUtils.getScreenSize().Width))
            {
                exitButton.HorizontalAlignment = HorizontalAlignment.Left;
                pbBorder.HorizontalAlignment = HorizontalAlignment.Left;
                exitLine.X2 = 65;
                exitLine.X1 = 49;
            }
            else
            {
                exitButton.HorizontalAlignment = HorizontalAlignment.Right;
                pbBorder.HorizontalAlignment = HorizontalAlignment.Right;
                exitLine.X1 = 135;
                exitLine.X2 = 151;
            }
        }

        /// <summary>
        /// Because these are declared with new, calls made through a Window reference skip the
        /// fades.
        /// </summary>
        public new void Show()
        {
            rootCanvas.Opacity = 0;
            base.Show();
            AnimationUtils.animateOpacity(rootCanvas, 1.0, 300);
        }

        public new void Hide()
        {
            // The real hide waits for the 300 ms fade to finish, so the fade stays visible.
            AnimationUtils.animateOpacity(rootCanvas, 0, 300, 0, () => { base.Hide(); });
        }

        public void startScroll(bool up)
        {
            AnimationUtils.animateOpacity(up ? upArrow : downArrow, 1.0, 300);
        }

        public void stopScroll(bool up)
        {
            AnimationUtils.animateOpacity(up ? upArrow : downArrow, 0.2, 300);
        }

        public void showExit(bool show)
        {
            AnimationUtils.animateOpacity(exitButton, show ? 1.0 : 0.2, 300);
            AnimationUtils.animateOpacity(exitLine, show ? 1.0 : 0.2, 300);
        }

        public void setExitProgress(double v)
        {
            exitProgressBar.Progress = v;
        }
    }
}
