/*
 * Runs a face-calibration state machine that receives one detected face rectangle per camera
 * frame. It drives a CalibrationWindow through the UI dispatcher and reports results through four
 * delegates. feedFaceRect acts on the current State: CENTER picks a steady face near the middle of
 * the frame, and LEARNING waits for objectLearned. For MeasureSensitivity, the face is then swept
 * left-right and up-down to measure its range of motion before FINISHED. Losing the face during a
 * sweep enters FACE_LOST, which starts over at CENTER after a delay. Timing uses millisecond
 * timestamps, and face rectangles must share the capture size's scale.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using OpenSesameApp.Analytica;

namespace OpenSesameApp
{
    public class CalibrationManager
    {
        public CalibrationWindow calibrationWindow;

        private int captureWidth, captureHeight;

        // Engine face selection constants

        private const double NEW_FACE_AVG_RATIO = 0.5;
        /// <summary>
        /// Up to five candidate faces are tracked at once. A slot whose score is 0 is free.
        /// </summary>
        private const int MAX_TARGETS = 5;

        /// <summary>
        /// Two face centers within 100 units of each other count as the same face. The squared
        /// value lets isSameFace skip a square root.
        /// </summary>
        private const double SAME_FACE_RADIUS = 100;
        private const double SAME_FACE_RADIUS_SQUARED = SAME_FACE_RADIUS * SAME_FACE_RADIUS;

        /// <summary>
        /// getBestFace only selects a candidate with at least 15 points. Each match adds one point
        /// and each miss halves the score, so this takes at least 15 matched frames. A single
        /// missed frame drops a score of 15 to 7.
        /// </summary>
        private const int SCORE_THRESHOLD = 15;

        // Calibration constants

        private const int SAFE_ZONE = 50;

        /// <summary>
        /// CENTER_CAL_TIME is how long the chosen face must stay steady inside centerArea for
        /// CENTER to complete. RECT_CAL_TIME is how long a sweep stage may run without extending
        /// its range.
        /// </summary>
        private const long CENTER_CAL_TIME = 1500; // In milliseconds
        private const long RECT_CAL_TIME = 3000;

        /// <summary>
        /// How long FACE_LOST waits before starting over.
        /// </summary>
        private const long FACE_LOST_MESSAGE_TIME = 4000; // In milliseconds

        private const double centerFaceHeightRatio = 0.6;
        private const double centerFaceWidthRatio = 0.6;
        /// <summary>
        /// Region in which a face center counts as centered. For a 640x480 capture with both ratios
        /// at 0.6, it is x 128, y 96, width 384, height 288.
        /// </summary>
        private Rect centerArea;

        // Engine face selection variables
        private int[] mScores = new int[MAX_TARGETS];
        /// <summary>
        /// Parallel to mScores: each slot holds the running averaged rectangle of one candidate
        /// face.
        /// </summary>
        private Rect[] mAveragedFaces = new Rect[MAX_TARGETS];

        // Calibration variables
        private long mCalTime = 0;

        /// <summary>
        /// Best face from the previous CENTER frame. The empty rectangle at (-1,-1) set by
        /// initializeCalibration makes the next face count as a jump.
        /// </summary>
        private Rect mLastFace;

        private bool mFaceLost;
        private long mFaceLostTimer;

        /// <summary>
        /// Face center and rectangle recorded when CENTER completes. Sweep extents are measured
        /// from this center and divided by this rectangle's size.
        /// </summary>
        private Point mCalibratedCenter;

        private Rect mCalibratedOriginalRect;
        /// <summary>
        /// Swept range: X and Width are written during LEFT_RIGHT, and Y and Height during UP_DOWN.
        /// </summary>
        private Rect mCalibratedRect;

        /// <summary>
        /// Running extremes of the current sweep. They hold X values in LEFT_RIGHT and are then
        /// reused for Y in UP_DOWN.
        /// </summary>
        private double mMaximum;
        private double mMinimum;

        private CalibrationFoundFace calibrationFoundFace;
        private CalibrationFinishedMeasuring calibrationFinishedMeasuring;
        private CalibrationLostFace calibrationLostFace;
        private CalibrationAborted calibrationAborted;

        public delegate void CalibrationFoundFace(Rect selectedFace);
        public delegate void CalibrationFinishedMeasuring(double horizontalRange, double verticalRange);
        public delegate void CalibrationLostFace();
        public delegate void CalibrationAborted();

        private State mState = State.CENTER;

        public CalibrationType calibrationType;

        private Dispatcher uiDispatcher;

        /// <summary>
        /// Stores the callbacks and capture size, derives centerArea, and resets to CENTER. It then
        /// builds the calibration window, passing abortedCalibration so that an abort in the window
        /// reaches the calibrationAborted delegate.
        /// </summary>
        public CalibrationManager(CalibrationType calibrationType,
                                  CalibrationFoundFace calibrationFoundFace,
                                  CalibrationFinishedMeasuring calibrationFinishedMeasuring,
                                  CalibrationLostFace calibrationLostFace,
                                  CalibrationAborted calibrationAborted,
                                  int captureWidth, int captureHeight, Dispatcher uiDispatcher)
        {
            this.calibrationType = calibrationType;
            this.calibrationFoundFace = calibrationFoundFace;
            this.calibrationFinishedMeasuring = calibrationFinishedMeasuring;
            this.calibrationLostFace = calibrationLostFace;
            this.calibrationAborted = calibrationAborted;
            
            this.captureWidth = captureWidth;
            this.captureHeight = captureHeight;

            this.uiDispatcher = uiDispatcher;

            centerArea = new Rect((captureWidth * (1 - centerFaceWidthRatio)) / 2.0, (captureHeight * (1 - centerFaceHeightRatio)) / 2.0, captureWidth * centerFaceWidthRatio, captureHeight * centerFaceHeightRatio);

            initializeCalibration();

            calibrationWindow = new CalibrationWindow(captureWidth, captureHeight, centerFaceWidthRatio, centerFaceHeightRatio, abortedCalibration);
        }

        public void openCalibrationWindow()
        {
            // Runs synchronously on the UI thread. Opacity is set to zero before Show so that
            // fadeIn starts from an invisible window, and the window is raised to the top.
            uiDispatcher.Invoke(() =>
            {
                calibrationWindow.Owner = Application.Current.MainWindow; //main window must be set
                calibrationWindow.mainGrid.Opacity = 0;
                calibrationWindow.Show();
                bringCalibrationWindowToTop();
                calibrationWindow.fadeIn();
            });
        }

        public void closeCalibrationWindow()
        {
            uiDispatcher.Invoke(() =>
            {
                calibrationWindow.fadeOutAndClose();
            });
        }

        public void bringCalibrationWindowToTop()
        {
            if (calibrationWindow != null) SystemHelpers.bringNoTaskbarWindowToTop(calibrationWindow);
        }


        /// <summary>
        /// Sets the preview image directly rather than through uiDispatcher, so WPF requires this
        /// to be called on the window's UI thread.
        /// </summary>
        public void updateCameraFrame(BitmapSource frameBitmapSource)
        {
            this.calibrationWindow.imgCameraPreview.Source = frameBitmapSource;
        }

        private void abortedCalibration()
        {
            calibrationAborted?.Invoke();
        }

        public void feedFaceRect(Rect? face) // Always goes through centerStage first and sets calTime = 0 when entering next stages.
                                             // face is null if there is no face and the original rect otherwise, in, example, pixels
                                             // centerArea must be in the same scale as face.
        {
            // Frames are ignored once the state is FINISHED or UNINITIALIZED. The switch has no
            // LEARNING case, so frames are also dropped in that state until objectLearned moves
            // on. The sweep stages receive only the face center.
            if (!mState.isCalibrating()) return;

            switch (mState)
            {
                case State.CENTER:
                    centerStage(face);
                    break;
                case State.LEFT_RIGHT:
                    leftRightStage(face == null ? (Point?)null : face.Value.Center());
                    break;
                case State.UP_DOWN:
                    upDownStage(face == null ? (Point?)null : face.Value.Center());
                    break;
                case State.FACE_LOST:
                    faceLostStage();
                    break;
            }
        }

        /// <summary>
        /// Called once the face chosen in CENTER has been learned, and throws outside LEARNING.
        /// MeasureSensitivity re-enables the exit button and starts the left-right sweep. Any other
        /// type finishes immediately without measuring.
        /// </summary>
        public void objectLearned()
        {
            if (mState != State.LEARNING)
            {
                throw new Exception("Object learned reported outside LEARNING state");
            }
            if (calibrationType == CalibrationType.MeasureSensitivity)
            {
                uiDispatcher.Invoke(() => {
                    calibrationWindow.btnExit.IsEnabled = true;
                });
                continueToLeftRight();
            }
            else
            {
                continueToFinished();
            }
        }

        // Private functions
        public void centerStage(Rect? face)
        { // Check length of new best face (varying threshold), store new location, set calTime = 0 (re-update calTime variable)

            // Slot this frame's face belongs to. It stays -1 when there is no face or no slot can
            // take it.
            int bestScoreId = -1;

            if (face != null)
            {
                // The first occupied slot whose averaged center lies within SAME_FACE_RADIUS of
                // the face takes it.
                for (int i = 0; i < MAX_TARGETS; i++) // Check participants first
                {
                    if (mScores[i] != 0 && isSameFace(mAveragedFaces[i].Center(), face.Value.Center()))
                    {
                        bestScoreId = i;
                        break;
                    }
                }

                if (bestScoreId == -1) // if face is new (not within radius of previous faces), fill the first hole with the new face
                {
                    int i = 0;
                    for (; i < MAX_TARGETS; i++)
                    {
                        if (mScores[i] == 0)
                        {
                            break;
                        }
                    }

                    // When all five slots are occupied and none match, the face is dropped and
                    // bestScoreId stays -1.
                    if (i < MAX_TARGETS)
                    {
                        // Seeding the slot with the face itself means the blending below leaves it
                        // unchanged on this first frame.
                        mAveragedFaces[i] = face.Value;
                        bestScoreId = i;
                    }
                }
            }

            for (int i = 0; i < MAX_TARGETS; i++) // Adjust weights
            {
                if (i == bestScoreId)
                {
                    mScores[i] += 1;
                    // Blends both corners of the stored rectangle with the new detection using
                    // NEW_FACE_AVG_RATIO. bestScoreId is only set when face is non-null, so
                    // face.Value exists here.
                    mAveragedFaces[i] = new Rect(MathUtils.averageTwoPoints(face.Value.TopLeft, mAveragedFaces[i].TopLeft, NEW_FACE_AVG_RATIO),
                                                 MathUtils.averageTwoPoints(face.Value.BottomRight, mAveragedFaces[i].BottomRight, NEW_FACE_AVG_RATIO));
                }
                else
                {
                    // Unmatched slots are halved with integer division, so a score of 1 becomes 0
                    // and frees its slot. A null face leaves bestScoreId at -1, so every slot
                    // decays.
                    mScores[i] /= 2;
                }
            }

            Rect? bestFace = getBestFace();

            // A zero mCalTime means the hold timer is stopped. It starts on the first frame after
            // any reset.
            if (mCalTime == 0)
            {
                mCalTime = SystemHelpers.currentTimeMillis();
            }

            // No candidate has reached SCORE_THRESHOLD, so the face marker and progress are
            // cleared and the state resets to CENTER.
            if (bestFace == null)
            {
                uiDispatcher.Invoke(() =>
                {
                    calibrationWindow.updateCalibrationFaceCenter(null);
                });
                uiDispatcher.Invoke(() =>
                {
                    calibrationWindow.setCalibrationProgress(0);
                });
                initializeCalibration();
            }
            else if (bestFace.Value.X > (mLastFace.X + SAFE_ZONE) || bestFace.Value.X < (mLastFace.X - SAFE_ZONE)
                || bestFace.Value.Y > (mLastFace.Y + SAFE_ZONE) || bestFace.Value.Y < (mLastFace.Y - SAFE_ZONE)
                || !isAroundCenter(bestFace.Value.Center()))
            {

                // The face moved more than SAFE_ZONE from the previous frame's top-left, or its
                // center left centerArea. The hold restarts with this face as the new reference,
                // and isAroundCenter fades the centering guidance in or out.
                initializeCalibration(bestFace);
                uiDispatcher.Invoke(() =>
                {
                    calibrationWindow.setCalibrationProgress(0);
                });
                uiDispatcher.Invoke(() =>
                {
                    calibrationWindow.updateCalibrationFaceCenter(bestFace.Value.Center());
                });
            }
            else
            {
                long currentTime = SystemHelpers.currentTimeMillis();
                // The face has been held long enough. Progress is set to full, the state moves to
                // LEARNING, and calibrationFoundFace receives the chosen face on the calling
                // thread.
                if (currentTime - mCalTime > CENTER_CAL_TIME)
                {
                    uiDispatcher.Invoke(() =>
                    {
                        calibrationWindow.setCalibrationProgress(1);
                    });
                    continueToLearning(bestFace.Value);
                    if (calibrationFoundFace != null)
                    {
                        calibrationFoundFace(bestFace.Value);
                    }
                }
                else
                {
                    // Progress is the fraction of CENTER_CAL_TIME elapsed; for example, 750 ms
                    // gives 0.5. mLastFace advances every frame, so slow drift of under 50 per
                    // frame does not reset the hold.
                    double ratio = (currentTime - mCalTime) / (double)CENTER_CAL_TIME;
                    ratio = MathUtils.clamp(ratio, 0, 1);
                    uiDispatcher.Invoke(() =>
                    {
                        calibrationWindow.setCalibrationProgress(ratio);
                    });
                    mLastFace = bestFace.Value;
                    uiDispatcher.Invoke(() =>
                    {
                        calibrationWindow.updateCalibrationFaceCenter(bestFace.Value.Center());
                    });
                }
            }
        }

        private bool isSameFace(Point face1, Point face2)
        {
            double diffX = face1.X - face2.X;
            double diffY = face1.Y - face2.Y;
            return (diffX * diffX + diffY * diffY <= SAME_FACE_RADIUS_SQUARED);
        }

        /// <summary>
        /// Returns the averaged rectangle of the highest-scoring slot that meets SCORE_THRESHOLD,
        /// or null when none does. Because the comparison is strict, a tie keeps the lower index.
        /// </summary>
        private Rect? getBestFace()
        {
            int bestScore = 0;
            Rect? bestFace = null;

            for (int i = 0; i < MAX_TARGETS; i++)
            {
                if (mScores[i] > bestScore && mScores[i] >= SCORE_THRESHOLD)
                {
                    bestFace = mAveragedFaces[i];
                    bestScore = mScores[i];
                }
            }

            return bestFace;
        }

        /// <summary>
        /// Besides returning the answer, this shows the centering guidance when the center is
        /// outside centerArea and hides it otherwise. Every call therefore has a visible effect.
        /// </summary>
        private bool isAroundCenter(Point faceCenter)
        {
            if (!centerArea.Contains(faceCenter))
            {
                uiDispatcher.Invoke(calibrationWindow.fadeInCenterGuidance);
                return false;
            }
            else
            {
                uiDispatcher.Invoke(calibrationWindow.fadeOutCenterGuidance);
                return true;
            }
        }

        /// <summary>
        /// Resets to CENTER with the hold timer stopped. mScores and mAveragedFaces are kept, so
        /// candidates tracked before a reset carry over.
        /// </summary>
        private void initializeCalibration(Rect? face = null)
        {
            mLastFace = face == null ? new Rect(new Point(-1, -1), new Size(0, 0)) : face.Value;
            if (face != null)
            {
                this.isAroundCenter(face.Value.Center());
            }
            mCalTime = 0;
            mFaceLost = false;

            mState = State.CENTER;
        }

        /// <summary>
        /// The timeout is checked before the null check, so a missing face still advances to
        /// UP_DOWN once time has run out.
        /// </summary>
        private void leftRightStage(Point? face)
        {

            if (SystemHelpers.currentTimeMillis() - mCalTime > RECT_CAL_TIME)
            {
                continueToUpDown();
            }
            else if (face == null)
            {
                moveToFaceLost();
            }
            else
            {
                // The timer restarts on each new extreme, and on every frame while either extreme
                // still equals the calibrated center. The stage therefore ends only after the face
                // has reached both sides and then made no new extreme for RECT_CAL_TIME.
                if (mMaximum == mCalibratedCenter.X || mMinimum == mCalibratedCenter.X || face.Value.X < mMinimum || face.Value.X > mMaximum)
                {
                    mCalTime = SystemHelpers.currentTimeMillis();
                }
                mMaximum = (face.Value.X > mMaximum) ? face.Value.X : mMaximum;
                mMinimum = (face.Value.X < mMinimum) ? face.Value.X : mMinimum;

                // Only the horizontal span is written here; the vertical part is filled in during
                // UP_DOWN.
                mCalibratedRect.X = mMinimum;
                mCalibratedRect.Width = mMaximum - mMinimum;

                uiDispatcher.Invoke(() =>
                {
                    calibrationWindow.updateLeftRight(mCalibratedRect);
                });
            }
        }

        private void upDownStage(Point? face)
        {
            if (SystemHelpers.currentTimeMillis() - mCalTime > RECT_CAL_TIME)
            {
                continueToFinished();
            }
            else if (face == null)
            {
                moveToFaceLost();
            }
            else
            {
                // Same rules as leftRightStage, applied to Y. When the time runs out, calibration
                // finishes instead of moving on.
                if (mMaximum == mCalibratedCenter.Y || mMinimum == mCalibratedCenter.Y || face.Value.Y < mMinimum || face.Value.Y > mMaximum)
                {
                    mCalTime = SystemHelpers.currentTimeMillis();
                }
                mMaximum = (face.Value.Y > mMaximum) ? face.Value.Y : mMaximum;
                mMinimum = (face.Value.Y < mMinimum) ? face.Value.Y : mMinimum;

                mCalibratedRect.Y = mMinimum;
                mCalibratedRect.Height = mMaximum - mMinimum;

                uiDispatcher.Invoke(() =>
                    {
                        calibrationWindow.updateUpDown(mCalibratedRect);
                    }
                );
            }
        }

        /// <summary>
        /// Waits FACE_LOST_MESSAGE_TIME from the moment the face was lost and then starts over. A
        /// face that reappears in this state does not resume the sweep.
        /// </summary>
        private void faceLostStage()
        {
            long currentTime = SystemHelpers.currentTimeMillis();
            if (mFaceLost && currentTime - mFaceLostTimer >= FACE_LOST_MESSAGE_TIME)
            {
                startOver();
            }
        }

        /// <summary>
        /// Records the calibrated center and rectangle, disables the exit button while learning,
        /// and restarts mCalTime.
        /// </summary>
        private void continueToLearning(Rect calibratedFace)
        { // Continue from CENTER to LEARNING
            uiDispatcher.Invoke(() =>
            {
                calibrationWindow.changeTopMessage("We're getting to know you!\nPlease wait");
                calibrationWindow.fadeOutElement(calibrationWindow.mainProgressBar);
                calibrationWindow.btnExit.IsEnabled = false;
            });
            mCalibratedCenter = new Point(calibratedFace.Center().X, calibratedFace.Center().Y);
            mCalibratedOriginalRect = calibratedFace;
            mCalTime = SystemHelpers.currentTimeMillis();

            mState = State.LEARNING;
        }

        private void continueToLeftRight()
        {
            // X and Width are overwritten by leftRightStage, and Y and Height by upDownStage. Both
            // extremes start at the center X.
            mCalibratedRect = new Rect(mCalibratedCenter.X, mCalibratedCenter.Y, mCalibratedCenter.X, mCalibratedCenter.Y);
            mMaximum = mCalibratedCenter.X;
            mMinimum = mCalibratedCenter.X;
            uiDispatcher.Invoke(() =>
            {
                calibrationWindow.updateLeftRight(mCalibratedRect);
                calibrationWindow.showLeftRightCalibration();
            });
            mCalTime = SystemHelpers.currentTimeMillis();

            mState = State.LEFT_RIGHT;
        }

        private void continueToUpDown()
        { // Continue from LEFT_RIGHT to UP_DOWN
            if (mCalibratedRect.Left == mCalibratedCenter.X)
            { // Avoid errors when everything ends up being width = 0 and calibratedRect.Left == calibratedCenter.X == mMaximum == mMinimum
                --mCalibratedRect.X;
            }
            if (mCalibratedRect.Right == mCalibratedCenter.X)
            {
                ++mCalibratedRect.Width;
            }
            uiDispatcher.Invoke(() =>
            {
                calibrationWindow.updateUpDown(mCalibratedRect);
                calibrationWindow.showUpDownCalibration(mCalibratedRect);
            });
            // The extremes are reset to the center Y so the vertical sweep starts fresh.
            mMaximum = mCalibratedCenter.Y;
            mMinimum = mCalibratedCenter.Y;
            mCalTime = SystemHelpers.currentTimeMillis();

            mState = State.UP_DOWN;
        }

        private void continueToFinished()
        { // Continue from UP_DOWN to FINISHED

            // Only MeasureSensitivity computes ranges. For any other type the state just becomes
            // FINISHED and calibrationFinishedMeasuring is not called.
            if (calibrationType == CalibrationType.MeasureSensitivity)
            {
                double minHalfWidth = double.MaxValue;
                double minHalfHeight = double.MaxValue;
                if (mCalibratedCenter.X - mCalibratedRect.Left < minHalfWidth)
                {
                    minHalfWidth = mCalibratedCenter.X - mCalibratedRect.Left;
                }
                if (mCalibratedRect.Right - mCalibratedCenter.X < minHalfWidth)
                {
                    minHalfWidth = mCalibratedRect.Right - mCalibratedCenter.X;
                }
                if (mCalibratedCenter.Y - mCalibratedRect.Top < minHalfHeight)
                {
                    minHalfHeight = mCalibratedCenter.Y - mCalibratedRect.Top;
                }
                if (mCalibratedRect.Bottom - mCalibratedCenter.Y < minHalfHeight)
                {
                    minHalfHeight = mCalibratedRect.Bottom - mCalibratedCenter.Y;
                }

                // Each range is the smaller half-extent divided by the original face size. For
                // example, center X 300, Left 240, Right 380 and face width 120 give half-widths
                // 60 and 80, so horizontalRange is 60/120 = 0.5.
                double horizontalRange = minHalfWidth / mCalibratedOriginalRect.Width;
                double verticalRange = minHalfHeight / mCalibratedOriginalRect.Height;

                calibrationFinishedMeasuring(horizontalRange, verticalRange);
                // Analytics records each side separately, scaled the same way. In the example
                // above that gives Left 0.5 and Right about 0.67.
                Analytics.Instance.TrackAsync(AnalyticEvents.FinishedHorizontalCalibration, new System.Collections.Generic.Dictionary<string, double> {
                    { "Left", (mCalibratedCenter.X - mCalibratedRect.Left) / mCalibratedOriginalRect.Width },
                    { "Right", (mCalibratedRect.Right - mCalibratedCenter.X) / mCalibratedOriginalRect.Width }
                });

                Analytics.Instance.TrackAsync(AnalyticEvents.FinishedVerticalCalibration, new System.Collections.Generic.Dictionary<string, double> {
                    { "Top", (mCalibratedCenter.Y - mCalibratedRect.Top) / mCalibratedOriginalRect.Height },
                    { "Bottom", (mCalibratedRect.Bottom - mCalibratedCenter.Y) / mCalibratedOriginalRect.Height }
                });
            }

            mState = State.FINISHED;
        }

        /// <summary>
        /// Starts the timer that faceLostStage reads and switches the window to its face-lost
        /// display.
        /// </summary>
        private void moveToFaceLost()
        { // Auxiliary function to feedFaceRect (face == null)
            mFaceLost = true;
            mFaceLostTimer = SystemHelpers.currentTimeMillis();
            uiDispatcher.Invoke(() =>
            {
                calibrationWindow.setFaceLostState();
            });
            mState = State.FACE_LOST;
        }

        private void startOver()
        { // Called in faceLostStage and allows feedFaceRect to be called
            uiDispatcher.Invoke(() =>
            {
                calibrationWindow.restartCenterCalibration();
            });
            // The manager is reset to CENTER before calibrationLostFace is invoked, so the
            // listener already sees the manager in CENTER.
            initializeCalibration();
            calibrationLostFace();
        }
    }

    /// <summary>
    /// Extension method giving State an isCalibrating test, which is true for every state except
    /// FINISHED and UNINITIALIZED.
    /// </summary>
    static internal class StateMethods
    {
        public static bool isCalibrating(this State s)
        {
            return s != State.FINISHED && s != State.UNINITIALIZED;
        }
    }
}
