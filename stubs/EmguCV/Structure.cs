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
            Intensity = intensity;
        }

        public double Intensity { get; set; }

        public OpenCvSharp.Scalar Scalar
        {
            get { return new OpenCvSharp.Scalar(Intensity); }
        }
    }
}
