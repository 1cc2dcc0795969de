/*
 * Loads a menu description from a JSON file into a tree of action groups and tracks which group is
 * on screen. createModel builds the root group from the file, and updateGroupSet walks the tree
 * depth-first into GroupSet, a lookup keyed by GroupId. Navigation, invalidate and the hide/show
 * methods then work through that lookup instead of walking the tree again. Visibility is matched
 * by action name across every registered group, so one name change can reach several groups.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace OpenSesameApp.ActionSelectionMenu
{
    class ASMModel
    {
        /// <summary>
        /// Keyed by GroupId, with the root always at key 0. If two groups share an id, only the
        /// first one reached is kept.
        /// </summary>
        private Dictionary<int, MenuActionGroup> GroupSet = new Dictionary<int, MenuActionGroup>();
        public MenuActionGroup CurrentActiveGroup { get; set; }

        internal static ASMModel createModel(SesameMenus menu)
        {
            ASMModel actionGroupSet = new ASMModel();
            // The file name comes from the enum value in lower case and is resolved against the
            // working directory, so Main gives "main.json".
            dynamic MenuJSON = JsonConvert.DeserializeObject<dynamic>(System.IO.File.ReadAllText(menu.ToString().ToLower() + ".json"));

            MenuActionGroup rootGroup = (MenuActionGroup)MenuActionUtils.getFromDynamic(null, MenuJSON);
            // The root is forced to id 0 with itself as parent, which is what invalidate,
            // getPreviousGroup and the top-action methods expect.
            rootGroup.GroupId = 0;
            rootGroup.ParentGroupId = 0;
            rootGroup.Immediate = false;
            actionGroupSet.updateGroupSet(rootGroup);
            actionGroupSet.CurrentActiveGroup = rootGroup;
            return actionGroupSet;
        }

        private void updateGroupSet(MenuActionGroup actionGroup)
        {
            // A repeated id stops the walk here, so the later group and any subgroups reachable
            // only through it are never registered.
            if (GroupSet.ContainsKey(actionGroup.GroupId))
            {
                // group has been updated already
                return;
            }

            GroupSet[actionGroup.GroupId] = actionGroup;

            foreach (MenuAction nextAction in actionGroup.Actions)
            {        
                if (nextAction is MenuActionGroup)
                    updateGroupSet(nextAction as MenuActionGroup);
                
            }
        }

        internal void invalidate()
        {
            MenuActionGroup mainGroup = GroupSet[0];
            foreach (MenuActionGroup actionGroup in GroupSet.Values)
            {
                actionGroup.PositionSet = false;
            }
            // Resets the view to the root after every group has been marked for repositioning.
            this.CurrentActiveGroup = mainGroup;   
        }

        internal void switchMenu(MenuActionGroup actionGroup)
        {
            this.CurrentActiveGroup = actionGroup;
        }

        internal MenuActionGroup getPreviousGroup()
        {
            // At the root this returns the root itself, because its parent id is 0. An
            // unregistered parent id throws KeyNotFoundException.
            return GroupSet[CurrentActiveGroup.ParentGroupId];
        }

        internal void hideActionFromModel(String name)
        {
            foreach (MenuActionGroup group in GroupSet.Values) {
                // Find returns only the first action with this name in each group, so any later
                // duplicates in the same group stay unchanged.
                var match = group.Actions.Find(action => action.Name == name);
                if (match != null)
                {
                    match.Visible = false;
                }
            }
        }

        internal void showActionInModel(String name)
        {
            foreach (MenuActionGroup group in GroupSet.Values)
            {
                var match = group.Actions.Find(action => action.Name == name);
                if (match != null)
                {
                    match.Visible = true;
                }
            }
        }

        internal void hideAllTopActionsExcluding(List<String> actionsNotToHide)
        {   
            foreach(MenuAction topAction in GroupSet[0].Actions)
            {
                if(!actionsNotToHide.Contains(topAction.Name))
                {
                    // Hiding goes by name across all groups, so a subgroup action with the same
                    // name as a top action is hidden as well.
                    hideActionFromModel(topAction.Name);
                }
            }
        }

        internal void showAllTopActions()
        {
            foreach (MenuAction topAction in GroupSet[0].Actions)
            {
                // This also shows same-named actions in subgroups, including ones that were hidden
                // through hideActionFromModel.
                showActionInModel(topAction.Name);
            }
        }
    }
}
