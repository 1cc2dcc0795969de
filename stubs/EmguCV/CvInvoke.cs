// Stand-in for Emgu CV's Emgu.CV.CvInvoke (the Emgu CV library is not served here).
using System.Drawing;
using Emgu.CV.CvEnum;

namespace Emgu.CV
{
    public static class CvInvoke
    {
        /// <summary>
        /// An empty dsize makes the size from the fx/fy factors.
        /// </summary>
        public static void Resize(Mat src, Mat dst, Size dsize, double fx, double fy, Inter interpolation)
        {
            OpenCvSharp.Cv2.Resize(src.mat, dst.mat, new OpenCvSharp.Size(dsize.Width, dsize.Height), fx, fy,
                (OpenCvSharp.InterpolationFlags)interpolation);
        }
    }
}
