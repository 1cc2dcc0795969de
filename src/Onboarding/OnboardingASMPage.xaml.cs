/*
 * Onboarding page that cross-fades a basic and an advanced menu image as a checkbox toggles, using
 * the page's fadeIn and fadeOut storyboard resources.
 */
using System.Windows.Controls;

namespace OpenSesameApp.Onboarding
{
    public partial class OnboardingASMPage : Page
    {
        public OnboardingASMPage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Checking the box fades the advanced image in and the basic one out. Unchecking reverses
        /// this.
        /// </summary>
        private void CheckBox_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            (this.FindResource("fadeIn") as System.Windows.Media.Animation.Storyboard).Begin(this.imgAdvancedMenu);
            (this.FindResource("fadeOut") as System.Windows.Media.Animation.Storyboard).Begin(this.imgBasicMenu);
        }

        private void CheckBox_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            (this.FindResource("fadeIn") as System.Windows.Media.Animation.Storyboard).Begin(this.imgBasicMenu);
            (this.FindResource("fadeOut") as System.Windows.Media.Animation.Storyboard).Begin(this.imgAdvancedMenu);
        }

    }


}
