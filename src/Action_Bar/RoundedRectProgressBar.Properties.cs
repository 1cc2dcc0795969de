namespace OpenSesameApp.Action_Bar
{
    /// <summary>
    /// Values its XAML use sets. The outline itself is laid out from the control's own size when
    /// it loads (layoutSegments), and its progress is set through Progress.
    /// </summary>
    public partial class RoundedRectProgressBar
    {
        public double Radius { get; set; }

        public double ProgressMeasureHeight { get; set; }

        public double ProgressMeasureWidth { get; set; }

        /// <summary>
        /// Progress in percent as the XAML gives it (always 0, before the outline exists).
        /// </summary>
        public double Percent { get; set; }
    }
}
