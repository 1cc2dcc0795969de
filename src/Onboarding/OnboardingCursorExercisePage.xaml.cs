/*
 * Onboarding exercise page that starts cursor sensitivity calibration on a mouse-up or when the C
 * key is passed to handleKey.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace OpenSesameApp.Onboarding
{
    public partial class OnboardingCursorExercisePage : Page, OnboardingPageAcceptsKeys
    {
        public OnboardingCursorExercisePage()
        {
            this.InitializeComponent();
            Console.WriteLine("Entered Exercise page");
        }

        void measureSensitivity_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.measureSensitivity();
        }

        /// <summary>
        /// Keys other than C are ignored.
        /// </summary>
        public void handleKey(Key key)
        {
            if(key == Key.C)
            {
              this.measureSensitivity();
            }
        }

        private void measureSensitivity()
        {
            // Each call builds a new SettingsWindow owned by the main window and invokes its
            // calibrate handler directly, with null event args.
            SettingsWindow settingsWindow = new SettingsWindow(SystemExtensions.sesameMainWindow(System.Windows.Application.Current), null, null);
            settingsWindow.BtnCalibrateSensitivity_Click(this, null);
        }

    }

}
