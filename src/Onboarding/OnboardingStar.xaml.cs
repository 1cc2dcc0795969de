/*
 * Star control that highlights on hover and plays a drum sample. Color, DrumNumber and Rotate are
 * dependency properties, so XAML can set or bind them. Mouse enter fills the star white, shows the
 * selected image and plays the WAV chosen by DrumNumber. Mouse leave restores the Color fill and
 * hides the image. One SoundPlayer field is kept so each new hover stops and disposes the previous
 * sound before starting its own.
 */
using System.IO;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace OpenSesameApp.Onboarding
{
    public partial class OnboardingStar : UserControl
    {
        public Color Color
        {
            get
            {
                return (Color)this.GetValue(ColorProperty);
            }
            set
            {
                this.SetValue(ColorProperty, value);
            }
        }

        /// <summary>
        /// The default is opaque white, the same as the hover fill, so without a set Color the fill
        /// does not change on hover.
        /// </summary>
        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("Color", typeof(Color), typeof(OnboardingStar), new PropertyMetadata(Color.FromArgb(255, 255, 255, 255)));

        public int DrumNumber
        {
            get
            {
                return (int)this.GetValue(DrumNumberProperty);
            }
            set
            {
                this.SetValue(DrumNumberProperty, value);
            }
        }

        /// <summary>
        /// Defaults to 1, the first drum.
        /// </summary>
        public static readonly DependencyProperty DrumNumberProperty =
          DependencyProperty.Register("DrumNumber", typeof(int), typeof(OnboardingStar), new PropertyMetadata(1));

        public int Rotate
        {
            get
            {
                return (int)this.GetValue(RotateProperty);
            }
            set
            {
                this.SetValue(RotateProperty, value);
            }
        }

        public static readonly DependencyProperty RotateProperty =
          DependencyProperty.Register("Rotate", typeof(int), typeof(OnboardingStar), new PropertyMetadata(0));


        /// <summary>
        /// Holds the sound currently playing. It is replaced on each hover.
        /// </summary>
        private SoundPlayer Player;

        public OnboardingStar()
        {
            this.InitializeComponent();
        }
        
        private void _this_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The hover fill is always white, whatever Color is.
            this.rectStar.Fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 255));
            this.imgStarSelected.Visibility = Visibility.Visible;

            this.PlayStarSound();
        }

        private void _this_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.rectStar.Fill = new SolidColorBrush(this.Color);
            this.imgStarSelected.Visibility = Visibility.Hidden;
          
        }

        private void PlayStarSound()
        {
            // Values 1 to 6 select the matching drum resource. Any other value, such as 0 or 7,
            // falls back to drum1.
            switch (this.DrumNumber)
            {
                case 1:
                    PlayWavResource(Properties.Resources.drum1);
                    return;
                case 2:
                    PlayWavResource(Properties.Resources.drum2);
                    return;
                case 3:
                    PlayWavResource(Properties.Resources.drum3);
                    return;
                case 4:
                    PlayWavResource(Properties.Resources.drum4);
                    return;
                case 5:
                    PlayWavResource(Properties.Resources.drum5);
                    return;
                case 6:
                    PlayWavResource(Properties.Resources.drum6);
                    return;
                default:
                    PlayWavResource(Properties.Resources.drum1);
                    return;
            }
        }
        /// <summary>
        /// SoundPlayer.Play returns immediately, so the player stays in the field until the next
        /// call stops and disposes it. This means only one star sound plays at a time.
        /// </summary>
        private void PlayWavResource(Stream stream)
        {
            if (Player != null)
            {
                Player.Stop();
                Player.Dispose();
                Player = null;
            }
            // A null stream leaves no player, so the previous sound is stopped and nothing new
            // plays.
            if (stream == null)
            {
                return;
              }
            Player = new SoundPlayer(stream);
            Player.Play();
        }

    }
}
