// Stand-in for Emgu CV's Emgu.CV.CascadeClassifier (the Emgu CV library is not served here):
// OpenCV's cascade detection through OpenCvSharp.
using System.Drawing;
using System.Linq;
using Emgu.CV.Structure;

namespace Emgu.CV
{
    public class CascadeClassifier
    {
        private readonly OpenCvSharp.CascadeClassifier classifier;

        public CascadeClassifier(string fileName)
        {
            classifier = new OpenCvSharp.CascadeClassifier(fileName);
        }

        /// <summary>
        /// An empty minSize or maxSize puts no limit on the object size.
        /// </summary>
        public Rectangle[] DetectMultiScale(Image<Gray, byte> image, double scaleFactor, int minNeighbors, Size minSize, Size maxSize)
        {
            OpenCvSharp.Rect[] found = classifier.DetectMultiScale(image.mat, scaleFactor, minNeighbors, 0,
                new OpenCvSharp.Size(minSize.Width, minSize.Height), new OpenCvSharp.Size(maxSize.Width, maxSize.Height));
            return found.Select(r => new Rectangle(r.X, r.Y, r.Width, r.Height)).ToArray();
        }
    }
}
