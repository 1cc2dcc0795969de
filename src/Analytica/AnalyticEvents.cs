/*
 * Holds the event names that actions pass to Analytics.Instance.TrackAsync; for example,
 * ScrollSelected is sent when scrolling starts, and DragSelected is sent by both drag actions. The
 * names are string constants, so they are compiled into each caller, and changing one changes what
 * is reported. The Property alias pairs a string key with an object value.
 */
using System.Collections.Generic;

namespace OpenSesameApp.Analytica
{
    using Property = System.Collections.Generic.KeyValuePair<string, object>;

    internal static class AnalyticEvents
    {
        public const string ApplicationLaunched = "Application Launched";
        public const string InstallationIDAdded = "Installation ID Added";
        public const string RegisteredInstallation = "Registered Installation";
        public const string RegisteredPurchase = "User Registered Purchase";
        public const string Uptime = "Uptime";
        public const string AlwaysClickSelected = "Always Click Selected";
        public const string LeftClickSelected = "Left Click Selected";
        public const string RightClickSelected = "Right Click Selected";
        public const string DoubleClickSelected = "Double Click Selected";
        public const string DragSelected = "Drag Selected";
        public const string ScrollSelected = "Scroll Selected";
        public const string RepositionSelected = "Reposition Selected";
        public const string BackSelected = "Back Selected";
        public const string OpenCameraClicked = "Open Camera Clicked";
        public const string OpenCameraClickedCamNumber = "Camera Number";
        public const string StartTrackingClicked = "Start Tracking Clicked";
        public const string StartTrackingClickedAutoDetectFace = "Auto Detect Face";
        public const string StopTrackingHotKeyPressed = "Stop Tracking HotKey Pressed";
        public const string FinishedHorizontalCalibration = "Finished Horizontal Calibration";
        public const string FinishedVerticalCalibration = "Finished Vertical Calibration";
    }
}
