/*
 * Finds the action classes by reflection, keeps one shared instance of each by its name, and sends
 * start, step and update calls to them. Only an action flagged multistep becomes CurrentAction
 * after it starts. Later step and update calls go to that action, and the manager drops it once it
 * reports it is no longer mid-action.
 */
using OpenSesameApp.Actions.SesameActions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace OpenSesameApp.Actions
{
    public class ActionManager
    {
        /// <summary>
        /// Built eagerly, so the reflection scan runs once, when the class is first used.
        /// </summary>
        private static ActionManager instance = new ActionManager();
        public static ActionManager Instance { get { return instance; } }

        /// <summary>
        /// Holds one instance per action, reused each time its name is started.
        /// </summary>
        private Dictionary<string, SesameAction> availableActions;

        public SesameAction CurrentAction { get; private set; }

        public CursorInterfaceWindow InterfaceWindow { get; set; }

        private ActionManager()
        {
            createAvailableActionsDict();
        }

        private void createAvailableActionsDict()
        {
            availableActions = new Dictionary<string, SesameAction>();
            Assembly a = Assembly.GetExecutingAssembly();

            // Keeps only types in the actions namespace whose direct base class is named
            // SesameActionBase, so deeper subclasses are skipped.
            var types = a.GetTypes().Where(type => isSesameAction(type));
            foreach (var type in types)
            {
                // Each type needs a public parameterless constructor, and two actions with the
                // same Name make Add throw.
                SesameAction sa = (SesameAction)Activator.CreateInstance(type);
                availableActions.Add(sa.Name, sa);
            }
        }

        private bool isSesameAction(Type type)
        {
            return type.Namespace == "OpenSesameApp.Actions.SesameActions" && type.BaseType.Name == "SesameActionBase";
        }

        public bool isInMidAction() { return CurrentAction?.IsInMidAction == true; } //if curr action exists & in mid action
        public bool hasFlag(int flag) { return CurrentAction?.hasFlag(flag) == true; } //if curr action exists and has flag

        public void clearCurrentAction()
        {
            // Lets the action reset its own state before the manager forgets it.
            CurrentAction?.clearAction();
            CurrentAction = null;
        }

        public void startAction(string name, double x, double y)
        {
            // An unknown name is ignored without error.
            if (!availableActions.ContainsKey(name)) { return; }

            SesameAction newAction = availableActions[name];
            newAction.startAction(x, y);

            // Overwrites any earlier CurrentAction without calling clearAction on it. Actions
            // without this flag are not tracked after startAction.
            if(newAction.hasFlag(SesameAction.FLAG_MULTISTEP)) { CurrentAction = newAction; }
        }


        public void actionStep(double mouseX, double mouseY)
        {
            if(CurrentAction == null) { return; }
            CurrentAction.actionStep(mouseX, mouseY);

            // Once the step finishes the action, later calls are no longer sent to it.
            if(!CurrentAction.IsInMidAction) { CurrentAction = null; }
        }

        public void updateAction(double mouseX, double mouseY, double faceRatioX, double faceRatioY)
        {
            if (CurrentAction == null) { return; }
            CurrentAction.updateAction(mouseX, mouseY, faceRatioX, faceRatioY);

            if (!CurrentAction.IsInMidAction) { CurrentAction = null; }
        }

        //Helper Functions:
        public SesameAction getActionByName(string action) { return availableActions[action]; }
        /// <summary>
        /// Throws KeyNotFoundException if no action is named No_Action.
        /// </summary>
        public static SesameAction getNoAction() { return Instance.getActionByName("No_Action"); }

    }
}
