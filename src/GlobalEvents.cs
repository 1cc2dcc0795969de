/*
 * Acts as a static event hub: each request method raises its matching static event so parts of the
 * app can notify each other without holding references. Handlers run synchronously on the calling
 * thread, and with no subscribers a request does nothing. The null check before each raise is what
 * makes calling with no subscribers harmless.
 */
using System.Collections.Generic;

namespace OpenSesameApp
{
    class GlobalEvents
    {
        /// <summary>
        /// The showActionBar flag is forwarded unchanged to every subscriber.
        /// </summary>
        public delegate void startSesameRequested(bool showActionBar);
        public static event startSesameRequested onStartSesame;
        public static void requestStartSesame(bool showActionBar)
        {
            if (onStartSesame != null)
                onStartSesame(showActionBar);
        }

        public delegate void stopSesameRequested();
        public static event stopSesameRequested onStopSesame;
        public static void requestStopSesame()
        {
            if(onStopSesame != null)
                onStopSesame();
        }

        public delegate void interfaceWindowAddedDelegate();
        public static event interfaceWindowAddedDelegate onInterfaceWindowAdded;
        public static void reportInterfaceWindowAdded()
        {
            if (onInterfaceWindowAdded != null)
                onInterfaceWindowAdded();
        }

        /// <summary>
        /// True asks subscribers to disable clicking, false to re-enable it.
        /// </summary>
        public delegate void disableClickingRequested(bool shouldDisable);
        public static event disableClickingRequested onDisableClicking;
        public static void requestDisableClicking(bool shouldDisable)
        {
            if (onDisableClicking != null)
                onDisableClicking(shouldDisable);
        }

        /// <summary>
        /// The same list instance is passed to every handler, so a change one handler makes is
        /// visible to the ones after it.
        /// </summary>
        public delegate void hideActionsExcludingRequested(List<string> actionsNotToHide);
        public static event hideActionsExcludingRequested onHideActionsExcluding;
        public static void requestHideActionsExcluding(List<string> actionsNotToHide)
        {
            if (onHideActionsExcluding != null)
                onHideActionsExcluding(actionsNotToHide);
        }

        public delegate void showAllActionsRequested();
        public static event showAllActionsRequested onShowAllActions;
        public static void requestShowAllActions()
        {
            if (onShowAllActions != null)
                onShowAllActions();
        }

        /// <summary>
        /// True asks subscribers to disable drilling down into actions.
        /// </summary>
        public delegate void disableActionDrilldownRequested(bool disableDrilldown);
        public static event disableActionDrilldownRequested ondisableActionDrilldown;
        public static void requestdisableActionDrilldown(bool disableDrilldown)
        {
            if (ondisableActionDrilldown != null)
                ondisableActionDrilldown(disableDrilldown);
        }
    }
}
