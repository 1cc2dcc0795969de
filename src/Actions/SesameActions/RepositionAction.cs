/*
 * One-shot action that logs a reposition analytics event and asks the main window to reposition.
 * With FLAG_NONE, ActionManager never keeps it as current.
 */
using System.Windows;
using OpenSesameApp.Analytica;

namespace OpenSesameApp.Actions.SesameActions
{
    public class RepositionAction : SesameActionBase
    {
        public RepositionAction() : base("Reposition", FLAG_NONE) { }

        public override void startAction(double x, double y)
        {
            Analytics.Instance.TrackAsync(AnalyticEvents.RepositionSelected, null);
            Application.Current.sesameMainWindow().requestReposition();
        }
    }
}
