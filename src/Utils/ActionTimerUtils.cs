using OpenSesameApp.Action_Bar;

namespace OpenSesameApp.Utils
{
    public static class ActionTimerUtils
    {
        /// <summary>
        /// The bar's Progress follows the timer from now on.
        /// </summary>
        public static void attachActionTimer(RoundedRectProgressBar bar, ActionTimer timer)
        {
            timer.ProgressChanged += (progress) => bar.Progress = progress;
        }

        public static void attachActionTimer(CircularProgressBar bar, ActionTimer timer)
        {
            timer.ProgressChanged += (progress) => bar.Progress = progress;
        }
    }
}
