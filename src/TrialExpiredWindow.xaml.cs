using System.Windows;

namespace OpenSesameApp
{
    /// <summary>
    /// Tells that the trial has ended. Closing it always gives false: it grants nothing.
    /// </summary>
    public partial class TrialExpiredWindow : Window
    {
        public TrialExpiredWindow()
        {
            InitializeComponent();
        }
    }
}
