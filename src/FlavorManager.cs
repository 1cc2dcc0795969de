/*
 * Turns the static currentFlavor value into display strings: the enum member name as an
 * identifier, a window title that the About title reuses, and a short flavor label; a flavor not
 * covered by a switch throws.
 */
using System;

namespace OpenSesameApp
{
    class FlavorManager
    {
        public static AppFlavors currentFlavor;

        public static string UniqueId
        {
            // Enum.GetName returns null when currentFlavor holds a value that is not a defined
            // member.
            get { return Enum.GetName(typeof(AppFlavors), currentFlavor); }
        }

        public static string MainWindowTitle
        {
            get
            {
                switch (FlavorManager.currentFlavor)
                {
                    // OpenSesame and PRCVersion share one title; only AACCompanion differs.
                    case AppFlavors.OpenSesame:
                        return "Open Sesame";
                    case AppFlavors.PRCVersion:
                        return "Open Sesame";
                    case AppFlavors.AACCompanion:
                        return "Sesame AAC Companion";
                    default:
                        throw new Exception("Unsupported flavor - " + FlavorManager.currentFlavor);
                }
            }
        }

        public static string AboutTitle
        {
            get
            {
                return MainWindowTitle;
            }
        }

        public static string FlavorName
        {
            get
            {
                // Labels differ for every flavor, unlike the titles.
                switch (currentFlavor)
                {
                    case AppFlavors.OpenSesame:
                        return "Full";
                    case AppFlavors.AACCompanion:
                        return "AAC";
                    case AppFlavors.PRCVersion:
                        return "PRC";
                    default:
                        throw new Exception("Unsupported flavor - " + currentFlavor);
                }
            }
        }
    }
}
