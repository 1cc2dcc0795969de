using OpenSesameApp;
using OpenSesameApp.Displays;
using OpenSesameApp.Utils;
using OpenSesameApp.Action_Bar;
using Point = System.Windows.Point;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace OpenSesameApp.ActionSelectionMenu
{
    /// <summary>
    /// Interaction logic for ActionSelectionMenu.xaml
    /// </summary>
    public partial class ActionSelectionMenuControl : UserControl
    {
        /// <summary>
        /// An event that gets invoked when the menu has been canceled (nothing is selected)
        /// </summary>
        public event ActionSelectionMenu_Canceled ActionSelectionMenuCanceledEvent;

        /// <summary>
        /// An event that gets invoked when no drill-down actions exist and the user activates a menu item 
        /// </summary>
        public event ActionSelectionMenu_Approved ActionSelectionMenuApprovedEvent;

        //Center of menu
        private int actionLocationX;
        private int actionLocationY;

        //Screen Center Position
        private int centerX;
        private int centerY;

        //Most recent cursor position
        private double cursorPositionX;
        private double cursorPositionY;

        //Status bool
        public bool IsOpen { get; private set; }

        //The item that was selected most recently (Selected item can be in multiple menus, that's why we don't use a hash thingy)
        private ActionSelectionMenuItem selectedMenuItem;

        //The items under the menu (displayed) left and right edges. Useful for detecting drill down or drill back
        public double menuItemsOffsetAngle;

        //The action timer
        private OpenSesameApp.Utils.ActionTimer actionSelectionTimer;

        //And the relevant indicator
        private CircularProgressBar actionTimerProgressBar;

        //Misc state stuff
        private ActionSelectionMenuItem currentSelectedItem;
        private ASMModel actionSelectionModel;

        //Bool whether or not animations have concluded
        private bool animating;

        //Display area bounds
        private System.Drawing.Rectangle bounds;

        //The list of items currently being displayed
        private List<ActionSelectionMenuItem> activeMenuItems = new List<ActionSelectionMenuItem>();

        //Reusable ActionSelectionMenuItems
        private Queue<ActionSelectionMenuItem> freeMenuItems = new Queue<ActionSelectionMenuItem>();

        //For deciding if openSesame should perform an action
        public bool disableDrillDown = false;

        /// <summary>
        /// Construct an ASM Control. Create the initial user controls and model.
        /// </summary>
        public ActionSelectionMenuControl()
        {
            this.InitializeComponent();

            bounds = DisplayManager.Instance.PrimaryScreen.Bounds;

            // The model must exist before the pool is filled, because the pool size is read from
            // its current group.
            loadModel(Properties.Settings.Default.ActionSelectionStyle);
            generateInitialItems();

            // Decorations take no part in WPF hit testing, so mouse input passes through them.
            asmBackground.IsHitTestVisible = false;
            asmBackgroundTint.IsHitTestVisible = false;
            asmCross.IsHitTestVisible = false;
            asmCaption.IsHitTestVisible = false;

            Visibility = Visibility.Hidden;
            animating = false;
            IsOpen = false;
        }

        //Makes N pooled menu item things (on start up)
        private void generateInitialItems()
        {
            // Pre-fills the pool with one item per action in the starting group. getFreeItem
            // allocates more when the pool runs dry, so a short pool only costs allocations.
            int actionCount = actionSelectionModel.CurrentActiveGroup.Actions.Count;

            for (int i = 0; i < actionCount; i++)
            {
                ActionSelectionMenuItem asmi = new ActionSelectionMenuItem();
                freeMenuItems.Enqueue(asmi);
            }
        }

        /// <summary>
        /// Load a new model from some type of menu
        /// </summary>
        /// <param name="menu"></param>
        public void loadModel(SesameMenus menu)
        {
            // Replaces the model only. Items already in the pool or on screen keep their old
            // actions until getFreeItem hands them out again.
            actionSelectionModel = ASMModel.createModel(menu);
        }

        /// <summary>
        /// Shows the action selection menu at the cursors current position
        /// </summary>
        public void showMenu(int actionLocationX, int actionLocationY, int centerX, int centerY)
        {
            // IsOpen is set first so updateMousePosition starts moving the pointer at once. The
            // control stays hidden until animateMenuIn has laid out the items.
            IsOpen = true;
            Visibility = Visibility.Hidden;
            asmBackgroundTint.Visibility = Visibility.Hidden;

            this.actionLocationX = actionLocationX;
            this.actionLocationY = actionLocationY;
            this.centerX = centerX;
            this.centerY = centerY;

            // Centres the 400x400 menu on the centre point, e.g. centerX 960 gives Canvas.Left 960
            // - 200 = 760.
            Canvas.SetLeft(this, centerX - (asmBackground.Width / 2));
            Canvas.SetTop(this, centerY - (asmBackground.Height / 2));

            // The cross marks the action location in menu-local coordinates, e.g. action 500 and
            // centre 600 give 500 - 600 + 200 - 16 = 84.
            Canvas.SetLeft(asmCross, actionLocationX - centerX + asmBackground.Width / 2 - (asmCross.Width / 2));
            Canvas.SetTop(asmCross, actionLocationY - centerY + asmBackground.Height / 2 - (asmCross.Height / 2));

            // animateMenuIn creates actionTimerProgressBar, so it must run before the timer is
            // attached below.
            animateMenuIn();

            asmCaption.Text = null;

            //Just roll with it
            actionSelectionTimer = new OpenSesameApp.Utils.ActionTimer();
            // A new timer is built on every open with 50 ms ticks. The full interval is the
            // setting in seconds times 1000, e.g. 1.5 becomes 1500 ms.
            actionSelectionTimer.ActionIntervalOver += () => handleTimerOver();
            actionSelectionTimer.Interval = 50; //50 ms
            actionSelectionTimer.ActionInterval = OpenSesameApp.Properties.Settings.Default.ActionSelectionTimeSeconds * 1000;
            actionTimerProgressBar.attachActionTimer(actionSelectionTimer);
        }

        //Create and initialize a new menu item
        private ActionSelectionMenuItem getFreeItem(MenuAction action)
        {
            // Reuses a pooled item when one is free, otherwise allocates. Either way, every visual
            // field is reset below.
            ActionSelectionMenuItem asmi = freeMenuItems.Count > 0 ? freeMenuItems.Dequeue() : new ActionSelectionMenuItem();

            asmi.Action = action;
            asmi.Text = action.String;
            asmi.Icon = new BitmapImage(new Uri("../../Assets/ASM/" + action.Drawable + ".png", UriKind.Relative));
            // ColorConverter throws a FormatException when the Color string cannot be parsed.
            asmi.Color = (Color)ColorConverter.ConvertFromString(action.Color);

            // Items start at scale 0 on the menu centre so the entry animation grows them outward.
            // The highlight is cleared because a reused item may still show it.
            AnimationUtils.setScale(asmi, 0);
            AnimationUtils.setXY(asmi, asmBackground.Width / 2, asmBackground.Height / 2);
            asmi.asmiHighlight.Visibility = Visibility.Hidden;

            return asmi;
        }

        //Slowly show the menu, all nice and pleasant-like
        private void animateMenuIn()
        {
            AnimationUtils.setScale(asmBackground, 0);

            MenuActionGroup group = actionSelectionModel.CurrentActiveGroup;

            int menuCount = group.Actions.Count;

            // Group angles are in degrees and are converted to radians. Slots are spaced by the
            // full action count, so a hidden action leaves its slot empty.
            double angleOffset = group.AngleOffset * Math.PI / 180;
            float increment = (float)(Math.PI * 2 / menuCount);

            for (int i = 0; i < menuCount; i++)
            {
                MenuAction action = group.Actions[i];
                if (action.Visible)
                {
                    ActionSelectionMenuItem asmi = getFreeItem(action);

                    // With the 400 background and 80 backdrop, slot 0 at angle 0 gives x = 200 +
                    // 200 - 40 = 360 and y = 0 + 200 - 40 = 160. That puts the item's centre on
                    // the rim at (400, 200).
                    var circleX = Math.Cos(i * 2 * Math.PI / menuCount + angleOffset) * asmBackground.Width / 2 + (asmBackground.Width / 2) - asmi.asmiBackdrop.Width / 2;
                    var circleY = Math.Sin(i * 2 * Math.PI / menuCount + angleOffset) * asmBackground.Height / 2 + (asmBackground.Height / 2) - asmi.asmiBackdrop.Height / 2;

                    // Position and Angle are stored on the MenuAction, not the item, so switchMenu
                    // can reuse them once PositionSet is true.
                    asmi.Action.Position = new Point(circleX, circleY);
                    asmi.Action.Angle = angleOffset + (increment * i);

                    activeMenuItems.Add(asmi);

                    mainCanvas.Children.Add(asmi);
                }
            }

            group.PositionSet = true;

            // Hover detection in updateMousePosition is suspended until the last item finishes
            // entering.
            animating = true;

            actionTimerProgressBar = new CircularProgressBar();
            // Requires at least one visible action, because the progress bar copies the size of
            // the first item's backdrop.
            actionTimerProgressBar.Width = activeMenuItems[0].asmiBackdrop.Width;
            actionTimerProgressBar.Height = activeMenuItems[0].asmiBackdrop.Height;
            mainCanvas.Children.Add(actionTimerProgressBar);
            // Z index 1 keeps the bar above items that switchMenu adds to the canvas later.
            Panel.SetZIndex(actionTimerProgressBar, 1);

            this.Visibility = Visibility.Visible;

            AnimationUtils.animateScale(asmBackground, 1, 300, 0);

            for (int i = 0; i < activeMenuItems.Count; i++)
            {
                ActionSelectionMenuItem menuItem = activeMenuItems[i];

                Action runnable;

                // Every item animates for 300 ms after a delay of 100 + 50*i ms, so the last item
                // finishes last and alone clears animating. With 4 items that is 100 + 150 + 300 =
                // 550 ms.
                if (i == activeMenuItems.Count - 1)
                {
                    runnable = () =>
                    {
                        animating = false;
                    };
                }
                else
                {
                    runnable = () => { };
                }

                var position = menuItem.Action.Position;

                AnimationUtils.animateScaleXY(menuItem, 1, position.X, position.Y, 300, 100 + (50 * i), runnable);
            }
        }

        /// <summary>
        /// Hides the menu no matter what
        /// </summary>
        public void hideMenu()
        {
            // IsOpen drops at once so updateMousePosition ignores input during the exit animation.
            IsOpen = false;

            // A dwell still running must not approve or cancel the hidden menu, this open's
            // progress bar goes with it, and an item handed out again counts as newly entered.
            actionSelectionTimer.Stop();
            mainCanvas.Children.Remove(actionTimerProgressBar);
            selectedMenuItem = null;

            animating = true;
            AnimationUtils.animateScale(asmBackground, 0, 150, 50);

            // Items shrink to the centre over 100 ms after a 20*i ms delay. Only the last one,
            // which finishes last, returns every item to the pool, clears the list, resets the
            // model and hides the control.
            for (int i = 0; i < activeMenuItems.Count; i++)
            {
                ActionSelectionMenuItem menuItem = activeMenuItems[i];

                Action runnable;

                if (i == activeMenuItems.Count - 1)
                {
                    runnable = () =>
                    {
                        activeMenuItems.ForEach((itm) =>
                        {
                            freeMenuItems.Enqueue(itm);
                            mainCanvas.Children.Remove(itm);
                        });

                        actionSelectionModel.invalidate();
                        activeMenuItems.Clear();

                        this.Visibility = Visibility.Hidden;

                        animating = false;
                    };
                }
                else
                {
                    runnable = () =>
                    {
                    };
                }

                AnimationUtils.animateScaleXY(menuItem, 0, asmBackground.Width / 2, asmBackground.Height / 2, 100, 20 * i, runnable);
            }
        }

        /// <summary>
        /// Mouse enters the menu item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuItemMouseEnter(object sender, MouseEventArgs e)
        {
            // Entering is ignored while items move, since their bounds are still changing.
            if (animating)
                return;

            ActionSelectionMenuItem menuItem = (ActionSelectionMenuItem)sender;
            currentSelectedItem = menuItem;

            menuItem.asmiHighlight.Visibility = Visibility.Visible;

            asmCaption.Text = menuItem.Text;

            asmBackgroundTint.Fill = new SolidColorBrush(menuItem.Color);
            asmBackgroundTint.Visibility = Visibility.Visible;

            //Timer indicator indicates that activation is underway
            Canvas.SetLeft(actionTimerProgressBar, Canvas.GetLeft(menuItem));
            Canvas.SetTop(actionTimerProgressBar, Canvas.GetTop(menuItem));

            //Start running the timer
            actionSelectionTimer.Start();
        }

        /// <summary>
        /// Handle action repeat success
        /// </summary>
        private void handleTimerOver()
        {
            // Runs when the dwell timer fills. Every outcome goes through runOnMainThread before
            // touching the UI or raising an event.
            MenuAction selectedAction = currentSelectedItem.Action;

            if (selectedAction.IsBack)
            {
                // GroupId 0 is treated as the top group, where Back cancels instead of navigating.
                if (actionSelectionModel.CurrentActiveGroup.GroupId == 0)
                {
                    //Nothing to go back to, cancel the menu
                    FrameworkUtils.runOnMainThread(() => { ActionSelectionMenuCanceledEvent(); });
                }
                else
                {
                    //Switch to prev menu
                    FrameworkUtils.runOnMainThread(() =>
                    {
                        switchMenu(actionSelectionModel.getPreviousGroup());
                    });
                }
            }
            else if (selectedAction is MenuActionGroup && selectedAction != actionSelectionModel.CurrentActiveGroup && !MenuActionUtils.isSelectableGroup(selectedAction))
            {
                //Switch to SMI's menu
                FrameworkUtils.runOnMainThread(() =>
                {
                    // Only a non-selectable group other than the current one opens as a submenu.
                    // Selectable groups and plain actions fall through to approval by Name.
                    switchMenu(selectedAction);
                });
            }
            else
            {
                //Finished selecting a result. Tell OpenSesameApp
                FrameworkUtils.runOnMainThread(() => { ActionSelectionMenuApprovedEvent(selectedAction.Name); });
            }
        }

        //Switch from one group to another
        private void switchMenu(MenuAction switchTo)
        {
            /* 
             * New menu bakes its coords for correct idle presentation
             * Immediate drill-down's caLEFT highlights
            */
            MenuActionGroup oldActionGroup = actionSelectionModel.CurrentActiveGroup;

            // oldActionGroup must be read before this call changes CurrentActiveGroup, because the
            // Back and immediate cases below compare against it.
            actionSelectionModel.switchMenu(switchTo as MenuActionGroup);

            MenuActionGroup newActionGroup = actionSelectionModel.CurrentActiveGroup;

            //For collecting new menu
            List<ActionSelectionMenuItem> newItemList = new List<ActionSelectionMenuItem>();

            int menuCount = newActionGroup.Actions.Count;

            double angleOffset = newActionGroup.AngleOffset * Math.PI / 180;

            // An immediate group turns its submenu by the angle its item had, so the new ring
            // lines up with the item under the pointer.
            if (MenuActionUtils.isImmediateGroup(switchTo))
                angleOffset += switchTo.Angle;

            float increment = (float)(Math.PI * 2 / menuCount);

            //Create and position new ASMI's
            for (int i = 0; i < menuCount; i++)
            {
                MenuAction action = newActionGroup.Actions[i];

                // The item for the immediate group itself is not recreated. The existing one is
                // kept from the old list below.
                if (action == switchTo && MenuActionUtils.isImmediateGroup(switchTo))
                    continue;
                if (currentSelectedItem.Action.IsBack && action == oldActionGroup && MenuActionUtils.isSelectableGroup(action))
                    continue;
                if (!action.Visible)
                    continue;

                ActionSelectionMenuItem asmi = getFreeItem(action);

                // Positions are computed only the first time a group is shown. Afterwards the
                // stored Position and Angle are reused, so this angleOffset no longer applies.
                if (!newActionGroup.PositionSet)
                {
                    var circleX = Math.Cos(i * 2 * Math.PI / menuCount + angleOffset) * asmBackground.Width / 2 + (asmBackground.Width / 2) - asmi.asmiBackdrop.Width / 2;
                    var circleY = Math.Sin(i * 2 * Math.PI / menuCount + angleOffset) * asmBackground.Height / 2 + (asmBackground.Height / 2) - asmi.asmiBackdrop.Height / 2;

                    asmi.Action.Position = new Point(circleX, circleY);
                    asmi.Action.Angle = angleOffset + (increment * i);
                }

                newItemList.Add(asmi);
                mainCanvas.Children.Add(asmi);
            }

            newActionGroup.PositionSet = true;

            //Copy and invalidate
            List<ActionSelectionMenuItem> oldItemList = new List<ActionSelectionMenuItem>(activeMenuItems);
            activeMenuItems.Clear();

            // When drilling into an immediate group, or backing out of one, the matching old item
            // stays on screen. It goes straight into activeMenuItems instead of animating out.
            if (MenuActionUtils.isImmediateGroup(switchTo) || (currentSelectedItem.Action.IsBack && MenuActionUtils.isImmediateGroup(oldActionGroup)))
            {
                ActionSelectionMenuItem itmToRemove = oldItemList.Find((item) =>
                {
                    return item.Action == (currentSelectedItem.Action.IsBack ? oldActionGroup : switchTo);
                });

                oldItemList.Remove(itmToRemove);
                activeMenuItems.Add(itmToRemove);
            }

            //Animate old menu out and free
            for (int i = 0; i < oldItemList.Count; i++)
            {
                ActionSelectionMenuItem menuItem = oldItemList[i];

                Action runnable;

                if (i == oldItemList.Count - 1)
                {
                    runnable = () =>
                    {
                        oldItemList.ForEach((itm) =>
                        {
                            freeMenuItems.Enqueue(itm);
                            mainCanvas.Children.Remove(itm);
                        });
                    };
                }
                else
                {
                    runnable = () =>
                    {
                    };
                }

                AnimationUtils.animateScaleXY(menuItem, 0, asmBackground.Width / 2, asmBackground.Height / 2, 200, 30 * i, runnable);
            }

            // New items all start after 50 ms and take 300 ms. They join activeMenuItems only in
            // the last callback, so hover detection skips them until then.
            for (int i = 0; i < newItemList.Count; i++)
            {
                ActionSelectionMenuItem menuItem = newItemList[i];

                Action runnable;

                if (i == newItemList.Count - 1)
                {
                    runnable = () =>
                    {
                        activeMenuItems.AddRange(newItemList);
                        animating = false;
                        // Hidden while switching, when the new items were not listed yet.
                        if (!IsOpen)
                            hideMenu();
                    };
                }
                else
                {
                    runnable = () => { };
                }

                var position = menuItem.Action.Position;

                AnimationUtils.animateScaleXY(menuItem, 1, position.X, position.Y, 300, 50, runnable);
            }
        }

        /// <summary>
        /// Mouse leaves the menu item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuItemMouseLeave(object sender, MouseEventArgs e)
        {
            // Guards against a second leave when nothing is selected. updateMousePosition calls
            // this with null event arguments.
            if (currentSelectedItem == null)
                return;

            ActionSelectionMenuItem menuItem = (ActionSelectionMenuItem)sender;
            // Clearing the selection and stopping the timer together end the dwell on this item.
            currentSelectedItem = null;

            menuItem.asmiHighlight.Visibility = Visibility.Hidden;
            asmCaption.Text = null;
            asmBackgroundTint.Visibility = Visibility.Hidden;

            //Stop the timer
            actionSelectionTimer.Stop();
        }

        /// <summary>
        /// Determind if the given point is inside a given menu item. Will work if the coordinates are not within the 2D space of the myriad spinning menu items
        /// </summary>
        /// <param name="point"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        private bool isPointInsideMenuItem(Point point, ActionSelectionMenuItem item)
        {
            // Both corners of the 80x80 backdrop are mapped into interfaceWindow space, so the
            // item's current scale and position count. The point must be in that same space, and
            // the bounds are inclusive.
            var startPointTransform = item.TransformToAncestor(((TopContainerWindow)System.Windows.Application.Current.MainWindow).mainWindow.interfaceWindow).Transform(new Point(0, 0));
            var endPointTransform = item.TransformToAncestor(((TopContainerWindow)System.Windows.Application.Current.MainWindow).mainWindow.interfaceWindow).Transform(new Point(item.asmiBackdrop.Width, item.asmiBackdrop.Height));

            if (point.X >= startPointTransform.X && point.X <= endPointTransform.X && point.Y >= startPointTransform.Y && point.Y <= endPointTransform.Y)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Update the wand selector location. Update cursorPositions and detect a ASMI hover + animateScaleXY()
        /// </summary>
        public void updateMousePosition(double mouseX, double mouseY)
        {
            if (!IsOpen)
                return;

            cursorPositionX = mouseX;
            cursorPositionY = mouseY;

            // The pointer follows the cursor even while animating. It is placed menu-local and
            // centred, e.g. mouseX 800 with Canvas.Left 760 gives 800 - 760 - 10 = 30.
            Canvas.SetLeft(asmPointer, mouseX - Canvas.GetLeft(this) - (asmPointer.Width / 2));
            Canvas.SetTop(asmPointer, mouseY - Canvas.GetTop(this) - (asmPointer.Height / 2));

            if (animating) return;

            bool found = false;
            // Only the first item containing the point is considered.
            foreach (ActionSelectionMenuItem item in activeMenuItems)
            {
                if (isPointInsideMenuItem(new Point(mouseX, mouseY), item))
                {
                    found = true;

                    //Detect Switch
                    if (selectedMenuItem != item)
                    {
                        // Moving to another item leaves the previous one first, which stops its
                        // timer before the new one starts.
                        if (selectedMenuItem != null)
                            menuItemMouseLeave(selectedMenuItem, null);
                        selectedMenuItem = item;

                        menuItemMouseEnter(item, null);

                        break;
                    }
                    else if (selectedMenuItem.Action != actionSelectionModel.CurrentActiveGroup && MenuActionUtils.isImmediateGroup(selectedMenuItem.Action) && actionTimerProgressBar.Progress > 0.33 && !disableDrillDown)
                    {
                        // Holding on an immediate group past a third of the dwell time opens it
                        // early, unless disableDrillDown is set.
                        FrameworkUtils.runOnMainThread(() =>
                        {
                            switchMenu(selectedMenuItem.Action);
                        });
                        break;
                    }
                    break;
                }
            }

            // Being over no item clears the selection and stops the timer.
            if (!found && selectedMenuItem != null)
            {
                menuItemMouseLeave(selectedMenuItem, null);
                selectedMenuItem = null;
            }
        }

        /// <summary>
        /// Reload all styling and the menu items
        /// </summary>
        public void reloadMenuFromSettings()
        {
            // Only the model is rebuilt. An open menu keeps its current items on screen.
            loadModel(Properties.Settings.Default.ActionSelectionStyle);
        }

        /// <summary>
        /// Hide an action from the menu
        /// </summary>
        /// <param name="name"></param>
        public void hideAction(string name)
        {
            actionSelectionModel.hideActionFromModel(name);
        }

        /// <summary>
        /// Show a hidden action from the menu
        /// </summary>
        /// <param name="name"></param>
        public void showAction(string name)
        {
            actionSelectionModel.showActionInModel(name);
        }

        public void hideAllTopActionsExcluding(List<string> actionsNotToHide)
        {
            actionSelectionModel.hideAllTopActionsExcluding(actionsNotToHide);
        }
        public void showAllTopActions()
        {
            actionSelectionModel.showAllTopActions();
        }

        /// <summary>
        /// A delegate to handle when a menu item has been approved
        /// </summary>
        public delegate void ActionSelectionMenu_Approved(string action);

        /// <summary>
        /// A delegate to handle when the menu has been canceled
        /// </summary>
        public delegate void ActionSelectionMenu_Canceled();
    }
}
