// Stand-in for Emgu CV's Emgu.CV.VideoCapture (the Emgu CV library is not served here): a camera
// through OpenCvSharp, grabbed on its own thread after Start(), raising ImageGrabbed per frame.
using System;
using System.Threading;
using Emgu.CV.CvEnum;

namespace Emgu.CV
{
    public class VideoCapture : IDisposable
    {
        public enum API
        {
            DShow = 700
        }

        private readonly OpenCvSharp.VideoCapture capture;
        private readonly object sync = new object();
        private Thread grabThread;
        private bool running;
        private bool disposed;

        /// <summary>
        /// Raised on the grab thread for every grabbed frame; Retrieve gets it.
        /// </summary>
        public event EventHandler ImageGrabbed;

        public bool FlipHorizontal { get; set; }

        /// <summary>
        /// Throws NullReferenceException when the camera cannot be opened. DirectShow exists only
        /// on Windows; elsewhere OpenCV picks the backend.
        /// </summary>
        public VideoCapture(int camIndex, API captureApi)
        {
            OpenCvSharp.VideoCaptureAPIs api = Environment.OSVersion.Platform == PlatformID.Win32NT
                ? (OpenCvSharp.VideoCaptureAPIs)captureApi : OpenCvSharp.VideoCaptureAPIs.ANY;
            capture = new OpenCvSharp.VideoCapture(camIndex, api);
            if (!capture.IsOpened())
            {
                capture.Dispose();
                throw new NullReferenceException("Unable to create capture from camera " + camIndex);
            }
        }

        public int Width
        {
            get { return (int)capture.Get(OpenCvSharp.VideoCaptureProperties.FrameWidth); }
        }

        public int Height
        {
            get { return (int)capture.Get(OpenCvSharp.VideoCaptureProperties.FrameHeight); }
        }

        public bool SetCaptureProperty(CapProp property, double value)
        {
            return capture.Set((OpenCvSharp.VideoCaptureProperties)property, value);
        }

        public void Start()
        {
            lock (sync)
            {
                running = true;
                if (grabThread == null)
                {
                    grabThread = new Thread(grabLoop) { IsBackground = true, Name = "VideoCapture grab" };
                    grabThread.Start();
                }
            }
        }

        /// <summary>
        /// Does not wait for the grab thread: a handler may be waiting on the caller's thread.
        /// </summary>
        public void Stop()
        {
            lock (sync)
            {
                running = false;
            }
        }

        public bool Retrieve(Mat image, int channel)
        {
            if (!capture.Retrieve(image.mat, channel))
            {
                return false;
            }
            if (FlipHorizontal)
            {
                OpenCvSharp.Cv2.Flip(image.mat, image.mat, OpenCvSharp.FlipMode.Y);
            }
            return true;
        }

        /// <summary>
        /// The camera is released at once, or by the grab thread when it ends.
        /// </summary>
        public void Dispose()
        {
            lock (sync)
            {
                running = false;
                disposed = true;
                if (grabThread == null)
                {
                    capture.Dispose();
                }
            }
        }

        private void grabLoop()
        {
            while (true)
            {
                lock (sync)
                {
                    if (!running)
                    {
                        grabThread = null;
                        if (disposed)
                        {
                            capture.Dispose();
                        }
                        return;
                    }
                }
                if (capture.Grab())
                {
                    ImageGrabbed?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    // The camera is gone or gives no more frames.
                    Stop();
                }
            }
        }
    }
}
