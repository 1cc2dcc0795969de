// Stand-in for the native face tracking engine's managed wrapper (SesameEngineCLI), which cannot
// be had: it learns a region of a frame and follows it from frame to frame by template matching
// through OpenCvSharp. Frames come as native cv::Mat* pointers (Emgu.CV.Mat.Ptr).
using System;
using OpenCvSharp;

namespace SesameEngineCLI
{
    public class SesameEngineWrapper
    {
        /// <summary>
        /// Lowest normalised correlation at which the learned region counts as found.
        /// </summary>
        private const double FoundScore = 0.6;

        private Mat template;
        private Rect objectRect;
        private bool objectFound;

        /// <summary>
        /// The log folder and the model file name belong to the native engine; nothing here uses
        /// them.
        /// </summary>
        public SesameEngineWrapper(string logPath, string modelFileName, bool debug)
        {
        }

        /// <summary>
        /// Every frame comes here first; this stand-in works only from the frames that
        /// initializeTrackingWithRegionInFrame, processFrame and drawDebugFrame get.
        /// </summary>
        public void feedFrame(IntPtr frame, IntPtr debugFrame)
        {
        }

        /// <summary>
        /// Learns the region (clipped to the frame) as the template to follow.
        /// </summary>
        public void initializeTrackingWithRegionInFrame(IntPtr frame, int x, int y, int width, int height)
        {
            using (Mat grey = greyOf(frame))
            {
                objectRect = new Rect(x, y, width, height).Intersect(new Rect(0, 0, grey.Cols, grey.Rows));
                template?.Dispose();
                template = grey[objectRect].Clone();
                objectFound = true;
            }
        }

        /// <summary>
        /// Looks for the template around the last rectangle (one rectangle size each way). When the
        /// best match scores below FoundScore the object is lost and the rectangle stays put.
        /// </summary>
        public void processFrame(IntPtr frame)
        {
            if (template == null || template.Empty())
            {
                objectFound = false;
                return;
            }
            using (Mat grey = greyOf(frame))
            {
                Rect area = new Rect(objectRect.X - objectRect.Width, objectRect.Y - objectRect.Height,
                    objectRect.Width * 3, objectRect.Height * 3).Intersect(new Rect(0, 0, grey.Cols, grey.Rows));
                if (area.Width < template.Cols || area.Height < template.Rows)
                {
                    objectFound = false;
                    return;
                }
                using (Mat scores = new Mat())
                {
                    Cv2.MatchTemplate(grey[area], template, scores, TemplateMatchModes.CCoeffNormed);
                    Cv2.MinMaxLoc(scores, out _, out double best, out _, out Point bestAt);
                    objectFound = best >= FoundScore;
                    if (objectFound)
                    {
                        objectRect = new Rect(area.X + bestAt.X, area.Y + bestAt.Y, template.Cols, template.Rows);
                    }
                }
            }
        }

        public bool isObjectFound()
        {
            return objectFound;
        }

        public int objectRectLeft()
        {
            return objectRect.X;
        }

        public int objectRectTop()
        {
            return objectRect.Y;
        }

        public int objectRectWidth()
        {
            return objectRect.Width;
        }

        public int objectRectHeight()
        {
            return objectRect.Height;
        }

        /// <summary>
        /// Draws the current rectangle on the fed debug frame: green when found, red when lost.
        /// </summary>
        public void drawDebugFrame(IntPtr debugFrame)
        {
            Cv2.Rectangle(borrow(debugFrame), objectRect, objectFound ? Scalar.LimeGreen : Scalar.Red, 2);
        }

        /// <summary>
        /// A wrapper of the caller's native Mat that never releases it.
        /// </summary>
        private static Mat borrow(IntPtr framePtr)
        {
            Mat frame = Mat.FromNativePointer(framePtr);
            frame.IsEnabledDispose = false;
            return frame;
        }

        /// <summary>
        /// Grey copy of a BGR camera frame.
        /// </summary>
        private static Mat greyOf(IntPtr framePtr)
        {
            Mat grey = new Mat();
            Cv2.CvtColor(borrow(framePtr), grey, ColorConversionCodes.BGR2GRAY);
            return grey;
        }
    }
}
