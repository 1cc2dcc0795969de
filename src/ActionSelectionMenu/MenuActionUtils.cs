/*
 * Builds the menu tree from parsed JSON. Each node that has children becomes a group and is filled
 * by recursing into its children; any other node becomes a plain action tagged with its parent's
 * id.
 */
using Newtonsoft.Json;

namespace OpenSesameApp.ActionSelectionMenu
{
    class MenuActionUtils
    {
        internal static MenuAction getFromDynamic(MenuActionGroup parent, dynamic action)
        {
            if (action?.children != null)
            {
                MenuActionGroup group = JsonConvert.DeserializeObject<MenuActionGroup>(action.ToString());
                // The root is forced to id 0; nested groups keep the counter id their constructor
                // drew.
                group.GroupId = parent == null ? 0 : group.GroupId;
                // The root gets parent id 0, so a root and its direct children both carry 0.
                group.ParentGroupId = parent == null ? 0 : parent.GroupId;

                // A non-root selectable group lists itself first, so its Actions reads for example
                // [group, child1, child2].
                if (group.GroupId != 0 && group.Selectable)
                {
                    // create breadcrumbs, ignore the root
                    group.AddAction(group);
                }

                for (int i = 0; i < action.children.Count; i++)
                {
                    // Children keep JSON order after the breadcrumb. A child group built here
                    // draws the next counter id before its own children are read.
                    group.AddAction(getFromDynamic(group, action.children[i]));
                }
                return group;
            }
            else
            {
                MenuAction toReturn = Newtonsoft.Json.JsonConvert.DeserializeObject<MenuAction>(action.ToString());
                toReturn.ParentGroupId = parent == null ? 0 : parent.GroupId;
                return toReturn;
            }
        }

        internal static bool isImmediateGroup(MenuAction action)
        {
            // Plain actions are never immediate; only a group with Immediate set counts.
            return (action is MenuActionGroup) && (action as MenuActionGroup).Immediate;
        }

        internal static bool isSelectableGroup(MenuAction action)
        {
            return (action is MenuActionGroup) && (action as MenuActionGroup).Selectable;
        }
    }
}
