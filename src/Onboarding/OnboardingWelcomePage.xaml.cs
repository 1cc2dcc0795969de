using System.Windows.Controls;

namespace OpenSesameApp.Onboarding
{
    /// <summary>
    /// First page of the tutorial; all its content comes from the XAML.
    /// </summary>
    public partial class OnboardingWelcomePage : Page
    {
        public OnboardingWelcomePage()
        {
            this.InitializeComponent();
        }
    }
}
