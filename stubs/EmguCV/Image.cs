// Stand-in for Emgu CV's Emgu.CV.Image<TColor, TDepth> (the Emgu CV library is not served here),
// used as Image<Gray, byte>: an 8-bit grey OpenCvSharp Mat.

namespace Emgu.CV
{
    public class Image<TColor, TDepth> where TColor : struct, IColor where TDepth : new()
    {
        internal readonly OpenCvSharp.Mat mat;

        internal Image(OpenCvSharp.Mat mat)
        {
            this.mat = mat;
        }

        public int Cols
        {
            get { return mat.Cols; }
        }

        public int Rows
        {
            get { return mat.Rows; }
        }

        /// <summary>
        /// A new image of (int)(Cols * scale) by (int)(Rows * scale).
        /// </summary>
        public Image<TColor, TDepth> Resize(double scale, CvEnum.Inter interpolationType)
        {
            OpenCvSharp.Mat resized = new OpenCvSharp.Mat();
            OpenCvSharp.Cv2.Resize(mat, resized, new OpenCvSharp.Size((int)(Cols * scale), (int)(Rows * scale)), 0, 0,
                (OpenCvSharp.InterpolationFlags)interpolationType);
            return new Image<TColor, TDepth>(resized);
        }

        /// <summary>
        /// A new image of the same size, turned clockwise by angle degrees about its centre; the
        /// uncovered corners take the background colour.
        /// </summary>
        public Image<TColor, TDepth> Rotate(double angle, TColor background)
        {
            OpenCvSharp.Mat rotated = new OpenCvSharp.Mat();
            // OpenCV's positive angle turns counter-clockwise, hence -angle.
            using (OpenCvSharp.Mat rotation = OpenCvSharp.Cv2.GetRotationMatrix2D(new OpenCvSharp.Point2f(Cols * 0.5f, Rows * 0.5f), -angle, 1.0))
            {
                OpenCvSharp.Cv2.WarpAffine(mat, rotated, rotation, mat.Size(), OpenCvSharp.InterpolationFlags.Cubic,
                    OpenCvSharp.BorderTypes.Constant, background.Scalar);
            }
            return new Image<TColor, TDepth>(rotated);
        }
    }
}
