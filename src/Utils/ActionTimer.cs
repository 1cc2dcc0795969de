using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;

namespace OpenSesameApp.Utils
{
    /// <summary>
    /// Dwell timer: ticks every Interval ms on the UI thread, reports the elapsed part of
    /// ActionInterval (0..1) to the attached progress bars, and raises ActionIntervalOver once the
    /// full interval has passed. It then stops and resets the progress to 0.
    /// </summary>
    public class ActionTimer
    {
        public event Action ActionIntervalOver;

        /// <summary>
        /// Progress 0..1 for the bars attached through ActionTimerUtils.
        /// </summary>
        internal event Action<double> ProgressChanged;

        private readonly DispatcherTimer timer;
        private readonly Stopwatch stopwatch = new Stopwatch();
        private double? actionInterval;

        public ActionTimer()
        {
            timer = new DispatcherTimer(DispatcherPriority.Normal, Application.Current.Dispatcher);
            timer.Interval = TimeSpan.FromMilliseconds(50);
            timer.Tick += timer_Tick;
        }

        /// <summary>
        /// Tick period in ms.
        /// </summary>
        public int Interval
        {
            get { return (int)timer.Interval.TotalMilliseconds; }
            set { timer.Interval = TimeSpan.FromMilliseconds(value); }
        }

        /// <summary>
        /// Full dwell time in ms. Unless set, the click dwell time of the settings.
        /// </summary>
        public double ActionInterval
        {
            get { return actionInterval ?? Properties.Settings.Default.ClickTimeSeconds * 1000; }
            set { actionInterval = value; }
        }

        /// <summary>
        /// Starts the dwell from zero, also when it is already running.
        /// </summary>
        public void Start()
        {
            stopwatch.Restart();
            ProgressChanged?.Invoke(0);
            timer.Start();
        }

        public void Stop()
        {
            timer.Stop();
            stopwatch.Reset();
            ProgressChanged?.Invoke(0);
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            double progress = stopwatch.ElapsedMilliseconds / ActionInterval;
            if (progress >= 1)
            {
                Stop();
                ActionIntervalOver?.Invoke();
            }
            else
            {
                ProgressChanged?.Invoke(progress);
            }
        }
    }
}
