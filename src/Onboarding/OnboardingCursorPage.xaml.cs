/*
 * Cursor tutorial page that raises onExerciseRequested with a new exercise page and
 * onVideoRequested with the pack URI of a movement GIF. Its exercise hooks disable clicking during
 * the exercise only when Sesame was not already running.
 */
using System.Windows.Controls;

namespace OpenSesameApp.Onboarding
{
    public partial class OnboardingCursorPage : Page, OnboardingPageHasExercise, OnboardingPageHasVideo
    {
        #region Event Handlers
        public event ExerciseRequested onExerciseRequested;
        public event VideoRequested onVideoRequested;

        #endregion

        public OnboardingCursorPage()
        {
            this.InitializeComponent();
        }

        private void LetMeTryButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // With no subscribers the null-conditional call does nothing.
            this.onExerciseRequested?.Invoke(new OnboardingCursorExercisePage());
        }

        private void ShowMeButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.onVideoRequested?.Invoke("pack://application:,,,/OpenSesameApp;component/Assets/Onboarding/Movement GIF.gif");
        }

        public void beforeSesameExerciseStarts(bool wasSesameRunning)
        {
            // This must be paired with afterSesameExerciseEnds using the same flag, or clicking
            // stays disabled.
            if (!wasSesameRunning) GlobalEvents.requestDisableClicking(true);
        }

        public void afterSesameExerciseEnds(bool wasSesameRunning)
        {
            if (!wasSesameRunning) GlobalEvents.requestDisableClicking(false);
        }
    }
}
