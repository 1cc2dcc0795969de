/*
 * Hosts five onboarding pages in a frame and moves between them with Back, Next, the page radio
 * buttons or Escape, with updatePageNumberChanged keeping the buttons and radio selection in step
 * with currentPage. Pages that offer exercises or videos raise events handled here. An exercise
 * replaces the current page in the frame and starts Sesame if it was off. Next, Skip or Escape
 * leaves it, stopping Sesame again if this window started it, then navigates back. Closing runs a
 * fade-out first, and the static fields record whether an onboarding window is shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Speech.Recognition;
using Microsoft.Win32;
using OpenSesameApp.Properties;
using System.Resources;
using Serilog;
using OpenSesameApp.Localization;
using OpenSesameApp.Onboarding;

namespace OpenSesameApp.Onboarding
{
    /// <summary>
    /// Interaction logic for OnboardingWindow.xaml
    /// </summary>
    public partial class OnboardingWindow : Window
    {
        /// <summary>
        /// Fixed page order; the radio buttons' Tag values are parsed as indexes into this array.
        /// </summary>
        Page[] onboardingPages;
        int currentPage;
        /// <summary>
        /// True while an exercise is in the frame; Next, Skip and Escape then leave the exercise
        /// before anything else.
        /// </summary>
        bool isExercisePage;
        /// <summary>
        /// Whether Sesame was running when the exercise began, so leaving only stops what the
        /// exercise started.
        /// </summary>
        bool wasSesameRunning;
        public static bool isOnboardingShown = false;
        public static OnboardingWindow activeOnboardingWindow = null;

        private OnboardingWelcomePage welcomePage = new OnboardingWelcomePage();
        private OnboardingCursorPage cursorPage = new OnboardingCursorPage();
        private OnboardingTapPage tapPage = new OnboardingTapPage();
        private OnboardingASMPage asmPage = new OnboardingASMPage();
        private OnboardingDonePage donePage = new OnboardingDonePage();
        
        

        public OnboardingWindow()
        {
            InitializeComponent();

            onboardingPages = new Page[] { welcomePage, cursorPage, tapPage, asmPage, donePage };

            cursorPage.onExerciseRequested += showExercisePage;
            cursorPage.onVideoRequested += showVideo;
            tapPage.onExerciseRequested += showExercisePage;
            tapPage.onVideoRequested += showVideo;

            // Brings this window back to the front whenever an interface window is added; the
            // handler is removed when the fade-out completes.
            GlobalEvents.onInterfaceWindowAdded += CalibrationFinised;
        }

        private void CalibrationFinised()
        {
            Activate();
        }
        

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            currentPage = 0;
            obPageFrame.Navigate(onboardingPages[0]);
            updatePageNumberChanged();

            SystemHelpers.bringWindowToTop(this);

        }

        private void BtnSkip_Click(object sender, RoutedEventArgs e)
        {
            if (isExercisePage)
            {
                leaveExercisePage();
            }
            // Any running exercise is left first so Sesame and the page's action limits are
            // restored before closing.
            fadeOutAndClose();
        }

        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            if (currentPage == 0)
            {
                return;
            }
            currentPage--;

            obPageFrame.Navigate(onboardingPages[currentPage]);
            updatePageNumberChanged();
        }

        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            if (isExercisePage)
            {
                leaveExercisePage();
                return;
            }

            // On the last page Next acts as Done and closes the window.
            if (currentPage == onboardingPages.Length - 1)
            {
                fadeOutAndClose();
                return;
            }

            currentPage++;
            obPageFrame.Navigate(onboardingPages[currentPage]);
            updatePageNumberChanged();
        }

        private void updatePageNumberChanged()
        {
            // Back button
            btnBack.Visibility = currentPage == 0 ? Visibility.Hidden : Visibility.Visible;

            // Next / Done button
            btnNext.Content = currentPage == onboardingPages.Length - 1 ? "DONE" : "NEXT";

            // Update the radio buttons
            foreach (RadioButton rb in this.FindDescendants<RadioButton>(e => e.GroupName == "PageIndex", false))
            {
                // Each radio button's Tag holds its page index as a string, which int.Parse
                // converts.
                rb.IsChecked = int.Parse((string)rb.Tag) == currentPage;
            }
        }

        public void openOnboardingWindow()
        {
            // The grid starts transparent so the fadeIn storyboard animates it into view.
            mainGrid.Opacity = 0;
            this.Show();
            fadeIn();
            isOnboardingShown = true;
            activeOnboardingWindow = this;
        }

        public void fadeIn()
        {
            ((Storyboard)this.FindResource("fadeIn")).Begin(mainGrid);
        }

        public void fadeOutAndClose()
        {
            Storyboard storyboard = ((Storyboard)this.FindResource("fadeOut"));
            // Closing, unsubscribing and clearing the static state happen only after the fade-out
            // finishes.
            storyboard.Completed += new EventHandler(delegate (object o, EventArgs e)
            {
                this.Close();
                GlobalEvents.onInterfaceWindowAdded -= CalibrationFinised;
                isOnboardingShown = false;
                activeOnboardingWindow = null;
            });
            storyboard.Begin(mainGrid);
        }

        private void PageIndexRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rb = (RadioButton)sender;
            // Checked can fire before the constructor has filled onboardingPages, and such calls
            // are ignored.
            if (onboardingPages == null)
            {
                return;
            }
            
            currentPage = Int32.Parse((string)rb.Tag);
            obPageFrame.Navigate(onboardingPages[currentPage]);
            updatePageNumberChanged();
        }

        private void showExercisePage(Page exercisePage)
        {
            isExercisePage = true;
            // Captured here so leaveExercisePage knows whether to stop Sesame.
            wasSesameRunning = Application.Current.sesameMainWindow().isSesameRunning();
            PageIndicator.Visibility = Visibility.Hidden;
            lblExitInstructions.Visibility = Visibility.Visible;
            btnBack.Visibility = Visibility.Hidden;
            btnNext.Content = "Done";
            obPageFrame.Navigate(exercisePage);
            ((OnboardingPageHasExercise)onboardingPages[currentPage]).beforeSesameExerciseStarts(wasSesameRunning);
            if (!wasSesameRunning)
            {
                GlobalEvents.requestStartSesame(false);
            }
            
        }

        private void leaveExercisePage()
        {
            // Sesame is stopped only if it was off when the exercise began.
            if (!wasSesameRunning)
            {
                GlobalEvents.requestStopSesame();
                wasSesameRunning = false;
            }
            ((OnboardingPageHasExercise)onboardingPages[currentPage]).afterSesameExerciseEnds(wasSesameRunning);
            // GoBack returns the frame to the page that opened the exercise.
            obPageFrame.GoBack();
            updatePageNumberChanged();
            PageIndicator.Visibility = Visibility.Visible;
            lblExitInstructions.Visibility = Visibility.Hidden;
            isExercisePage = false;
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                if (isExercisePage)
                {
                    leaveExercisePage();
                    return;
                }

                fadeOutAndClose();
                return;
            }

            // Keys other than Escape go to the frame's current page if it accepts keys.
            if (obPageFrame.Content is OnboardingPageAcceptsKeys)
            {
                ((OnboardingPageAcceptsKeys)obPageFrame.Content).handleKey(e.Key);
            }
        }

        private void showVideo(string videoFileName)
        {

            // The URI comes from the requesting page, and the animation loops until the overlay is
            // closed.
            WpfAnimatedGif.ImageBehavior.SetAnimatedSource(imgVideo, new BitmapImage(new Uri(videoFileName)));
            WpfAnimatedGif.ImageBehavior.SetRepeatBehavior(imgVideo, System.Windows.Media.Animation.RepeatBehavior.Forever);



            videoGrid.Visibility = Visibility.Visible;
            ((Storyboard)this.FindResource("fadeIn")).Begin(videoGrid);
        }

        private void BtnExitVideo_Click(object sender, RoutedEventArgs re)
        {
            // The video overlay is hidden only once its fade-out completes.
            Storyboard storyboard = ((Storyboard)this.FindResource("fadeOut"));
            storyboard.Completed += new EventHandler(delegate (object s, EventArgs e)
            {
                videoGrid.Visibility = Visibility.Hidden;
            });
            storyboard.Begin(videoGrid);
        }
    }
}
