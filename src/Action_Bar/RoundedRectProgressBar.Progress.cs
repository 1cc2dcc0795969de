namespace OpenSesameApp.Action_Bar
{
    /// <summary>
    /// RoundedRectProgressBar
    /// </summary>
    public partial class RoundedRectProgressBar
    {
        /// <summary>
        /// Sets the Progress
        /// </summary>
        public double Progress
        {
            set
            {
                this.setProgress(value);
            }
        }
    }
}
