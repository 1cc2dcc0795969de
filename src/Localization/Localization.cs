namespace OpenSesameApp.Localization
{
    /// <summary>
    /// User-facing strings read from XAML with x:Static.
    /// </summary>
    public static class Localization
    {
        public static readonly string ACTION_BAR_CHANGE_POSITION = "Move the bar";
        public static readonly string ACTION_BAR_DONE_CHANGING_POSITION = "Done";
        public static readonly string ACTION_BAR_CANCEL_CHANGING_POSITION = "Cancel";
        public static readonly string ACTION_BAR_RESET_BAR_POSITION = "Reset";
    }
}
