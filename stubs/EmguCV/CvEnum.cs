// Stand-in for Emgu CV's Emgu.CV.CvEnum enums (the Emgu CV library is not served here); the
// values are OpenCV's.
namespace Emgu.CV.CvEnum
{
    public enum Inter
    {
        Nearest = 0,
        Cubic = 2
    }

    public enum CapProp
    {
        Fps = 5
    }
}
