// Stand-in for Emgu CV's colour types (Emgu.CV.IColor, Emgu.CV.Structure.Gray); the Emgu CV
// library is not served here.
namespace Emgu.CV
{
    public interface IColor
    {
        OpenCvSharp.Scalar Scalar { get; }
    }
}

namespace Emgu.CV.Structure
{
    public struct Gray : IColor
    {
        public Gray(double intensity)
        {
            Scalar = new OpenCvSharp.Scalar(intensity);
        }

        public OpenCvSharp.Scalar Scalar { get; }
    }
}
