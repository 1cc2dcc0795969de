using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using OpenSesameApp.ActionSelectionMenu;
using Xunit;

namespace OpenSesameApp.Tests
{
    /// <summary>
    /// The shipped menu files (basic.json, advanced.json beside the tests) through ASMModel.
    /// </summary>
    public class ASMModelTests
    {
        [Theory]
        [InlineData(SesameMenus.BASIC)]
        [InlineData(SesameMenus.ADVANCED)]
        public void opensAtRootAndGoesIntoSystemAndBack(SesameMenus menu)
        {
            ASMModel model = ASMModel.createModel(menu);
            MenuActionGroup root = model.CurrentActiveGroup;
            Assert.Equal(0, root.GroupId);
            Assert.Contains(root.Actions, a => a.Name == "No_Action");
            Assert.Contains(root.Actions, a => a.Name == "Click");

            // System is a submenu, not an action: the menu opens it instead of approving it.
            MenuActionGroup system = (MenuActionGroup)root.Actions.Single(a => a.Name == "System");
            Assert.False(MenuActionUtils.isSelectableGroup(system));
            Assert.Contains(system.Actions, a => a.Name == "Reposition");
            Assert.Contains(system.Actions, a => a.IsBack);

            model.switchMenu(system);
            Assert.Same(root, model.getPreviousGroup());

            // At the root, back has nowhere to go: the root is its own parent.
            model.invalidate();
            Assert.Same(root, model.CurrentActiveGroup);
            Assert.Same(root, model.getPreviousGroup());
        }

        [Fact]
        public void tapExerciseKeepsOnlyNoActionAndClickThenShowsAllAgain()
        {
            ASMModel model = ASMModel.createModel(SesameMenus.ADVANCED);
            List<MenuAction> top = model.CurrentActiveGroup.Actions;

            model.hideAllTopActionsExcluding(new List<string> { "No_Action", "Click" });
            Assert.Equal(new[] { "Click", "No_Action" }, top.Where(a => a.Visible).Select(a => a.Name).OrderBy(n => n));

            model.showAllTopActions();
            Assert.All(top, a => Assert.True(a.Visible));
        }

        [Theory]
        [InlineData(SesameMenus.BASIC)]
        [InlineData(SesameMenus.ADVANCED)]
        public void everyApprovableItemIsARegisteredAction(SesameMenus menu)
        {
            ASMModel model = ASMModel.createModel(menu);
            List<string> names = new List<string>();
            collectApprovable(model.CurrentActiveGroup, names);

            // ActionManager registers these names and throws on any other approved name.
            Assert.Empty(names.Except(registeredActionNames()));
            Assert.Equal(menu == SesameMenus.ADVANCED, names.Contains("Always_Click") && names.Contains("Always_Drag"));
        }

        /// <summary>
        /// The Name each class that ActionManager registers passes to its base constructor (the
        /// constructor's first ldstr, opcode 0x72 with a 0x70 user-string token). Read from the IL
        /// because ScrollAction holds a WPF window field, so Mono cannot construct it.
        /// </summary>
        private static List<string> registeredActionNames()
        {
            Type[] types;
            try { types = typeof(ASMModel).Assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types; }

            List<string> names = new List<string>();
            foreach (Type type in types.Where(t => t != null && t.Namespace == "OpenSesameApp.Actions.SesameActions" && t.BaseType.Name == "SesameActionBase"))
            {
                byte[] il = type.GetConstructor(Type.EmptyTypes).GetMethodBody().GetILAsByteArray();
                int at = Enumerable.Range(0, il.Length - 4).First(i => il[i] == 0x72 && il[i + 4] == 0x70);
                names.Add(type.Module.ResolveString(BitConverter.ToInt32(il, at + 1)));
            }
            return names;
        }

        /// <summary>
        /// Follows the menu control's rule: back items never approve, a non-selectable group
        /// opens, a selectable group and a plain item approve their Name.
        /// </summary>
        private static void collectApprovable(MenuActionGroup group, List<string> names)
        {
            foreach (MenuAction action in group.Actions)
            {
                if (action.IsBack || action == group)
                    continue;
                if (!(action is MenuActionGroup) || MenuActionUtils.isSelectableGroup(action))
                    names.Add(action.Name);
                if (action is MenuActionGroup)
                    collectApprovable((MenuActionGroup)action, names);
            }
        }
    }
}
