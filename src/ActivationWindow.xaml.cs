/*
 * Declares an empty window subclass whose constructor does nothing.
 */
using OpenSesameApp.Analytica;
using System.Windows;
using System.Windows.Controls;

namespace OpenSesameApp
{
    public class _ActivationWindow : Window
    {
        public _ActivationWindow()
        {
        }
    }
}
