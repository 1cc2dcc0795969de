/*
 * Drives the calibration overlay window shown over the camera view: a central face frame sized
 * from width and height ratios, a marker placed at the tracked face, a progress bar, and
 * left/right and up/down measurement grids. Callers steer it through the public methods, which
 * convert capture-frame pixel coordinates into on-screen sizes using the elements' actual layout
 * dimensions. Visible changes go through the "fadeOut" and "fadeIn" storyboard resources, with
 * content swapped or elements hidden in Completed handlers. The center frame is recomputed when
 * the window source initializes and after every layout pass, so it follows window resizes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace OpenSesameApp
{
    /// <summary>
    /// Interaction logic for CalibrationWindow.xaml
    /// </summary>
    public partial class CalibrationWindow : Window
    {
        const bool FORCE_BACKDROP_IN_DEBUG = false;

        /// <summary>
        /// Fraction of centerFaceGrid's width and height that the face frame occupies; 0.6 leaves a
        /// 0.2 stripe on each side. The constructor overwrites these defaults.
        /// </summary>
        private double centerFaceWidthRatio = 0.6;
        private double centerFaceHeightRatio = 0.6;
        /// <summary>
        /// Camera frame size in pixels, used as the divisor when mapping capture coordinates onto
        /// canvas and grid sizes.
        /// </summary>
        private int captureWidth;
        private int captureHeight;
        /// <summary>
        /// Pixel gap between the stripes and the face border; the corner constant is the side
        /// length of the square clip at each border corner.
        /// </summary>
        private const int centerBorderMargin = 10;
        private const int centerBorderCornerMargin = 20;

        /// <summary>
        /// Written by showUpDownCalibration and read by updateUpDown, so the show call has to come
        /// before any update.
        /// </summary>
        private double upDownLeftMargin;

        /// <summary>
        /// Exit callback; when null the exit button is hidden and clicking does nothing.
        /// </summary>
        private Action requestedExit;

        public CalibrationWindow(int captureWidth, int captureHeight, double centerFaceWidthRatio, double centerFaceHeightRatio, Action requestedExit)
        {
            InitializeComponent();

            this.captureWidth = captureWidth;
            this.captureHeight = captureHeight;

            this.centerFaceWidthRatio = centerFaceWidthRatio;
            this.centerFaceHeightRatio = centerFaceHeightRatio;

            this.requestedExit = requestedExit;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The darkMode setting doubles as the overlay opacity; any nonzero value also makes
            // the backdrop transparent.
            if (Properties.Settings.Default.darkMode != 0)
            {
                darkModeOverlay.Opacity = Properties.Settings.Default.darkMode;
                gridBackdrop.Background = Brushes.Transparent;
            }

            // draw center focus frame
            setCenterFrame();

            // hide exit button when there's no callback
            btnExit.Visibility = requestedExit == null ? Visibility.Hidden : Visibility.Visible;
        }

        /// <summary>
        /// Unlike OnSourceInitialized, a zero setting here restores the white backdrop at 0.8
        /// opacity.
        /// </summary>
        public void updateDarkMode()
        {
            darkModeOverlay.Opacity = Properties.Settings.Default.darkMode;
            if (Properties.Settings.Default.darkMode != 0)
            {
                gridBackdrop.Background = Brushes.Transparent;
            }
            else
            {
                gridBackdrop.Background = Brushes.White;
                gridBackdrop.Opacity = 0.8f;
            }
        }

        /// <summary>
        /// Example with a 1000x800 grid and both ratios 0.6: top and bottom stripes 0.2*800=160,
        /// left and right stripes 0.2*1000=200, border margin 210,170,210,170.
        /// </summary>
        private void setCenterFrame()
        {
            // recalculate center frame margins and border radius based on actual dimensions
            topCenterStripe.Height = 
                bottomCenterStripe.Height = 
                    (1.0 - centerFaceHeightRatio) / 2 * centerFaceGrid.ActualHeight;

            leftCenterStripe.Width = 
                rightCenterStripe.Width = 
                    (1.0 - centerFaceWidthRatio) / 2 * centerFaceGrid.ActualWidth;

            // Side stripes take the height left over after the top and bottom stripes.
            leftCenterStripe.Height =
                rightCenterStripe.Height =
                    centerFaceGrid.Height - topCenterStripe.Height - bottomCenterStripe.Height;

            centerFaceBorder.Margin = new Thickness(
                (leftCenterStripe.Width + centerBorderMargin),
                (topCenterStripe.Height + centerBorderMargin),
                (rightCenterStripe.Width + centerBorderMargin),
                (bottomCenterStripe.Height + centerBorderMargin));

            // Clip rectangles use the border's own coordinates; its width is the grid width minus
            // both margins, 1000-420=580 in the example, so the top-right clip starts at x=560.
            topLeftCenterCornerClip.Rect = 
                new Rect(
                    0,
                    0,
                    centerBorderCornerMargin, 
                    centerBorderCornerMargin);

            topRightCenterCornerClip.Rect = 
                new Rect(
                    centerFaceGrid.ActualWidth - centerFaceBorder.Margin.Left - centerFaceBorder.Margin.Right - centerBorderCornerMargin,
                    0,
                    centerBorderCornerMargin, 
                    centerBorderCornerMargin);

            bottomLeftCenterCornerClip.Rect = 
                new Rect(
                    0,
                    centerFaceGrid.ActualHeight - centerFaceBorder.Margin.Top - centerFaceBorder.Margin.Bottom - centerBorderCornerMargin,
                    centerBorderCornerMargin, 
                    centerBorderCornerMargin);

            bottomRightCenterCornerClip.Rect = 
                new Rect(
                    centerFaceGrid.ActualWidth - centerFaceBorder.Margin.Left - centerFaceBorder.Margin.Right - centerBorderCornerMargin,
                    centerFaceGrid.ActualHeight - centerFaceBorder.Margin.Top - centerFaceBorder.Margin.Bottom - centerBorderCornerMargin, 
                    centerBorderCornerMargin,
                    centerBorderCornerMargin);
        }

        /// <summary>
        /// Text is replaced only after the fade-out completes, so the change never happens while
        /// the message is visible.
        /// </summary>
        public void changeTopMessage(string newMessage)
        {
            // workflow: 
            //  fade out ->
            //  update message ->
            //  fade back in
            Storyboard fadeOutAnimation = (Storyboard)FindResource("fadeOut");
            fadeOutAnimation.Completed += delegate {
                // Inlines are cleared because changeTopMeasurementMessage builds the message from
                // inline runs rather than Text.
                topMessageText.Inlines.Clear();
                topMessageText.Text = newMessage;
                Storyboard fadeInAnimation = (Storyboard)FindResource("fadeIn");
                fadeInAnimation.Begin(topMessage);
            };

            fadeOutAnimation.Begin(topMessage);
        }

        public void changeTopMeasurementMessage(string firstDirection, string secondDirection)
        {
            // workflow: 
            //  fade out -> 
            //  update message ->
            //  fade back in
            Storyboard fadeOutAnimation = (Storyboard)FindResource("fadeOut");
            fadeOutAnimation.Completed += delegate
            {
                // Clears previous text before rebuilding the message with the two directions in
                // bold.
                topMessageText.Text = null;
                topMessageText.Inlines.Add("Slowly turn your head\n");
                topMessageText.Inlines.Add(new Bold(new Run(firstDirection)));
                topMessageText.Inlines.Add(" and then ");
                topMessageText.Inlines.Add(new Bold(new Run(secondDirection)));
                Storyboard fadeInAnimation = (Storyboard)FindResource("fadeIn");
                fadeInAnimation.Begin(topMessage);
            };

            fadeOutAnimation.Begin(topMessage);
        }

        /// <summary>
        /// Progress is a fraction of the bar's rendered width; 0.5 on a 300-pixel bar gives a
        /// 150-pixel fill.
        /// </summary>
        public void setCalibrationProgress(double progress)
        {
            progressBarFill.Width = mainProgressBar.ActualWidth * progress;
        }

        public void updateCalibrationFaceCenter(Point? faceCenter)
        {
            // correct for the difference in dimensions between the camera capture frame and the canvas
            // since the image fills the screen, there is no whitespace between canvas and the image
            if (faceCenter == null)
            {
                // A null center means no face was found, so the marker is hidden rather than
                // moved.
                faceLocationMarker.Visibility = Visibility.Hidden;
            }
            else
            {
                faceLocationMarker.Visibility = Visibility.Visible;
                Point adjustedCenter = 
                    GraphicHelpers.transformCameraPointToCanvas(
                        (Point)faceCenter,
                        captureWidth,
                        captureHeight,
                        cameraCanvas);

                // Subtracting half the marker size centers it on the face point instead of placing
                // its top-left corner there.
                Canvas.SetLeft(faceLocationMarker, adjustedCenter.X - faceLocationMarker.Width / 2);
                Canvas.SetTop(faceLocationMarker, adjustedCenter.Y - faceLocationMarker.Height / 2);
            }
        }

        public void fadeIn()
        {
            Storyboard sb = (Storyboard)FindResource("fadeIn");
            sb.Begin(mainGrid);
        }

        public void fadeOutAndClose()
        {
            Storyboard sb = (Storyboard)FindResource("fadeOut");

            sb.Completed += delegate
            {
                Close();
            };
            sb.Begin(mainGrid);
        }

        public void fadeInCenterGuidance()
        {
            Storyboard sb = (Storyboard)FindResource("fadeIn");
            // Duration scales with the opacity still to gain: at 0.5 opacity the fade-in takes 0.2
            // s, and a full fade 0.4 s.
            sb.Children[0].Duration = new Duration(TimeSpan.FromSeconds(0.4*(1 - centerFaceGrid.Opacity)));
            // SnapshotAndReplace starts from the current animated opacity, so reversing a fade
            // midway continues smoothly instead of jumping.
            sb.Begin(centerFaceGrid, HandoffBehavior.SnapshotAndReplace, true);
        }

        public void fadeOutCenterGuidance()
        {
            Storyboard sb = (Storyboard)FindResource("fadeOut");
            // Mirrors the fade-in: fully visible takes 0.4 s, half visible 0.2 s.
            sb.Children[0].Duration = new Duration(TimeSpan.FromSeconds(0.4 * centerFaceGrid.Opacity));
            sb.Begin(centerFaceGrid, HandoffBehavior.SnapshotAndReplace, true);
        }
        
        public void fadeInElement(FrameworkElement element)
        {
            Storyboard storyboard = (Storyboard)FindResource("fadeIn");
            storyboard.Begin(element);
        }
            
        public void fadeOutElement(FrameworkElement element)
        {
            Storyboard storyboard = (Storyboard)FindResource("fadeOut");
            storyboard.Begin(element);
        }

        private void Window_LayoutUpdated(object sender, EventArgs e)
        {
            // Re-runs the frame layout after every layout pass so stripe and clip sizes match the
            // current ActualWidth and ActualHeight.
            setCenterFrame();
        }

        public void showLeftRightCalibration()
        {
            changeTopMeasurementMessage("LEFT", "RIGHT");

            // show elements
            leftRightGrid.Opacity = 0;
            // Opacity is zeroed before showing so the grid fades in from transparent rather than
            // flashing at full opacity.
            leftRightGrid.Visibility = Visibility.Visible;

            Storyboard sb = (Storyboard)FindResource("fadeIn");

            sb.Begin(leftRightGrid);
        }

        public void updateLeftRight(Rect mCalibratedRect)
        {
            // Example with a 640-pixel capture and rect Left 160: (640-160)/640=0.75, so the left
            // margin is -0.75 of leftGrid's width.
            leftGrid.Margin = new Thickness(
                -1 * ((captureWidth - mCalibratedRect.Left) / captureWidth) * leftGrid.ActualWidth,
                0,
                0,
                0);

            // Rect Right 480 of 640 gives 0.75, so the right margin is -0.75 of rightGrid's width.
            rightGrid.Margin = new Thickness(
                0,
                0,
                -1 * (mCalibratedRect.Right / captureWidth) * rightGrid.ActualWidth,
                0);
        }

        internal void showUpDownCalibration(Rect mCalibratedRect)
        {
            changeTopMeasurementMessage("UP", "DOWN");

            // The left/right arrows are hidden because the second measurement phase uses the
            // up/down elements.
            imgLeftArrow.Visibility = imgRightArrow.Visibility = Visibility.Hidden;

            // Example: rect X 160 of a 640 capture on a 1280-wide canvas gives a 320-pixel left
            // offset for both up and down grids.
            upDownLeftMargin = (mCalibratedRect.X / captureWidth) * cameraCanvas.ActualWidth;

            // up/down lengths
            upGrid.Width = downGrid.Width = (mCalibratedRect.Width / captureWidth) * cameraCanvas.ActualWidth;

            // up/down elements
            canvasUpArrow.Margin = new Thickness(
                0,
                0,
                0,
                imgUpArrow.ActualHeight+10);

            // show elements
            upDownGrid.Opacity = 0;
            upDownGrid.Visibility = Visibility.Visible;

            Storyboard sb = (Storyboard)FindResource("fadeIn");

            sb.Begin(upDownGrid);
        }

        public void updateUpDown(Rect mCalibratedRect)
        {
            // Top margin follows the same pattern as the left grid, using the rect's Top against
            // captureHeight.
            upGrid.Margin = new Thickness(
                upDownLeftMargin,
                -1 * ((captureHeight - mCalibratedRect.Top) / captureHeight) * upGrid.ActualHeight,
                0,
                0);

            // The down grid's bottom margin is also scaled by upGrid's height, not downGrid's.
            downGrid.Margin = new Thickness(
                upDownLeftMargin,
                0,
                0,
                -1 * (mCalibratedRect.Bottom / captureHeight) * upGrid.ActualHeight
                );
        }

        private void hideCalibrationMeasuringElements()
        {
            Storyboard sb = (Storyboard)FindResource("fadeOut");
            // Visibility is changed only once the fade-out completes, so each grid disappears
            // after it has faded.
            sb.Completed += delegate {
                leftRightGrid.Visibility = Visibility.Hidden;
            };
            sb.Begin(leftRightGrid);

            Storyboard sb2 = (Storyboard)FindResource("fadeOut");
            sb2.Completed += delegate {
                upDownGrid.Visibility = Visibility.Hidden;
            };
            sb2.Begin(upDownGrid);
        }

        /// <summary>
        /// Used when tracking is lost: shows a message, fades out the marker and progress bar, and
        /// hides both measurement grids.
        /// </summary>
        public void setFaceLostState()
        {
            changeTopMessage("Tracking lost. Please use subtler movements");
            
            fadeOutElement(faceLocationMarker);
            fadeOutElement(mainProgressBar);

            
            hideCalibrationMeasuringElements();


        }

        public void restartCenterCalibration()
        {
            fadeInElement(faceLocationMarker);
            // Progress is reset to zero before the bar fades back in, so the old fill is not shown
            // again.
            setCalibrationProgress(0);
            fadeInElement(mainProgressBar);
        }

        private void BtnExit_Click(object sender, RoutedEventArgs e)
        {
            // The button is disabled before the callback runs, so further clicks cannot call it
            // again.
            btnExit.IsEnabled = false;
            if (requestedExit != null)
            {
                requestedExit();
            }
        }
    }
}
