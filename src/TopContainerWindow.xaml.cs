using System.Windows;

namespace OpenSesameApp
{
    /// <summary>
    /// The application's main window: shown, so that the other windows can take it as Owner, but
    /// never visible. It creates and shows the MainWindow that the user sees.
    /// </summary>
    public partial class TopContainerWindow : Window
    {
        public MainWindow mainWindow;

        public TopContainerWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            mainWindow = new MainWindow();
            mainWindow.Show();
        }
    }
}
