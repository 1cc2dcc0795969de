using System.Configuration;
using OpenSesameApp.ActionSelectionMenu;

namespace OpenSesameApp.Properties
{
    /// <summary>
    /// The user's settings, kept per user by the default settings provider. Written by hand in the
    /// form the settings designer produces. Every type here converts to and from a string, so each
    /// setting is stored as text.
    /// </summary>
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("BASIC")]
        public SesameMenus ActionSelectionStyle
        {
            get { return (SesameMenus)this["ActionSelectionStyle"]; }
            set { this["ActionSelectionStyle"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public double ActionSelectionTimeSeconds
        {
            get { return (double)this["ActionSelectionTimeSeconds"]; }
            set { this["ActionSelectionTimeSeconds"] = value; }
        }

        /// <summary>
        /// Colour of the dwell ring. A System.Drawing colour, so the settings load without WPF.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0, 214, 34")]
        public System.Drawing.Color ActionTimerColor
        {
            get { return (System.Drawing.Color)this["ActionTimerColor"]; }
            set { this["ActionTimerColor"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool AlwaysClickMode
        {
            get { return (bool)this["AlwaysClickMode"]; }
            set { this["AlwaysClickMode"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool AutoDetectFace
        {
            get { return (bool)this["AutoDetectFace"]; }
            set { this["AutoDetectFace"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1.5")]
        public double ClickTimeSeconds
        {
            get { return (double)this["ClickTimeSeconds"]; }
            set { this["ClickTimeSeconds"] = value; }
        }

        /// <summary>
        /// Added to each side of the face rectangle, in face widths, to make the movement range.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("1.5")]
        public double HorizontalSensitivity
        {
            get { return (double)this["HorizontalSensitivity"]; }
            set { this["HorizontalSensitivity"] = value; }
        }

        /// <summary>
        /// Added to the top and bottom of the face rectangle, in face heights.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public double VerticalSensitivity
        {
            get { return (double)this["VerticalSensitivity"]; }
            set { this["VerticalSensitivity"] = value; }
        }

        /// <summary>
        /// Blank until the first start writes "PROD"; "DEV" resets every setting once.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string IsDevOrProd
        {
            get { return (string)this["IsDevOrProd"]; }
            set { this["IsDevOrProd"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Primary")]
        public OpenSesameApp.Displays.MultipleDisplaySupport MultipleDisplaySupport
        {
            get { return (OpenSesameApp.Displays.MultipleDisplaySupport)this["MultipleDisplaySupport"]; }
            set { this["MultipleDisplaySupport"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool NoClickMode
        {
            get { return (bool)this["NoClickMode"]; }
            set { this["NoClickMode"] = value; }
        }

        /// <summary>
        /// Where the action bar sits; -1 in either coordinate means not placed yet.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("-1, -1")]
        public System.Drawing.Point PauseControlPosition
        {
            get { return (System.Drawing.Point)this["PauseControlPosition"]; }
            set { this["PauseControlPosition"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool UpgradeRequired
        {
            get { return (bool)this["UpgradeRequired"]; }
            set { this["UpgradeRequired"] = value; }
        }

        /// <summary>
        /// Pixels the adaptive control region slides per frame while the face is past an edge.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("10")]
        public int adaptiveControlChangeSpeed
        {
            get { return (int)this["adaptiveControlChangeSpeed"]; }
            set { this["adaptiveControlChangeSpeed"] = value; }
        }

        /// <summary>
        /// Size of the adaptive control region as a part of the screen.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0.5")]
        public double adaptiveControlRatio
        {
            get { return (double)this["adaptiveControlRatio"]; }
            set { this["adaptiveControlRatio"] = value; }
        }

        /// <summary>
        /// A CursorControlModes value: 0 absolute, 1 adaptive.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int cursorControlMode
        {
            get { return (int)this["cursorControlMode"]; }
            set { this["cursorControlMode"] = value; }
        }

        /// <summary>
        /// Opacity of the dark overlay on the windows; 0 is off.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double darkMode
        {
            get { return (double)this["darkMode"]; }
            set { this["darkMode"] = value; }
        }

        /// <summary>
        /// Pixels the pointer may wander while a dwell still counts.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("30")]
        public double dwellRegionThreshold
        {
            get { return (double)this["dwellRegionThreshold"]; }
            set { this["dwellRegionThreshold"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool hideWindowOnTrackingStart
        {
            get { return (bool)this["hideWindowOnTrackingStart"]; }
            set { this["hideWindowOnTrackingStart"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool keepSesameAlwaysOn
        {
            get { return (bool)this["keepSesameAlwaysOn"]; }
            set { this["keepSesameAlwaysOn"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string preferredCameraName
        {
            get { return (string)this["preferredCameraName"]; }
            set { this["preferredCameraName"] = value; }
        }

        /// <summary>
        /// Key strings are read with SesameKeyGesture.fromString. The replacement keys take a
        /// single key with no modifier.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("F8")]
        public string replaceDwellKey
        {
            get { return (string)this["replaceDwellKey"]; }
            set { this["replaceDwellKey"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool replaceDwellKeyEnabled
        {
            get { return (bool)this["replaceDwellKeyEnabled"]; }
            set { this["replaceDwellKeyEnabled"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("F9")]
        public string replaceRightKey
        {
            get { return (string)this["replaceRightKey"]; }
            set { this["replaceRightKey"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool replaceRightKeyEnabled
        {
            get { return (bool)this["replaceRightKeyEnabled"]; }
            set { this["replaceRightKeyEnabled"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Ctrl+Alt+S")]
        public string startTrackingHotKey
        {
            get { return (string)this["startTrackingHotKey"]; }
            set { this["startTrackingHotKey"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool startTrackingHotKeyEnabled
        {
            get { return (bool)this["startTrackingHotKeyEnabled"]; }
            set { this["startTrackingHotKeyEnabled"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Ctrl+Alt+R")]
        public string restartTrackingHotKey
        {
            get { return (string)this["restartTrackingHotKey"]; }
            set { this["restartTrackingHotKey"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool restartTrackingHotKeyEnabled
        {
            get { return (bool)this["restartTrackingHotKeyEnabled"]; }
            set { this["restartTrackingHotKeyEnabled"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Ctrl+Alt+X")]
        public string stopTrackingHotKey
        {
            get { return (string)this["stopTrackingHotKey"]; }
            set { this["stopTrackingHotKey"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool stopTrackingHotKeyEnabled
        {
            get { return (bool)this["stopTrackingHotKeyEnabled"]; }
            set { this["stopTrackingHotKeyEnabled"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool showSesameOnTop
        {
            get { return (bool)this["showSesameOnTop"]; }
            set { this["showSesameOnTop"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool shownOnboarding
        {
            get { return (bool)this["shownOnboarding"]; }
            set { this["shownOnboarding"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool voiceCommandsEnabled
        {
            get { return (bool)this["voiceCommandsEnabled"]; }
            set { this["voiceCommandsEnabled"] = value; }
        }

        /// <summary>
        /// Address of the updater's version feed. Blank means updates are not looked for.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string UpdateFeedUrl
        {
            get { return (string)this["UpdateFeedUrl"]; }
            set { this["UpdateFeedUrl"] = value; }
        }
    }
}
