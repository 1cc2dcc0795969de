/*
 * Groups small enums for tracking state, app variant, speech errors, subscription, calibration
 * kind and hotkey modifiers.
 */
using System;

namespace OpenSesameApp
{
    public enum State
    {
        UNINITIALIZED,
        CENTER,
        LEARNING,
        LEFT_RIGHT,
        UP_DOWN,
        FACE_LOST,
        FINISHED
    }

    internal enum AppFlavors
    {
        OpenSesame,
        AACCompanion,
        PRCVersion
    }

    public enum SpeechRecognitionError
    {
        NoError,
        LanguageNotSupported,
        NoMicrophone,
        GeneralError
    }

    public enum SubscriptionType
    {
        Trial,
        Activated
    }

    public enum CalibrationType
    {
        InitialCalibration,
        Repositioning,
        MeasureSensitivity
    }

    /// <summary>
    /// The values are powers of two, so modifiers combine with OR; Control | Shift is 0x6.
    /// </summary>
    [Flags]
    public enum HotKeyModifiers
    {
        Alt = 0x1,
        Control = 0x2,
        Shift = 0x4,
        WindowsKey = 0x8
    }
}
