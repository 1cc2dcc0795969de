/*
 * Shows an About window whose version label switches between a short and a full assembly version
 * when clicked. It opens the clicked support link through the system shell and can open the
 * onboarding window again.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Diagnostics;
using OpenSesameApp.Onboarding;
using System.Reflection;

namespace OpenSesameApp
{
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
            // The window is its own binding context, so bindings in its markup can reach
            // VersionString and FullVersionString.
            DataContext = this;
        }

        private void linkSupportEmail_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Passes the link's absolute URI to Process.Start so the system opens it with its
            // default handler. Marking the event Handled stops any further navigation.
            Process.Start(e.Uri.AbsoluteUri);
            e.Handled = true;
        }

        public string VersionString
        {
            get
            {
                Version version = Assembly.GetExecutingAssembly().GetName().Version;
                return $"Version {version.Major}.{version.Minor / 10}.{version.Minor % 10}";
            }
        }

        public string FullVersionString
        {
            get
            {
                Version version = Assembly.GetExecutingAssembly().GetName().Version;
                return $"Version {version.ToString()}";
            }
        }


        /// <summary>
        /// Records which string lblVersion is showing. Each click on the label flips this flag and
        /// swaps the text.
        /// </summary>
        private bool showingFullVersion = false;

        private void LblVersion_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (showingFullVersion)
            {
                showingFullVersion = false;
                lblVersion.Content = VersionString;
            }
            else
            {
                showingFullVersion = true;
                lblVersion.Content = FullVersionString;
            }
        }

        private void showOnboarding(object sender, RoutedEventArgs e)
        {
            new OnboardingWindow().openOnboardingWindow();
        }
    }
}
