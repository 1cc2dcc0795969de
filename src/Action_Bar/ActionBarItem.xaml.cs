/*
 * A button on the action bar that holds one SesameAction and a text label. It switches between a
 * normal and a highlighted background as the pointer enters and leaves its canvas. Each enter and
 * leave is passed on through MouseEnteredEvent and MouseLeftEvent, with the item itself as the
 * sender. While disabled, pointer handling is skipped, so the item neither lights up nor raises
 * these events.
 */
using OpenSesameApp.Actions;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace OpenSesameApp.Action_Bar
{
    /// <summary>
    /// Interaction logic for ActionBarItem.xaml
    /// </summary>
    public partial class ActionBarItem : UserControl
    {
        //Some basic events for the Control

        internal delegate void MouseEntered(ActionBarItem sender, MouseEventArgs args);

        internal delegate void MouseLeft(ActionBarItem sender, MouseEventArgs args);

        internal event MouseEntered MouseEnteredEvent;

        internal event MouseLeft MouseLeftEvent;

        /// <summary>
        /// The action to handle when it is selected
        /// </summary>
        public SesameAction Action { get; private set; }

        //Text label 
        private string _label;
        public string Label
        {
            get
            {
                return _label;
            }
            set
            {
                _label = value;
                buttonLabel.Text = _label;
            }
        }

        //If the button is enabled or not (colour)
        private bool _enabled;
        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                _enabled = value;
                // Disabling forces the normal background back on, so an item that is disabled
                // while hovered does not stay highlighted. Enabling only changes the border colour
                // and leaves the background as it was.
                if (!_enabled)
                {
                    buttonBackgroundHighlighted.Visibility = Visibility.Hidden;
                    buttonBackground.Visibility = Visibility.Visible;
                    buttonBorder.Stroke = new SolidColorBrush(Color.FromArgb(230, 196, 196, 196));
                }
                else
                {
                    buttonBorder.Stroke = new SolidColorBrush(Color.FromRgb(0, 186, 255));
                }
            }
        }

        public ActionBarItem(SesameAction action)
        {
            this.InitializeComponent();

            //Save the action
            Action = action;

            //Init values
            Label = "";
            // This goes through the setter, so the border gets its enabled colour as soon as the
            // item is built.
            Enabled = true;
        }

        private void buttonCanvas_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!Enabled) return;
            buttonBackgroundHighlighted.Visibility = Visibility.Visible;
            buttonBackground.Visibility = Visibility.Hidden;
            // The event is raised after the highlight changes, and the null-conditional call lets
            // the item work with no subscribers.
            MouseEnteredEvent?.Invoke(this, e);
        }

        private void buttonCanvas_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!Enabled) return;
            buttonBackgroundHighlighted.Visibility = Visibility.Hidden;
            buttonBackground.Visibility = Visibility.Visible;
            MouseLeftEvent?.Invoke(this, e);
        }
    }
}
