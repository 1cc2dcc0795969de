using System.Windows;

namespace OpenSesameApp
{
    /// <summary>
    /// Shows the debug frame of the face detection next to the main window.
    /// </summary>
    public partial class CVDebugWindow : Window
    {
        public CVDebugWindow()
        {
            InitializeComponent();
        }
    }
}
