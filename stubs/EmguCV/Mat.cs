// Stand-in for Emgu CV's Emgu.CV.Mat (the Emgu CV library is not served here). It wraps an
// OpenCvSharp Mat; Ptr is the native cv::Mat* that the tracking engine stand-in takes.
using System;
using System.Drawing;

namespace Emgu.CV
{
    public class Mat : IDisposable
    {
        internal readonly OpenCvSharp.Mat mat;

        public Mat()
        {
            mat = new OpenCvSharp.Mat();
        }

        /// <summary>
        /// A view of the region of the source; the pixels are shared, not copied.
        /// </summary>
        public Mat(Mat mat, Rectangle roi)
        {
            this.mat = new OpenCvSharp.Mat(mat.mat, new OpenCvSharp.Rect(roi.X, roi.Y, roi.Width, roi.Height));
        }

        internal Mat(OpenCvSharp.Mat mat)
        {
            this.mat = mat;
        }

        public IntPtr Ptr
        {
            get { return mat.CvPtr; }
        }

        /// <summary>
        /// A copy of the pixels as a Bitmap; null for an empty Mat.
        /// </summary>
        public Bitmap Bitmap
        {
            get { return mat.Empty() ? null : new Bitmap(mat.ToMemoryStream(".bmp")); }
        }

        public Mat Clone()
        {
            return new Mat(mat.Clone());
        }

        /// <summary>
        /// Grey copy of the frame (Gray is the only colour type here; frames are BGR, as the
        /// camera gives them).
        /// </summary>
        public Image<TColor, TDepth> ToImage<TColor, TDepth>() where TColor : struct, IColor where TDepth : new()
        {
            OpenCvSharp.Mat grey = new OpenCvSharp.Mat();
            OpenCvSharp.Cv2.CvtColor(mat, grey, OpenCvSharp.ColorConversionCodes.BGR2GRAY);
            return new Image<TColor, TDepth>(grey);
        }

        public void Dispose()
        {
            mat.Dispose();
        }
    }
}
