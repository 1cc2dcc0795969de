/*
 * Extends a menu action into a group that holds child actions, where each group gets an id from a
 * shared static counter.
 */
using System.Collections.Generic;

namespace OpenSesameApp.ActionSelectionMenu
{
    class MenuActionGroup : MenuAction
    {
        /// <summary>
        /// Shared by all groups and never reset, so ids keep rising across every tree built.
        /// </summary>
        private static int sCurrentId = 0;

        public float AngleOffset{ get; set; }

        public bool Selectable{ get; set; }

        public int GroupId { get; set; }

        public bool PositionSet { get; set; }

        public bool Immediate { get; set; }

        public List<MenuAction> Actions { get; }

        public MenuActionGroup ()
        {
            Actions = new List<MenuAction>();
            // Takes the current counter value, then increments it, so the first group gets 0 and
            // the next gets 1.
            GroupId = sCurrentId++;
            PositionSet = false;
            AngleOffset = 0;
            Selectable = true;
            Immediate = true;
        }

        /// <summary>
        /// Appends in call order and does not check for duplicates.
        /// </summary>
        internal void AddAction(MenuAction action)
        {
            Actions.Add(action);
        }
    }
}
