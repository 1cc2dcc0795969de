using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using OpenSesameApp.KeyListeners;

namespace OpenSesameApp
{
    /// <summary>
    /// Plain controls bound to the settings the program reads. Settings that need more than a new
    /// value (dark mode, keep-always-on, voice commands, keys) are applied through the main window
    /// while this window is open, and everything is saved when it closes.
    /// </summary>
    public partial class SettingsWindow : Window
    {
        private readonly MainWindow mainWindow;
        private readonly CalibrationManager.CalibrationFinishedMeasuring calibrationFinished;
        private readonly CalibrationManager.CalibrationAborted calibrationAborted;

        /// <summary>
        /// The two callbacks, when given, also hear the result of the sensitivity measurement.
        /// </summary>
        public SettingsWindow(MainWindow mainWindow,
                              CalibrationManager.CalibrationFinishedMeasuring calibrationFinished,
                              CalibrationManager.CalibrationAborted calibrationAborted)
        {
            InitializeComponent();

            this.mainWindow = mainWindow;
            this.calibrationFinished = calibrationFinished;
            this.calibrationAborted = calibrationAborted;

            txtStartTrackingHotKey.Text = Properties.Settings.Default.startTrackingHotKey;
            txtRestartTrackingHotKey.Text = Properties.Settings.Default.restartTrackingHotKey;
            txtStopTrackingHotKey.Text = Properties.Settings.Default.stopTrackingHotKey;
            txtReplaceDwellKey.Text = Properties.Settings.Default.replaceDwellKey;
            txtReplaceRightKey.Text = Properties.Settings.Default.replaceRightKey;

            // Without speech recognition the main window has no manager and keeps the setting off.
            chkVoiceCommands.IsEnabled = mainWindow.voiceCommandsManager != null;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Only a shown window follows the settings; one built just for the sensitivity
            // measurement never loads, so it never subscribes.
            Properties.Settings.Default.PropertyChanged += SettingChanged;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Closing raises no LostFocus; clearing the focus commits the box being edited.
            FocusManager.SetFocusedElement(this, null);
            Properties.Settings.Default.PropertyChanged -= SettingChanged;
            Properties.Settings.Default.Save();
        }

        private void SettingChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "darkMode":
                    mainWindow.updateDarkMode();
                    break;
                case "keepSesameAlwaysOn":
                    if (Properties.Settings.Default.keepSesameAlwaysOn)
                    {
                        mainWindow.createWatchdogWatcher();
                    }
                    else
                    {
                        mainWindow.killWatchdogWatcher();
                    }
                    break;
                case "voiceCommandsEnabled":
                    if (mainWindow.voiceCommandsManager != null)
                    {
                        if (Properties.Settings.Default.voiceCommandsEnabled)
                        {
                            mainWindow.voiceCommandsManager.startVoiceRecognition();
                        }
                        else
                        {
                            mainWindow.voiceCommandsManager.stopVoiceRecognition();
                        }
                    }
                    break;
                case "startTrackingHotKey":
                case "startTrackingHotKeyEnabled":
                case "restartTrackingHotKey":
                case "restartTrackingHotKeyEnabled":
                case "stopTrackingHotKey":
                case "stopTrackingHotKeyEnabled":
                case "replaceDwellKey":
                case "replaceDwellKeyEnabled":
                case "replaceRightKey":
                case "replaceRightKeyEnabled":
                    mainWindow.setupKeyboardListenersAccordingToState();
                    break;
            }
        }

        /// <summary>
        /// A key text box names its setting in Tag. Text that is not a key (or, for the two key
        /// replacements, a key with modifiers, which the key listener refuses) is put back to the
        /// saved key.
        /// </summary>
        private void keyTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            string settingName = (string)textBox.Tag;
            SesameKeyGesture gesture = SesameKeyGesture.fromString(textBox.Text);
            bool isKeyReplacement = settingName.StartsWith("replace");

            if (gesture == null || (isKeyReplacement && gesture.Modifiers != ModifierKeys.None))
            {
                textBox.Text = (string)Properties.Settings.Default[settingName];
                return;
            }

            textBox.Text = gesture.ToString();
            if (textBox.Text != (string)Properties.Settings.Default[settingName])
            {
                Properties.Settings.Default[settingName] = textBox.Text;
            }
        }

        private void btnConfigureActionBar_Click(object sender, RoutedEventArgs e)
        {
            // During a run the bar is moved by dwelling on its tab instead.
            if (mainWindow.isSesameRunning())
            {
                return;
            }
            mainWindow.actionBar.configurePosition();
        }

        /// <summary>
        /// Runs the sensitivity measurement; the measured ranges become the sensitivities.
        /// </summary>
        public void BtnCalibrateSensitivity_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.requestMeasureSensitivity((double horizontalRange, double verticalRange) =>
            {
                Properties.Settings.Default.HorizontalSensitivity = horizontalRange;
                Properties.Settings.Default.VerticalSensitivity = verticalRange;
                Properties.Settings.Default.Save();
                calibrationFinished?.Invoke(horizontalRange, verticalRange);
            },
            () =>
            {
                calibrationAborted?.Invoke();
            });
        }
    }
}
