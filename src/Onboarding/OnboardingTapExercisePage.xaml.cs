/*
 * Runs an onboarding exercise in which each click on the butterfly button plays a twinkle sound,
 * leaves a randomly sized and rotated flowers image where the butterfly sat, and flies the
 * butterfly to a random spot a minimum distance away. Each flight first turns the butterfly toward
 * its target for one second, then moves it there over the next second, with the flapping GIF
 * playing until the storyboard completes. The inFlight flag is set when a flight starts and
 * cleared when it completes, which stops the hover handlers from swapping the image mid-flight. In
 * the AACCompanion flavor the instruction text asks for hovering instead of clicking.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Media;
using WpfAnimatedGif;

namespace OpenSesameApp.Onboarding
{
    /// <summary>
    /// Interaction logic for OnboardingTapExercisePage.xaml
    /// </summary>
    public partial class OnboardingTapExercisePage : Page
    {
        private Random random = new Random();
        private BitmapImage butterFlyStaticSource = new BitmapImage(new Uri("pack://application:,,,/OpenSesameApp;component/Assets/Onboarding/ob_butterfly_static.png"));
        private BitmapImage butterFlyPressedSource = new BitmapImage(new Uri("pack://application:,,,/OpenSesameApp;component/Assets/Onboarding/ob_butterfly_pressed.png"));
        private BitmapImage butterFlyFlappingSource = new BitmapImage(new Uri("pack://application:,,,/OpenSesameApp;component/Assets/Onboarding/ob_butterfly.gif"));
        private BitmapImage flowersSource = new BitmapImage(new Uri("pack://application:,,,/OpenSesameApp;component/Assets/Onboarding/ob_flowers.png"));

        /// <summary>
        /// Gap in pixels kept between the butterfly and each edge of the play area when a new
        /// position is chosen.
        /// </summary>
        private const int butterflyMargin = 20;
        /// <summary>
        /// Minimum distance in pixels between the old and new butterfly centers; getNextRandomPlace
        /// keeps drawing positions until one meets it.
        /// </summary>
        private const int butterflyMinFlight = 200;

        private SoundPlayer soundPlayer;

        private bool inFlight = false;

        public OnboardingTapExercisePage()
        {
            InitializeComponent();
            if (FlavorManager.currentFlavor == AppFlavors.AACCompanion)
            {
                txtClickInstructions.Text = "Hover the cursor over the butterfly until the progress circle fills up";
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            PlayWavResource(Properties.Resources.butterfly_twinkle);
            addFlowers();
            moveButterfly();
        }

        private void moveButterfly()
        {
            inFlight = true;
            ImageBehavior.SetAnimatedSource(imgButterfly, butterFlyFlappingSource);
            ImageBehavior.SetRepeatBehavior(imgButterfly, RepeatBehavior.Forever);

            int newLeft, newTop;
            Point currentCenter, newCenter;
            getNextRandomPlace(out newLeft, out newTop, out currentCenter, out newCenter);
            
            Vector fromCurrentToNewVector = newCenter - currentCenter;
            // The angle is measured from straight up, (0,-1), and negated for the RotateTransform.
            // For a target due right the vector is (1,0), AngleBetween gives -90, and the
            // resulting 90-degree rotation turns the upward reference clockwise to point right.
            double flightAngle = - Vector.AngleBetween(fromCurrentToNewVector, new Vector(0, -1));

            animateButterflyFlight(newLeft, newTop, flightAngle);
        }

        private void getNextRandomPlace(out int newX, out int newY, out Point currentCenter, out Point newCenter)
        {
            currentCenter = new Point(Canvas.GetLeft(btnButterfly) + btnButterfly.Width / 2, Canvas.GetTop(btnButterfly) + btnButterfly.Height / 2);
            // Draws candidate positions until the new center is at least butterflyMinFlight pixels
            // from the current one.
            do
            {
                // The upper bound of Random.Next is exclusive, so with a 400-wide area, an 80-wide
                // button and a margin of 20, newX falls in 20..299 and the button's right edge
                // stays at least 21 pixels inside.
                newX = random.Next(butterflyMargin, (int)(butterflyPlayArea.ActualWidth - btnButterfly.Width - butterflyMargin));
                newY = random.Next(butterflyMargin, (int)(butterflyPlayArea.ActualHeight - btnButterfly.Height - butterflyMargin));
                newCenter = new Point(newX + btnButterfly.Width / 2, newY + btnButterfly.Height / 2);
            }
            while(newCenter.distanceFrom(currentCenter) < butterflyMinFlight);
        }

        private void addFlowers()
        {
            Image flowers = new Image();
            flowers.Source = flowersSource;
            flowers.Width = random.Next(60, 120);
            // Keeps the source's aspect ratio; for example, a source twice as wide as tall at
            // Width 90 gives Height 45.
            flowers.Height = flowers.Source.Height / flowers.Source.Width * flowers.Width;
            flowers.RenderTransformOrigin = new Point(.5, .5);
            RotateTransform rotTransform = new RotateTransform(random.Next(360));
            flowers.RenderTransform = rotTransform;
            butterflyPlayArea.Children.Add(flowers);
            // Centers the flowers on the butterfly's current spot, which is why Button_Click calls
            // addFlowers before moveButterfly starts changing Canvas.Left and Canvas.Top.
            Canvas.SetLeft(flowers, Canvas.GetLeft(btnButterfly) + (btnButterfly.Width - flowers.Width) / 2);
            Canvas.SetTop(flowers, Canvas.GetTop(btnButterfly) + (btnButterfly.Height - flowers.Height) / 2);
        }

        private void animateButterflyFlight(int newLeft, int newTop, double flightAngle)
        {
            TimeSpan moveAfterTwirl = TimeSpan.FromSeconds(1);
            TimeSpan length = TimeSpan.FromSeconds(1);

            Storyboard story = new Storyboard();

            DoubleAnimation move1 = new DoubleAnimation(flightAngle, moveAfterTwirl);
            Storyboard.SetTarget(move1, btnButterfly);
            // This path resolves only if the button's RenderTransform is a RotateTransform.
            Storyboard.SetTargetProperty(move1, new PropertyPath("(UIElement.RenderTransform).(RotateTransform.Angle)"));

            DoubleAnimation move2 = new DoubleAnimation(newTop, length);
            Storyboard.SetTarget(move2, btnButterfly);
            Storyboard.SetTargetProperty(move2, new PropertyPath("(Canvas.Top)"));
            // The position animations wait for the one-second turn, so the butterfly faces its
            // target before it travels.
            move2.BeginTime = moveAfterTwirl;
            
            DoubleAnimation move3 = new DoubleAnimation(newLeft, length);
            Storyboard.SetTarget(move3, btnButterfly);
            Storyboard.SetTargetProperty(move3, new PropertyPath("(Canvas.Left)"));
            move3.BeginTime = moveAfterTwirl;

            story.Children.Add(move1);
            story.Children.Add(move2);
            story.Children.Add(move3);

            // Creates a lambda function to execute at butterfly flight finish:
            story.Completed += (object s, EventArgs e) =>
            {
                // Runs once all three animations end, about two seconds after Begin; the animated
                // angle and position keep their end values.
                ImageBehavior.SetAnimatedSource(imgButterfly, butterFlyStaticSource);
                inFlight = false;
            };

            story.Begin();
        }

        private void PlayWavResource(System.IO.Stream stream)
        {
            // Check if another sound is playing, stop it if so.
            if (soundPlayer != null)
            { 
                // Stops and disposes the earlier player, so a quick second click restarts the
                // sound instead of layering it.
                soundPlayer.Stop();
                soundPlayer.Dispose();
                soundPlayer = null;
            }

            // Here, we use the sound in our resources
            if (stream == null)
                return;

            // Rewinds the stream so a resource that was read on an earlier click plays from its
            // start.
            stream.Position = 0;
            soundPlayer = new System.Media.SoundPlayer(stream);
            soundPlayer.Play();
        }

        private void BtnButterfly_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (!inFlight)
                ImageBehavior.SetAnimatedSource(imgButterfly, butterFlyPressedSource);
        }

        private void BtnButterfly_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (!inFlight) 
                ImageBehavior.SetAnimatedSource(imgButterfly, butterFlyStaticSource);
        }
    }
}
