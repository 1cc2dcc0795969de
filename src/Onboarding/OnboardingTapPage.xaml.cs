/*
 * Onboarding page for the click step that raises events asking the hosting window to open the tap
 * exercise or the click animation. While the exercise runs it hides every action except No_Action
 * and Click and turns off action drilldown. If Sesame was not running beforehand, that limiting is
 * instead attached to the interface-window-added event. afterSesameExerciseEnds restores all
 * actions and detaches the handler.
 */
using OpenSesameApp.Properties;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace OpenSesameApp.Onboarding
{
    /// <summary>
    /// Interaction logic for OnboardingTapPage.xaml
    /// </summary>
    public partial class OnboardingTapPage : Page, OnboardingPageHasExercise, OnboardingPageHasVideo
    {
        private bool wasSesameRunning;

        public OnboardingTapPage()
        {
            InitializeComponent();
            
            // In the AACCompanion flavor the instruction text is replaced with a hold-still
            // description and the show-me button is hidden.
            if (FlavorManager.currentFlavor == AppFlavors.AACCompanion)
            {
                txtClickInstuctions.Text = "Clicking is performed by holding still\nabove the desired element";
                btnShowMe.Visibility = Visibility.Hidden;
            }
        }

        public event ExerciseRequested onExerciseRequested;
        public event VideoRequested onVideoRequested;

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            onExerciseRequested?.Invoke(new OnboardingTapExercisePage());
        }

        private void ShowMeButton_Click(object sender, RoutedEventArgs e)
        {
            onVideoRequested?.Invoke("pack://application:,,,/OpenSesameApp;component/Assets/Onboarding/Click GIF.gif");
        }

        public void beforeSesameExerciseStarts(bool wasSesameRunning)
        {
            this.wasSesameRunning = wasSesameRunning;

            if (wasSesameRunning)
            {
                limitActions();
            }
            else
            {
                // With Sesame not yet running, the limiting is applied each time an interface
                // window is added instead of immediately.
                GlobalEvents.onInterfaceWindowAdded += limitActions;
            }
        }

        public void afterSesameExerciseEnds(bool wasSesameRunning)
        {
            returnActions();
            // The handler is removed under the same condition it was added, so callers must pass
            // the same flag to both methods.
            if (!wasSesameRunning)
            {
                GlobalEvents.onInterfaceWindowAdded -= limitActions;
            }
        }


        private void limitActions()
        {
            GlobalEvents.requestHideActionsExcluding(
                new List<string>()
                {
                        "No_Action",
                        "Click"
                });
                // Drilldown is disabled together with the hidden actions; returnActions reverses
                // both.
                GlobalEvents.requestdisableActionDrilldown(true);
        }

        private void returnActions()
        {
            GlobalEvents.requestShowAllActions();
            GlobalEvents.requestdisableActionDrilldown(false);
        }
    }
}
