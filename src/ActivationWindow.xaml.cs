using OpenSesameApp.Analytica;
using OpenSesameApp.Settings;
using OpenSesameApp.Updates;
using System.Windows;
using System.Windows.Controls;
using static OpenSesameApp.SesamePackage.Core.Models.EULA;

namespace OpenSesameApp
{
    /// <summary>
    /// A plain Window subclass with no members beyond an empty constructor.
    /// </summary>
    public class _ActivationWindow : Window
    {
        public _ActivationWindow()
        {
        }
    }
}
