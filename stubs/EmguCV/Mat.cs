// Stand-in for Emgu CV's Emgu.CV.Mat (the Emgu CV library is not served here). It wraps an
// OpenCvSharp Mat; Ptr is the native cv::Mat* that the tracking engine stand-in takes.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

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
        /// A copy of the pixels as a Bitmap (8-bit grey, BGR or BGRA); null for an empty Mat.
        /// </summary>
        public Bitmap Bitmap
        {
            get
            {
                if (mat.Empty())
                {
                    return null;
                }
                int channels = mat.Channels(), cols = mat.Cols, rows = mat.Rows;
                PixelFormat format = channels == 1 ? PixelFormat.Format8bppIndexed
                    : channels == 3 ? PixelFormat.Format24bppRgb : PixelFormat.Format32bppArgb;
                Bitmap bitmap = new Bitmap(cols, rows, format);
                if (channels == 1)
                {
                    ColorPalette palette = bitmap.Palette;
                    for (int i = 0; i < 256; i++)
                    {
                        palette.Entries[i] = Color.FromArgb(i, i, i);
                    }
                    bitmap.Palette = palette;
                }
                BitmapData data = bitmap.LockBits(new Rectangle(0, 0, cols, rows), ImageLockMode.WriteOnly, format);
                // GDI+ keeps 24 and 32 bit pixels in B,G,R(,A) order, as OpenCV does.
                byte[] row = new byte[cols * channels];
                for (int y = 0; y < rows; y++)
                {
                    Marshal.Copy(mat.Ptr(y), row, 0, row.Length);
                    Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, row.Length);
                }
                bitmap.UnlockBits(data);
                return bitmap;
            }
        }

        public Mat Clone()
        {
            return new Mat(mat.Clone());
        }

        /// <summary>
        /// Grey copy of the frame (Gray is the only colour type here).
        /// </summary>
        public Image<TColor, TDepth> ToImage<TColor, TDepth>() where TColor : struct, IColor where TDepth : new()
        {
            OpenCvSharp.Mat grey = new OpenCvSharp.Mat();
            int channels = mat.Channels();
            if (channels == 1)
            {
                mat.CopyTo(grey);
            }
            else
            {
                OpenCvSharp.Cv2.CvtColor(mat, grey, channels == 4 ? OpenCvSharp.ColorConversionCodes.BGRA2GRAY : OpenCvSharp.ColorConversionCodes.BGR2GRAY);
            }
            return new Image<TColor, TDepth>(grey);
        }

        public void Dispose()
        {
            mat.Dispose();
        }
    }
}
