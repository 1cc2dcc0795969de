using System.Windows;

namespace OpenSesameApp
{
    /// <summary>
    /// A Yes/No message box with a link that unfolds more text under the message.
    /// </summary>
    public partial class MessageBoxWithLink : Window
    {
        private MessageBoxWithLink(string message, string title, string detailsTitle, string detailsContent)
        {
            InitializeComponent();

            Title = title;
            txtMessage.Text = message;
            runDetailsTitle.Text = detailsTitle;
            txtDetails.Text = detailsContent;
        }

        /// <summary>
        /// Shows the box and waits; Yes only when the Yes button closed it.
        /// </summary>
        public static MessageBoxResult Show(string message, string title, string detailsTitle, string detailsContent)
        {
            MessageBoxWithLink box = new MessageBoxWithLink(message, title, detailsTitle, detailsContent);
            return box.ShowDialog() == true ? MessageBoxResult.Yes : MessageBoxResult.No;
        }

        private void linkDetails_Click(object sender, RoutedEventArgs e)
        {
            txtDetails.Visibility = Visibility.Visible;
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
