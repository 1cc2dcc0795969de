using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using OpenSesameApp.ActionSelectionMenu;
using OpenSesameApp.Displays;
using OpenSesameApp.MovementCalculators;

namespace OpenSesameApp
{
    /// <summary>
    /// The overlay shown while tracking: a transparent, click-through window over all displays
    /// holding the dwell ring around the cursor, the adaptive control region, a small camera
    /// preview and the action selection menu. Positions arrive in screen pixels and are drawn in
    /// window units (DPI-scaled, relative to the top-left of the displays).
    /// </summary>
    public partial class CursorInterfaceWindow : Window
    {
        private const int WS_EX_TRANSPARENT = 0x20;

        // Menu items are centred on the rim of the menu background, so half an item (80 / 2)
        // reaches past it.
        private const double menuItemOverhang = 40;

        // The menu's rectangle in screen pixels, read by the menu movement calculator.
        public int asmPositionX;
        public int asmPositionY;
        public int asmWidth;
        public int asmHeight;

        private readonly Action<string> onActionSelected;
        private readonly Action onCanceled;

        public CursorInterfaceWindow(double clickTime, Action<string> onActionSelected, Action onCanceled)
        {
            InitializeComponent();

            // clickTime is not kept: the dwell ring receives its progress as a ratio.
            this.onActionSelected = onActionSelected;
            this.onCanceled = onCanceled;

            DisplayManager displayManager = DisplayManager.Instance;
            Left = displayManager.MinX / SystemHelpers.getDpiXScale();
            Top = displayManager.MinY / SystemHelpers.getDpiYScale();
            Width = displayManager.FullWidth / SystemHelpers.getDpiXScale();
            Height = displayManager.FullHeight / SystemHelpers.getDpiYScale();

            // The preview sits in the top-right corner of the primary screen.
            System.Drawing.Rectangle primary = displayManager.PrimaryScreen.Bounds;
            Canvas.SetLeft(feedbackGrid, toWindowX(primary.Right) - feedbackGrid.Width - 10);
            Canvas.SetTop(feedbackGrid, toWindowY(primary.Top) + 10);

            actionSelectionMenu.ActionSelectionMenuApprovedEvent += (action) =>
            {
                actionSelectionMenu.hideMenu();
                cursorRing.Visibility = Visibility.Visible;
                this.onActionSelected(action);
            };
            actionSelectionMenu.ActionSelectionMenuCanceledEvent += () =>
            {
                actionSelectionMenu.hideMenu();
                cursorRing.Visibility = Visibility.Visible;
                this.onCanceled();
            };
        }

        /// <summary>
        /// Makes the window click-through: mouse input goes to the windows below it (the window is
        /// already layered, as AllowsTransparency makes it).
        /// </summary>
        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            int exStyle = SystemHelpers.GetWindowLong(hwnd, SystemHelpers.GWL_EXSTYLE);
            SystemHelpers.SetWindowLong(hwnd, SystemHelpers.GWL_EXSTYLE, exStyle | WS_EX_TRANSPARENT);
        }

        public ActionSelectionMenuControl getASM()
        {
            return actionSelectionMenu;
        }

        public bool isActionSelectionMenuOpen()
        {
            return actionSelectionMenu.IsOpen;
        }

        /// <summary>
        /// Opens the menu around the dwell point (screen pixels). The menu is moved inwards when
        /// it would cross the edge of the display holding the point; the cross still marks the
        /// point itself.
        /// </summary>
        public void showASM(int x, int y)
        {
            System.Drawing.Rectangle screen = DisplayManager.Instance.getBoundsForAbsolute(x);
            double radius = actionSelectionMenu.asmBackground.Width / 2;
            double reach = radius + menuItemOverhang;

            double pointX = toWindowX(x);
            double pointY = toWindowY(y);
            double centerX = MathUtils.clamp(pointX, toWindowX(screen.Left) + reach, toWindowX(screen.Right) - reach);
            double centerY = MathUtils.clamp(pointY, toWindowY(screen.Top) + reach, toWindowY(screen.Bottom) - reach);

            cursorRing.Visibility = Visibility.Hidden;
            actionSelectionMenu.showMenu((int)pointX, (int)pointY, (int)centerX, (int)centerY);

            asmPositionX = (int)toScreenX(centerX - radius);
            asmPositionY = (int)toScreenY(centerY - radius);
            asmWidth = (int)(2 * radius * SystemHelpers.getDpiXScale());
            asmHeight = (int)(2 * radius * SystemHelpers.getDpiYScale());
        }

        public void updateMousePosition(double x, double y)
        {
            double windowX = toWindowX(x);
            double windowY = toWindowY(y);

            Canvas.SetLeft(cursorRing, windowX - cursorRing.Width / 2);
            Canvas.SetTop(cursorRing, windowY - cursorRing.Height / 2);

            actionSelectionMenu.updateMousePosition(windowX, windowY);
        }

        public void updateClickProgress(double progress)
        {
            clickProgressBar.Progress = progress;
        }

        public void setProgressColor(System.Drawing.Color color)
        {
            clickProgressBar.setProgressColor(Color.FromArgb(color.A, color.R, color.G, color.B));
        }

        /// <summary>
        /// Outlines the adaptive control region (screen pixels); hidden in absolute mode, where
        /// the region plays no part.
        /// </summary>
        public void updateControlRegionRect(Rect region)
        {
            if ((CursorControlModes)Properties.Settings.Default.cursorControlMode != CursorControlModes.Adaptive)
            {
                controlRegion.Visibility = Visibility.Hidden;
                return;
            }

            controlRegion.Visibility = Visibility.Visible;
            Canvas.SetLeft(controlRegion, toWindowX(region.X));
            Canvas.SetTop(controlRegion, toWindowY(region.Y));
            controlRegion.Width = region.Width / SystemHelpers.getDpiXScale();
            controlRegion.Height = region.Height / SystemHelpers.getDpiYScale();
        }

        /// <summary>
        /// Shows the camera frame with the tracked rectangle, given in the frame's pixels.
        /// </summary>
        public void updateVisualFeedback(BitmapSource frame, Rect faceInCamera)
        {
            imgFeedback.Source = frame;

            double scale = feedbackGrid.Width / frame.PixelWidth;
            feedbackGrid.Height = frame.PixelHeight * scale;

            Canvas.SetLeft(feedbackFaceRect, faceInCamera.X * scale);
            Canvas.SetTop(feedbackFaceRect, faceInCamera.Y * scale);
            feedbackFaceRect.Width = faceInCamera.Width * scale;
            feedbackFaceRect.Height = faceInCamera.Height * scale;
        }

        /// <summary>
        /// Shows the drag indicator in the cursor ring (true while a drag waits for its press).
        /// </summary>
        public void setDragging(bool dragging)
        {
            dragIndicator.Visibility = dragging ? Visibility.Visible : Visibility.Hidden;
        }

        private double toWindowX(double screenX)
        {
            return (screenX - DisplayManager.Instance.MinX) / SystemHelpers.getDpiXScale();
        }

        private double toWindowY(double screenY)
        {
            return (screenY - DisplayManager.Instance.MinY) / SystemHelpers.getDpiYScale();
        }

        private double toScreenX(double windowX)
        {
            return windowX * SystemHelpers.getDpiXScale() + DisplayManager.Instance.MinX;
        }

        private double toScreenY(double windowY)
        {
            return windowY * SystemHelpers.getDpiYScale() + DisplayManager.Instance.MinY;
        }
    }
}
