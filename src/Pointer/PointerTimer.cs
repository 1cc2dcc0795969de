/*
 * Wraps a Stopwatch as a millisecond timer whose stop also clears the elapsed time. After stop,
 * Elapsed reads 0 and the next start counts from zero, unlike a plain pause. startIfStopped can be
 * called repeatedly without disturbing a count already running, while restart zeroes the count and
 * runs it again in one call.
 */
using System.Windows.Forms;
using System.Diagnostics;

namespace OpenSesameApp.Pointer
{
    public class PointerTimer
    {
        private Stopwatch pointerStopWatch;


        public PointerTimer()
        {
            pointerStopWatch = new Stopwatch();
        }

       

        /// <summary>
        /// Elapsed time in milliseconds
        /// </summary>
        public long Elapsed
        {
            get { return pointerStopWatch.ElapsedMilliseconds; }
        }

        public bool IsRunning
        {
            get { return pointerStopWatch.IsRunning; }
        }

        public void start()
        {
            pointerStopWatch.Start();
        }

        public void stop()
        {
            pointerStopWatch.Stop();
            reset();
        }

        public void reset()
        {
            pointerStopWatch.Reset();
        }

        public void restart()
        {
            pointerStopWatch.Restart();
        }

        /// <summary>
        /// Calls start if the timer is stopped.  Else it continues to run
        /// </summary>
        public void startIfStopped()
        {
            if (!IsRunning)
                this.start();
        }

    }
}
