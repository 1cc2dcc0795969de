using System;
using System.Drawing;
using System.IO;
using Emgu.CV;
using Emgu.CV.Structure;
using OpenSesameApp.Cascade;
using Xunit;
using Cv = OpenCvSharp;

namespace OpenSesameApp.Tests
{
    /// <summary>
    /// The face search as MainWindow drives it: the camera frame to grey (ToImage), then the
    /// current cascade policy with the face cascade from the exe folder. The frames are drawn: a
    /// plain face (oval, brows, eyes, nose, mouth) that OpenCV's frontal face cascade finds.
    /// </summary>
    public class FaceSearchTests
    {
        private static readonly Cv.Point faceCentre = new Cv.Point(380, 210);

        private static readonly CascadeClassifier cascade =
            new CascadeClassifier(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "haarcascade_frontalface_alt2.xml"));

        /// <summary>
        /// A 640 x 480 camera frame; with a face 120 wide, tilted counter-clockwise by tilt degrees.
        /// </summary>
        private static Image<Gray, byte> frame(bool withFace, double tilt = 0)
        {
            var bgr = new Cv.Mat(480, 640, Cv.MatType.CV_8UC3, Cv.Scalar.All(90));
            if (withFace)
            {
                Cv.Point c = faceCentre;
                int s = 120;
                Cv.Cv2.Ellipse(bgr, c, new Cv.Size(s * 0.42, s * 0.55), 0, 0, 360, Cv.Scalar.All(200), -1);
                foreach (int side in new[] { -1, 1 })
                {
                    Cv.Cv2.Ellipse(bgr, new Cv.Point(c.X + side * s * 0.18, c.Y - s * 0.2), new Cv.Size(s * 0.12, s * 0.03), 0, 0, 360, Cv.Scalar.All(60), -1);
                    Cv.Cv2.Ellipse(bgr, new Cv.Point(c.X + side * s * 0.18, c.Y - s * 0.1), new Cv.Size(s * 0.09, s * 0.045), 0, 0, 360, Cv.Scalar.All(40), -1);
                }
                Cv.Cv2.Ellipse(bgr, new Cv.Point(c.X, c.Y + s * 0.1), new Cv.Size(s * 0.06, s * 0.03), 0, 0, 360, Cv.Scalar.All(130), -1);
                Cv.Cv2.Ellipse(bgr, new Cv.Point(c.X, c.Y + s * 0.25), new Cv.Size(s * 0.15, s * 0.04), 0, 0, 360, Cv.Scalar.All(70), -1);
                using (Cv.Mat tiltMatrix = Cv.Cv2.GetRotationMatrix2D(new Cv.Point2f(c.X, c.Y), tilt, 1))
                {
                    Cv.Cv2.WarpAffine(bgr, bgr, tiltMatrix, bgr.Size(), Cv.InterpolationFlags.Linear, Cv.BorderTypes.Constant, Cv.Scalar.All(90));
                }
            }
            using (var camera = new Mat(bgr))
            {
                return camera.ToImage<Gray, byte>();
            }
        }

        private static void assertAroundTheFace(Rectangle found)
        {
            Assert.InRange(found.X + found.Width / 2, faceCentre.X - 10, faceCentre.X + 10);
            Assert.InRange(found.Y + found.Height / 2, faceCentre.Y - 10, faceCentre.Y + 10);
        }

        [Fact]
        public void fanSweepsBothWaysAndFindsATiltedFaceOnlyAtItsAngle()
        {
            // MainWindow's fan: span 120 in 5 steps.
            var fan = new FanAngleCascade(120, 5);
            var image = frame(true, 60);
            var angles = new float[7];
            var found = new Rectangle[7];
            for (int i = 0; i < 7; i++)
            {
                found[i] = fan.findFace(cascade, image);
                angles[i] = fan.currentAngle;
            }

            Assert.Equal(new float[] { 0, 30, 60, 0, -30, -60, 0 }, angles);
            for (int i = 0; i < 7; i++)
            {
                if (i != 2)
                {
                    Assert.Equal(CascadePolicy.NO_FACE, found[i]);
                }
            }
            // Found in the frame turned by 60, and mapped back onto the camera frame.
            assertAroundTheFace(found[2]);
            Assert.False(fan.isDone());
        }

        [Fact]
        public void singleAngleKeepsTheFoundAngleUntilItsFrameCap()
        {
            // As MainWindow hands over: the fan's angle, then start.
            var single = new SingleAngleCascade(2) { currentAngle = 60 };
            single.start();
            var tilted = frame(true, 60);

            assertAroundTheFace(single.findFace(cascade, tilted));
            Assert.False(single.isDone());
            // A blank frame: nothing found at this angle is NO_FACE itself, not a mapped rectangle.
            Assert.Equal(CascadePolicy.NO_FACE, single.findFace(cascade, frame(false)));
            Assert.False(single.isDone());
            assertAroundTheFace(single.findFace(cascade, tilted));
            Assert.True(single.isDone());

            single.start();
            Assert.False(single.isDone());
        }
    }
}
