using System.Windows.Controls;
using System.Windows.Input;

namespace OpenSesameApp.Onboarding
{
    // Trigger recording start and end.
    public delegate void ExerciseRequested(Page exercisePage);

    // Tell the parent we need to show the video player with the given file.
    public delegate void VideoRequested(string videoFileName);

    /// <summary>
    /// Pages that record an exercise implement this. The flag says whether tracking was running
    /// before the exercise started.
    /// </summary>
    internal interface OnboardingPageHasExercise
    {
        // Triggered when the page wants to start recording the exercise
        event ExerciseRequested onExerciseRequested;

        /// <summary>
        /// Called before recording so the page can prepare, given whether tracking was already
        /// running.
        /// </summary>
        void beforeSesameExerciseStarts(bool wasSesameRunning);

        void afterSesameExerciseEnds(bool wasSesameRunning);
    }

    internal interface OnboardingPageHasVideo
    {
        // Triggered when the page wants to show a video
        event VideoRequested onVideoRequested;
    }

    internal interface OnboardingPageAcceptsKeys
    {
        void handleKey(Key key);
    }
}
