/*
 * A reusable menu-item control: its Color and Icon setters write straight into the XAML parts,
 * while Text and Action are only stored for the menu that hosts it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace OpenSesameApp.ActionSelectionMenu
{
    /// <summary>
    /// Interaction logic for ActionSelectionMenuItem.xaml
    /// </summary>
    public partial class ActionSelectionMenuItem : UserControl
    {
        //Properties
        public string Text { get; set; }

        private Color _Color;
        public Color Color
        {
            get
            {
                return _Color;
            }
            set
            {
                _Color = value;
                // A new brush is built on each set, so the backdrop shows the last colour
                // assigned, and the getter returns the stored value rather than reading the brush.
                asmiBackdrop.Fill = new SolidColorBrush(value);
            }
        }

        public BitmapSource Icon
        {
            set
            {
                // There is no getter, so the image can only be read back from the icon element.
                asmiIcon.Source = value;
            }
        }

        internal MenuAction Action { get; set; }

        /// <summary>
        /// Make a default item with nothing
        /// </summary>
        internal ActionSelectionMenuItem()
        {
            this.InitializeComponent();

            asmiHighlight.Visibility = Visibility.Hidden;

            Text = "";
            // Assigning through the setter gives the backdrop a white brush before any caller sets
            // a colour.
            Color = Color.FromRgb(255, 255, 255);
            Icon = null;
            Action = null;

            // The control takes the backdrop's size, so its layout box matches the area the host
            // menu hit-tests.
            this.Width = asmiBackdrop.Width;
            this.Height = asmiBackdrop.Height;
        }
    }
}
