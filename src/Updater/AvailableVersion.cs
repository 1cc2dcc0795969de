namespace OpenSesameApp.Updater
{
    /// <summary>
    /// The version feed's content: the newest version and where its installer is.
    /// </summary>
    public class AvailableVersion
    {
        /// <summary>
        /// Compared with the running assembly's version, e.g. "1.2.0.0".
        /// </summary>
        public string version { get; set; }

        public string displayName { get; set; }

        public string news { get; set; }

        public string installerUrl { get; set; }
    }
}
