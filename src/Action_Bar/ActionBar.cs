using OpenSesameApp;
using OpenSesameApp.Actions;
using OpenSesameApp.Utils;
using System;
using System.Linq;
using System.Windows;

namespace OpenSesameApp.Action_Bar
{
    /// <summary>
    /// Wraps an ActionBarWindow and forwards its events unchanged. Window calls go through
    /// runOnMainThread, except isShown, bringToTop, configurePosition and the IsMovingEnabled
    /// getter, which touch the window directly.
    /// </summary>
    public class ActionBar
    {
        /// <summary>
        /// A delegate to handle when an actionbar has been used
        /// </summary>
        public delegate void ActionBarActionOccured(SesameAction action);

        /// <summary>
        /// Invoked when the user has requested control over the timer and its functionality. The upper layer will subscribe to handle pausing until timer control is returned
        /// </summary>
        public event Action ActionBarAcquireTimerControlEvent;

        /// <summary>
        /// Invoked when the user has released control over the timer back to openSesame
        /// </summary>
        public event Action ActionBarReleaseTimerControlEvent;

        /// <summary>
        /// Invoked when an action bar item is activated
        /// </summary>
        public event ActionBarActionOccured ActionBarActionOccuredEvent;

        /// <summary>
        /// Invoked when the move item is selected
        /// </summary>
        public event ActionBarWindow.ActionBarMoveSelected ActionBarMoveSelectedEvent;

        //The window containing the actionbar
        private ActionBarWindow actionBarWindow;

        /// <summary>
        /// Whether or not the bar is being moved around
        /// </summary>
        public bool IsMoving { get; private set; }

        /// <summary>
        /// Whether or not the movable part of the actionBar is enabled
        /// </summary>
        public bool IsMovingEnabled
        {
            get
            {
                // Reads the window directly, so it is meant for the UI thread.
                return actionBarWindow.isMovingEnabled();
            }
            set
            {
                FrameworkUtils.runOnMainThread(() =>
                {
                    // A bar being moved is stopped before its moving mode changes, so it stops
                    // following the cursor first.
                    if (IsMoving)
                        stopMovingActionBar();
                    actionBarWindow.setMovingEnabled(value);
                });
            }
        }

        public ActionBar()
        {
            actionBarWindow = new ActionBarWindow();

            //Propogate the action received event
            actionBarWindow.ActionBarActionOccuredEvent += (action) =>
            {
                ActionBarActionOccuredEvent?.Invoke(action);
            };

            //Propogate the move selected event
            actionBarWindow.ActionBarMoveSelectedEvent += () =>
            {
                ActionBarMoveSelectedEvent?.Invoke();
            };

            //Cascade the acquire timer control event
            actionBarWindow.ActionBarAcquireTimerControlEvent += () =>
            {
                ActionBarAcquireTimerControlEvent?.Invoke();
            };

            //Cascade the release timer control event
            actionBarWindow.ActionBarReleaseTimerControlEvent += () =>
            {
                ActionBarReleaseTimerControlEvent?.Invoke();
            };

            // Goes through the setter, so enabling moving is queued through runOnMainThread like
            // any other call.
            IsMovingEnabled = true;
            IsMoving = false;
        }

        /// <summary>
        /// Show the action bar (without taking focus)
        /// </summary>
        public void show()
        {
            FrameworkUtils.runOnMainThread(() =>
            {
                //Do the crazy activation to stop this from stealing focus
                actionBarWindow.Show();
                // Owned by the main window and kept out of Alt+Tab, so the bar stays above that
                // window rather than acting as a window of its own.
                actionBarWindow.Owner = System.Windows.Application.Current.MainWindow;
                SystemHelpers.removeFromAltTab(actionBarWindow);
            });              
        }

        /// <summary>
        /// Hide the action bar (but it continues to exist)
        /// </summary>
        public void hide()
        {
            FrameworkUtils.runOnMainThread(() => { actionBarWindow.Hide(); });
        }

        public bool isShown()
        {
            // hide leaves the window alive, so Hidden here does not mean it was closed. This reads
            // the window directly and is meant for the UI thread.
            return actionBarWindow.Visibility == Visibility.Visible;
        }

        /// <summary>
        /// Bring the floating action selection window to the top of the z-order
        /// </summary>
        public void bringToTop()
        {
            SystemHelpers.bringNoTaskbarWindowToTop(actionBarWindow);
        }

        /// <summary>
        /// Configure the actionbar position and whether or not it is shown
        /// </summary>
        public void configurePosition()
        {
            // Configured between runs, while the bar is hidden; Done and Cancel hide it again.
            show();
            actionBarWindow.configurePauseControlPosition();
        }

        /// <summary>
        /// Add a new action to the action bar with the provided label
        /// </summary>
        /// <param name="action"></param>
        /// <param name="label"></param>
        public void addAction(SesameAction action, string label)
        {
            // The null-conditional call skips the change when there is no window.
            FrameworkUtils.runOnMainThread(() => { actionBarWindow?.addItemForAction(action, label); });
        }

        /// <summary>
        /// Update the label of the given action
        /// </summary>
        /// <param name="action"></param>
        /// <param name="label"></param>
        public void updateActionLabel(SesameAction action, string label)
        {
            FrameworkUtils.runOnMainThread(() => { actionBarWindow?.updateItemLabel(action, label); });
        }

        /// <summary>
        /// Enable an available action
        /// </summary>
        /// <param name="action"></param>
        /// <param name="enable"></param>
        public void enableAction(SesameAction action, bool enable)
        {
            FrameworkUtils.runOnMainThread(() => { actionBarWindow?.enableItemForAction(action, enable); });
        }

        /// <summary>
        /// Remove an action from the action bar
        /// </summary>
        /// <param name="action"></param>
        public void removeAction(SesameAction action)
        {
            FrameworkUtils.runOnMainThread(() => { actionBarWindow?.removeItemForAction(action); });
        }

        /// <summary>
        /// Start following the mouse to see where to put the action bar (move enabled UI)
        /// </summary>
        public void startMoveingActionBar()
        {
            // IsMoving changes at once on the caller's thread, while the window change is queued
            // through runOnMainThread.
            IsMoving = true;
            FrameworkUtils.runOnMainThread(() => { actionBarWindow.startMoving(); });
        }

        /// <summary>
        /// Finish following the mouse and switch to disabled UI
        /// </summary>
        public void stopMovingActionBar()
        {
            IsMoving = false;
            FrameworkUtils.runOnMainThread(() => { actionBarWindow.stopMoving(); });
        }

        /// <summary>
        /// Update the position of the Action Bar at a given x, y.
        /// </summary>
        /// <param name="mouseX"></param>
        /// <param name="mouseY"></param>
        public void updateActionBarMovement(double mouseX, double mouseY)
        {
            FrameworkUtils.runOnMainThread(() =>
            {
                // The cursor is truncated to whole pixels before the DPI helpers adjust it, e.g.
                // 812.7 becomes 812.
                int x = SystemHelpers.fixDpiX((int)mouseX);
                int y = SystemHelpers.fixDpiY((int)mouseY);

                actionBarWindow.updateMovement(x, y);
            });
        }

    }
}
