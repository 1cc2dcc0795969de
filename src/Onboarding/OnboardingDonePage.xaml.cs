/*
 * Final onboarding page, which only loads its XAML.
 */
using System.Windows.Controls;

namespace OpenSesameApp.Onboarding
{
    public partial class OnboardingDonePage : Page
    {
        public OnboardingDonePage()
        {
            this.InitializeComponent();
        }
    }
}
