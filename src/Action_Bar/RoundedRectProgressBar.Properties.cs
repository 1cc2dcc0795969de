namespace OpenSesameApp.Action_Bar
{
    /// <summary>
    /// Values its XAML use sets. The outline itself is laid out from the control's own size when
    /// it loads (layoutSegments).
    /// </summary>
    public partial class RoundedRectProgressBar
    {
        private double percent;

        public double Radius { get; set; }

        public double ProgressMeasureHeight { get; set; }

        public double ProgressMeasureWidth { get; set; }

        /// <summary>
        /// Progress in percent, 0..100; applied once the outline has been laid out.
        /// </summary>
        public double Percent
        {
            get { return percent; }
            set
            {
                percent = value;
                if (totalLength > 0)
                {
                    setProgress(value / 100);
                }
            }
        }
    }
}
