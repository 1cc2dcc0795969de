/*
 * A full-screen transparent overlay that shows a horizontal bar of action buttons, where each
 * button fires its action once the pointer has rested on it long enough. Items are kept by action
 * name in liveItems, and adding or removing one re-lays out the row, resizes mainCanvas and keeps
 * positioningTab centred; this is animated only while the window is showing. The bar can be moved
 * in two ways: the owner calls startMoving, updateMovement and stopMoving with pointer coordinates
 * after a dwell on the tab raises ActionBarMoveSelectedEvent, or configurePauseControlPosition
 * lets the user drag it with the mouse and confirm with Done, Cancel or Reset. The position is
 * stored in the PauseControlPosition setting, where -1 in either coordinate means no position has
 * been saved.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media.Animation;

using OpenSesameApp.Actions;
using OpenSesameApp.Utils;
using OpenSesameApp.Displays;
using OpenSesameApp.Localization;

namespace OpenSesameApp.Action_Bar
{
    /// <summary>
    /// Interaction logic for ActionBarWindow.xaml
    /// </summary>
    public partial class ActionBarWindow : Window
    {
        /// <summary>
        /// Signature of the event raised when the positioning tab's dwell timer runs out.
        /// </summary>
        public delegate void ActionBarMoveSelected();

        /// <summary>
        /// Set by Show and cleared by Hide; it decides whether layout changes take 300 ms
        /// animations or apply at once.
        /// </summary>
        private bool showing;
        /// <summary>
        /// True between startMoving and stopMoving; while set, leaving the bar or tab does not
        /// release timer control and the tab's dwell timer is not started.
        /// </summary>
        private bool moving;

        
        /// <summary>
        /// One dwell timer shared by all items; its progress ring is moved over whichever item the
        /// pointer entered last.
        /// </summary>
        private ActionTimer buttonTimer;
        /// <summary>
        /// Dwell timer for the positioning tab; when it runs out ActionBarMoveSelectedEvent is
        /// raised.
        /// </summary>
        private ActionTimer positionTimer;
        /// <summary>
        /// True from a mouse-down on the body during configuration until the next mouse-up;
        /// Window_MouseMove moves the bar only while it is set.
        /// </summary>
        private bool isDraggingBar;

        /// <summary>
        /// Keyed by SesameAction.Name; its Count also gives the slot index for the next item added.
        /// </summary>
        private Dictionary<string, ActionBarItem> liveItems = new Dictionary<string, ActionBarItem>();

        /// <summary>
        /// Pointer position in window coordinates when a drag began; each mouse move offsets the
        /// bar by the distance from here.
        /// </summary>
        private Point positioningOrigin;
        /// <summary>
        /// Set by configurePauseControlPosition and cleared by the Done and Cancel handlers; it
        /// allows dragging and stops a tab leave from releasing control.
        /// </summary>
        private bool isConfiguringPosition;

        /// <summary>
        /// Keeps a second bounce storyboard from starting while one is still running.
        /// </summary>
        private bool isBouncingButton;

        /// <summary>
        /// rootCanvas left and top captured when a drag starts, the base that pointer deltas are
        /// added to.
        /// </summary>
        private Point barPositionBeforeReposition;
        /// <summary>
        /// The item whose action runs when buttonTimer runs out; cleared when the pointer leaves an
        /// item.
        /// </summary>
        private ActionBarItem currentActiveItem;

        /// <summary>
        /// Whether hovering the body reveals the positioning tab and whether dwelling on the tab
        /// starts positionTimer.
        /// </summary>
        private bool movingEnabled;

        /// <summary>
        /// Raised each time the pointer enters the bar body, so the owner can hand dwell timing
        /// over to the bar.
        /// </summary>
        public event Action ActionBarAcquireTimerControlEvent;
        /// <summary>
        /// Raised from releaseTimerControl, once the pointer is outside both the body and the tab.
        /// </summary>
        public event Action ActionBarReleaseTimerControlEvent;
        /// <summary>
        /// Raised right after the hovered item's action is started, carrying that action.
        /// </summary>
        public event ActionBar.ActionBarActionOccured ActionBarActionOccuredEvent;
        /// <summary>
        /// Raised when positionTimer runs out while the pointer rests on the tab.
        /// </summary>
        public event ActionBarMoveSelected ActionBarMoveSelectedEvent;

        public ActionBarWindow()
        {
            InitializeComponent();

            // WPF only accepts AllowsTransparency when WindowStyle is None, so the style has to be
            // set as well.
            this.WindowStyle = WindowStyle.None;
            this.AllowsTransparency = true;

            // Apply settings
            DisplayManager displayManager = DisplayManager.Instance;
            // The window covers either the primary screen or the whole area spanned by all
            // displays, and every rootCanvas coordinate below is relative to this window's
            // top-left.
            if (Properties.Settings.Default.MultipleDisplaySupport == MultipleDisplaySupport.Primary)
            {
                System.Drawing.Rectangle screen = displayManager.PrimaryScreen.Bounds;
                this.Top = screen.Top;
                this.Left = screen.Left;
                this.Width = screen.Width;
                this.Height = screen.Height;
            } else
            {
                this.Top = displayManager.MinY;
                this.Left = displayManager.MinX;
                this.Width = displayManager.FullWidth;
                this.Height = displayManager.FullHeight;
            }

            // Each timer drives the progress ring it is attached to, so the user can see the dwell
            // filling up.
            this.buttonTimer = new ActionTimer();
            this.buttonTimer.ActionIntervalOver += buttonTimer_ActionIntervalOver;
            ActionTimerUtils.attachActionTimer(buttonProgressBar, this.buttonTimer);

            this.positionTimer = new ActionTimer();
            // The tab's dwell produces no action here; the owner decides what a move selection
            // does.
            this.positionTimer.ActionIntervalOver += () => { this.ActionBarMoveSelectedEvent?.Invoke(); };
            ActionTimerUtils.attachActionTimer(this.positioningProgressBar, this.positionTimer);

            // Styling of progress bars
            Panel.SetZIndex(this.buttonProgressBar, 1);
            // Both rings get the same green, and the item ring is drawn thicker than the tab ring.
            this.buttonProgressBar.setProgressThickness(6);
            this.buttonProgressBar.setProgressColor(Color.FromRgb(0, 214, 34));

            this.positioningProgressBar.setProgressThickness(3);
            this.positioningProgressBar.setProgressColor(Color.FromRgb(0, 214, 34));

            // Hide control canvas
            this.mainCanvas.Opacity = 0;
            
            // Set defaults
            showing = false;
            // The move tab is available from the start and appears on the first hover over the
            // body.
            movingEnabled = true;
        }

        /// <summary>
        /// Updates the item in place and does nothing for an action that has no item.
        /// </summary>
        public void updateItemLabel(SesameAction action, string label)
        {
            if (!this.liveItems.ContainsKey(action.Name))
            {
                return;
            }

            this.liveItems[action.Name].Label = label;
        }

        /// <summary>
        /// Items sit in a row with a 6 px gap, so a new item goes at Count × (Width + 6). For
        /// example, with 100 px items and two already present, it lands at 212. The body then
        /// widens by Width + 6, and the tab shifts right by half of that, 53 in this example, so it
        /// stays centred.
        /// </summary>
        public void addItemForAction(SesameAction action, string label)
        {
            ActionBarItem newActionItem = new ActionBarItem(action);
            newActionItem.Label = label;
            newActionItem.MouseEnteredEvent += onMouseEnteredItem;
            // The item's leave handler stops the shared timer, so a dwell can't finish on an item
            // the pointer has already left.
            newActionItem.MouseLeftEvent += buttonCanvas_MouseLeave;
            
            // Position next item
            Canvas.SetLeft(newActionItem, this.liveItems.Count * (newActionItem.Width + 6));
            // The item is added at zero scale, so it only becomes visible once its scale is raised
            // to 1.
            Canvas.SetTop(newActionItem, 0);

            // Button is created with zero size, because it's invisible
            // But needs to scale up to full size when added
            AnimationUtils.setScale(newActionItem, 0);


            // Add button to canvas, and others
            this.buttonHolder.Children.Add(newActionItem);
            // Count now includes the new item, so the checks below treat 1 as "this is the first
            // item".
            this.liveItems[action.Name] = newActionItem;

            // Animate widening of canvas to fit new button
            if (this.showing)
            {
                // For the first item the body only fades in and keeps its width; the item then
                // grows once the fade has finished.
                if (this.liveItems.Count == 1)
                {
                    // Fade in
                    AnimationUtils.animateOpacity(this.mainCanvas, 1, 300, 0, () =>
                    {
                        AnimationUtils.animateScale(newActionItem, 1, 300, 0);
                    });
                }
                else
                {
                    // Already showing, just widen
                    AnimationUtils.animateWidth(this.mainCanvas, this.mainCanvas.Width + newActionItem.Width + 6, 300, 0, () =>
                    {
                        AnimationUtils.animateScale(newActionItem, 1, 300, 0);
                    });

                    // Moving the tab by half the added width keeps it centred over the widened
                    // body.
                    AnimationUtils.animateX(this.positioningTab, Canvas.GetLeft(this.positioningTab) + ((newActionItem.Width + 6) / 2), 300, 0);
                }
            }
            else
            {
                // Not showing, so don't animate
                AnimationUtils.setScale(newActionItem, 1);

                // If first item, skip this step so it can be centered in it's new owner
                if (this.liveItems.Count != 1)
                {
                    // Zero-duration animations set the new width and tab position right away while
                    // the bar is hidden.
                    AnimationUtils.animateWidth(this.mainCanvas, this.mainCanvas.Width + newActionItem.Width + 6, 0, 0);
                    AnimationUtils.animateX(this.positioningTab, Canvas.GetLeft(this.positioningTab) + ((newActionItem.Width + 6) / 2), 0, 0);
                }
            } 
        }

        /// <summary>
        /// Does nothing for an action that has no item.
        /// </summary>
        public void removeItemForAction(SesameAction action)
        {
            if (!this.liveItems.ContainsKey(action.Name))
            {
                return;
            }

            ActionBarItem removing = this.liveItems[action.Name];
            if (removing != null)
            {
                this.liveItems.Remove(action.Name);

                // Items to the right of the removed one close the gap, so the next item added
                // at the end does not land on one of them.
                foreach (ActionBarItem item in this.liveItems.Values)
                {
                    // Every item to the right shifts left by one slot. For example, removing the
                    // item at 106 from items at 0, 106 and 212 moves the last one to 106, so the
                    // row again matches Count × (Width + 6).
                    if (Canvas.GetLeft(item) > Canvas.GetLeft(removing))
                    {
                        AnimationUtils.animateX(item, Canvas.GetLeft(item) - (removing.Width + 6), this.showing ? 300 : 0, 0);
                    }
                }

                if (this.showing)
                {
                    // Animate remove
                    AnimationUtils.animateScale(removing, 0, 300, 0, () =>
                    {
                        // The shrink or fade waits until the item has scaled away, and only then
                        // is the element taken off the canvas.
                        if (this.liveItems.Count > 0)
                        {
                            AnimationUtils.animateWidth(this.mainCanvas, this.mainCanvas.Width - (removing.Width + 6), 300, 0);
                            AnimationUtils.animateX(this.positioningTab, Canvas.GetLeft(positioningTab) - ((removing.Width + 6) / 2), 300, 0);
                        }
                        else
                        {
                            // Fade out
                            AnimationUtils.animateOpacity(this.mainCanvas, 0, 300, 0);
                        }

                        this.buttonHolder.Children.Remove(removing);
                    });
                }
                else
                {
                    if (this.liveItems.Count > 0)
                    {
                        AnimationUtils.animateWidth(this.mainCanvas, this.mainCanvas.Width - (removing.Width + 6), 0, 0);
                        AnimationUtils.animateX(this.positioningTab, Canvas.GetLeft(this.positioningTab) - ((removing.Width + 6) / 2), 0, 0);
                    }
                    else
                    {
                        // With no items left, the body is hidden at once instead of being
                        // narrowed.
                        this.mainCanvas.Opacity = 0;
                    }

                    this.buttonHolder.Children.Remove(removing);
                }
            }
        }

        /// <summary>
        /// Runs once the native window handle exists, which the top-most adjustment needs.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // Applied to the window just after its native handle is created.
            SystemHelpers.fixTopMostForNoTaskbarWindows(this);
        }

        /// <summary>
        /// Hides Window.Show, so it only runs when called through an ActionBarWindow reference.
        /// </summary>
        public new void Show()
        {
            // Reset position if it's not saved
            double xStart = Properties.Settings.Default.PauseControlPosition.X;
            double yStart = Properties.Settings.Default.PauseControlPosition.Y;
            // With no saved position, the bar is centred horizontally at the bottom of the screen,
            // with room left for the tab. For example, a 1920 px wide screen and a 400 px body
            // give x = 760. This default is saved at once.
            if (xStart == -1 || yStart == -1)
            {
                xStart = (SystemHelpers.fixDpiX((int)FrameworkUtils.getScreenSize().Width) / 2) - (this.mainCanvas.Width / 2);
                yStart = (SystemHelpers.fixDpiY((int)FrameworkUtils.getScreenSize().Height)) - (this.mainCanvas.Height) - this.positioningTab.Height;

                Properties.Settings.Default.PauseControlPosition = new System.Drawing.Point((int)xStart, (int)yStart);
                Properties.Settings.Default.Save();
            }

            // Move control in position
            Canvas.SetLeft(this.rootCanvas, xStart);
            Canvas.SetTop(this.rootCanvas, yStart);

            // showing is set before the window appears, so items added from here on animate in.
            this.showing = true;
            base.Show();

            // Buttons need to show in advance to properly calculate width of main canvas
            AnimationUtils.animateOpacity(this.buttonHolder, 1, 300, 0);

            // An empty bar keeps its body hidden; only the button holder fades in.
            if (this.liveItems.Count != 0)
            {
                AnimationUtils.animateOpacity(this.mainCanvas, 1, 300, 0);
            }
        }

        /// <summary>
        /// Hides Window.Hide; the native hide waits until the body has faded out.
        /// </summary>
        public new void Hide()
        {
            // Cleared first, so any item change during the fade is applied without animation.
            this.showing = false;

            // Hiding drops the highlight but does not raise the release event.
            this.highlightActionBar(false);
            AnimationUtils.animateOpacity(this.positioningTab, 0, 300, 0);
            AnimationUtils.animateOpacity(this.buttonHolder, 0, 300, 0);
            AnimationUtils.animateOpacity(this.mainCanvas, 0, 300, 0, () =>
            {
                base.Hide();
            });
        }

        /// <summary>
        /// Items are disabled so that hovering them while the bar follows the pointer cannot fire
        /// actions, and the tab turns blue while moving.
        /// </summary>
        public void startMoving()
        {
            this.moving = true;

            foreach (ActionBarItem button in this.liveItems.Values)
            {
                button.Enabled = false;
            }

            this.positioningTabRect.Fill = new SolidColorBrush(Color.FromRgb(0, 186, 255));
        }

        /// <summary>
        /// Does nothing for an action that has no item.
        /// </summary>
        public void enableItemForAction(SesameAction action, bool enable)
        {
            if (!this.liveItems.ContainsKey(action.Name))
            {
                return;
            }

            this.liveItems[action.Name].Enabled = enable;
        }

        public void stopMoving()
        {
            // Clearing this lets the mouse-leave handlers release timer control again.
            this.moving = false;

            // Reenable actions
            this.positioningTabRect.Fill = new SolidColorBrush(Color.FromArgb(102, 255, 255, 255));

            // Every item is enabled again, regardless of what enableItemForAction set before.
            foreach (ActionBarItem button in this.liveItems.Values)
            {
                button.Enabled = true;
            }

            // The bar is drawn above the pointer while it moves, so the pointer has usually left
            // it without the release that the MouseLeave handlers skip while moving.
            this.releaseUnlessMouseOver();

            // The position is saved through runOnMainThread with the bar's current canvas
            // coordinates.
            FrameworkUtils.runOnMainThread(() =>
            {
                // Save position
                Properties.Settings.Default.PauseControlPosition = new System.Drawing.Point((int)Canvas.GetLeft(this.rootCanvas), (int)Canvas.GetTop(this.rootCanvas));
                Properties.Settings.Default.Save();
            });
        }

        /// <summary>
        /// Places the bar horizontally centred on the pointer, with its body bottom 15 px above it,
        /// clamped to the screen. For example, pointer x 500 and a 400 px body give left 300. The
        /// lower limit lets the bar sit 30 px below the point where the tab would touch the screen
        /// bottom.
        /// </summary>
        public void updateMovement(double mouseX, double mouseY)
        {
            DisplayManager displayManager = DisplayManager.Instance;
            if (Properties.Settings.Default.MultipleDisplaySupport == MultipleDisplaySupport.Primary)
            {
                double x = mouseX - (this.mainCanvas.Width / 2);
                double y = mouseY - this.mainCanvas.Height - 15;

                // The primary screen's bounds are passed through fixDpiX and fixDpiY before the
                // body size is subtracted.
                double maxX = SystemHelpers.fixDpiX(displayManager.PrimaryScreen.Bounds.Width) - this.mainCanvas.Width;
                double maxY = SystemHelpers.fixDpiY(displayManager.PrimaryScreen.Bounds.Height) - this.mainCanvas.Height - this.positioningTab.Height + 30;

                Canvas.SetLeft(this.rootCanvas, MathUtils.clamp<double>(x, 0, maxX));
                Canvas.SetTop(this.rootCanvas, MathUtils.clamp<double>(y, 0, maxY));
            } else
            {
                // The pointer and the display bounds are absolute, so MinX and MinY are subtracted
                // to get window-relative canvas coordinates.
                double x = mouseX - displayManager.MinX - (this.mainCanvas.Width / 2);
                double y = mouseY - displayManager.MinY - this.mainCanvas.Height - 15;

                // Calculate local display
                System.Drawing.Rectangle localDisplay = displayManager.getBoundsForAbsolute(mouseX);
                double maxX = this.Width - this.mainCanvas.Width;
                double maxY = localDisplay.Bottom - displayManager.MinY - this.mainCanvas.Height - this.positioningTab.Height + 30;

                Canvas.SetLeft(this.rootCanvas, MathUtils.clamp<double>(x, 0, maxX));
                // The top limit is that display's top edge, shifted into window coordinates.
                Canvas.SetTop(this.rootCanvas, MathUtils.clamp<double>(y, localDisplay.Top - displayManager.MinY, maxY));
            }
        }

        /// <summary>
        /// Moves the shared progress ring over the entered item and starts the dwell for it.
        /// </summary>
        private void onMouseEnteredItem(ActionBarItem item, MouseEventArgs e)
        {
            this.currentActiveItem = item;

            Canvas.SetLeft(this.buttonProgressBar, Canvas.GetLeft(item));
            Canvas.SetTop(this.buttonProgressBar, Canvas.GetTop(item));
            this.buttonTimer.Start();
        }

        /// <summary>
        /// The action is started with coordinates 0, 0.
        /// </summary>
        private void buttonTimer_ActionIntervalOver()
        {
            this.currentActiveItem?.Action.startAction(0, 0);
            this.ActionBarActionOccuredEvent?.Invoke(this.currentActiveItem?.Action);
        }

        /// <summary>
        /// Stops the dwell and forgets the item, so the timer cannot later fire for an item the
        /// pointer has left.
        /// </summary>
        private void buttonCanvas_MouseLeave(object sender, MouseEventArgs e)
        {
            this.buttonTimer.Stop();

            this.currentActiveItem = null;
        }

        /// <summary>
        /// Enters drag mode: the tab's dwell move is disabled, the current position is remembered,
        /// items are disabled, the background is dimmed, and the Done, Cancel and Reset buttons
        /// appear. Cancel does not save, and the next Show places the bar from the saved setting.
        /// </summary>
        public void configurePauseControlPosition()
        {
            this.isConfiguringPosition = true;

            this.setMovingEnabled(false);
            

            this.barPositionBeforeReposition = new Point(Canvas.GetLeft(this.rootCanvas), Canvas.GetTop(this.rootCanvas));

            // The body shows even with no items, so there is a bar to drag.
            AnimationUtils.animateOpacity(this.mainCanvas, 1, 300, 0);

            // dim background
            this.Background.Opacity = 0.5;

            // Items are disabled so that hovering them while dragging cannot fire actions.
            foreach (ActionBarItem button in this.liveItems.Values)
            {
                button.Enabled = false;
            }

            this.btnDoneConfiguringPauseLocation.Visibility = Visibility.Visible;
            this.btnCancelConfiguringPauseLocation.Visibility = Visibility.Visible;
            this.btnResetConfiguringPauseLocation.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Leaves configuration and saves the bar's current position.
        /// </summary>
        private void btnDoneConfiguringBarLocation_Click(object sender, RoutedEventArgs e)
        {
            this.isConfiguringPosition = false;
            this.finishedBarControlPositioning(true);
        }

        /// <summary>
        /// The tab fades in only when moving is enabled, but the highlight and the acquire event
        /// happen on every entry.
        /// </summary>
        private void mainCanvas_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.movingEnabled)
            {
                AnimationUtils.animateOpacity(this.positioningTab, 1, 200, 0);
            }

            this.highlightActionBar(true); ;
            this.ActionBarAcquireTimerControlEvent?.Invoke();
        }

        private void mainCanvas_MouseLeave(object sender, MouseEventArgs e)
        {
            // While moving or dragging, the bar follows the pointer and leave events are
            // unreliable; the release check happens instead in stopMoving or on mouse-up.
            if (this.moving || this.isDraggingBar)
            {
                return;
            }

            // Moving from the body straight onto the tab keeps timer control; control is released
            // only when the pointer is outside the tab as well.
            Point p = e.GetPosition(this.positioningTab);
            if (p.X < 0 || p.X > this.positioningTab.Width || p.Y < 0 || p.Y > this.positioningTab.Height)
            {
                this.releaseTimerControl();
            }
        }

        private void positioningTab_MouseLeave(object sender, MouseEventArgs e)
        {
            // During configuration, leaving the tab neither releases control nor needs to stop the
            // dwell timer.
            if (this.moving || this.isConfiguringPosition)
            {
                return;
            }

            Point p = e.GetPosition(this.mainCanvas);
            // Moving from the tab back onto the body keeps timer control.
            if (p.X < 0 || p.X > this.mainCanvas.Width || p.Y < 0 || p.Y > this.mainCanvas.Height)
            {
                this.releaseTimerControl();
            }

            // Leaving the tab always cancels a pending move selection.
            this.positionTimer.Stop();
        }

        /// <summary>
        /// Hides the tab, drops the highlight and hands timer control back.
        /// </summary>
        private void releaseTimerControl()
        {
            AnimationUtils.animateOpacity(this.positioningTab, 0, 200, 0);
            this.highlightActionBar(false);
            this.ActionBarReleaseTimerControlEvent?.Invoke();
        }

        /// <summary>
        /// For a move or a drag that ends with the pointer outside the bar and its tab.
        /// </summary>
        private void releaseUnlessMouseOver()
        {
            // Both elements are checked, because the pointer may rest on either one when a move or
            // drag ends.
            if (!this.mainCanvas.IsMouseOver && !this.positioningTab.IsMouseOver)
            {
                this.releaseTimerControl();
            }
        }

        private void highlightActionBar(bool highlight)
        {
            // Only the alpha of the body fill changes, 128 when highlighted and 68 otherwise, and
            // its colour stays the same.
            byte targetOpacity = highlight ? (byte)128 : (byte)68;
            Color newColor = (this.mainCanvasBackground.Fill as SolidColorBrush).Color;
            newColor.A = targetOpacity;
            (this.mainCanvasBackground.Fill as SolidColorBrush).Color = newColor;
        }

        /// <summary>
        /// Leaves configuration without saving, so the setting keeps the position from before.
        /// </summary>
        private void btnCancelConfiguringBarLocation_Click(object sender, RoutedEventArgs e)
        {
            this.isConfiguringPosition = false;
            this.finishedBarControlPositioning(false);
        }

        /// <summary>
        /// Puts the bar at the same default spot that Show uses when nothing is saved, and saves it
        /// right away, even before Done is pressed.
        /// </summary>
        private void btnResetConfiguringBarLocation_Click(object sender, RoutedEventArgs e)
        {
            double xStart = (SystemHelpers.fixDpiX((int)FrameworkUtils.getScreenSize().Width) / 2) - (this.mainCanvas.Width / 2);
            double yStart = (SystemHelpers.fixDpiY((int)FrameworkUtils.getScreenSize().Height)) - (this.mainCanvas.Height) - this.positioningTab.Height;

            Properties.Settings.Default.PauseControlPosition = new System.Drawing.Point((int)xStart, (int)yStart);
            Properties.Settings.Default.Save();

            // Move control in position
            Canvas.SetLeft(this.rootCanvas, xStart);
            Canvas.SetTop(this.rootCanvas, yStart);
        }

        private void positioningTab_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.moving || !this.movingEnabled)
            {
                return;
            }

            // The dwell starts only when the tab is at least partly visible, so it cannot start
            // while the tab is hidden.
            if (this.positioningTab.Opacity != 0)
            {
                this.positionTimer.Start();
            }
        }

        /// <summary>
        /// Saves the position if asked, removes the dim and the configuration buttons, turns moving
        /// back on and hides the bar.
        /// </summary>
        public void finishedBarControlPositioning(bool saveNewPosition)
        {
            if (saveNewPosition)
            {
                // Save position
                Properties.Settings.Default.PauseControlPosition = new System.Drawing.Point((int)Canvas.GetLeft(this.rootCanvas), (int)Canvas.GetTop(this.rootCanvas));
                Properties.Settings.Default.Save();
            }

            // undim background
            this.Background.Opacity = 0;

            this.btnDoneConfiguringPauseLocation.Visibility = Visibility.Hidden;
            this.btnCancelConfiguringPauseLocation.Visibility = Visibility.Hidden;
            this.btnResetConfiguringPauseLocation.Visibility = Visibility.Hidden;

            // Configuring disabled moving; the next run starts with the move tab available.
            this.movingEnabled = true;
            this.Hide();
        }

        public bool isMovingEnabled()
        {
            return this.movingEnabled;
        }

        private void Window_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Ends a drag: the tab fades out, returns to its translucent white fill, and timer
            // control is released if the pointer is off the bar.
            if (this.isDraggingBar)
            {
                this.isDraggingBar = false;
                AnimationUtils.animateOpacity(this.positioningTab, 0, 300, 0);
                this.positioningTabRect.Fill = new SolidColorBrush(Color.FromArgb(102, 255, 255, 255));
                this.releaseUnlessMouseOver();
            }

            // Runs on every mouse-up in the window, whether or not a drag was under way.
            this.bounceDoneButton();
        }

        /// <summary>
        /// Adds the pointer's distance since mouse-down to the bar's starting position, then clamps
        /// the result. For example, a start of (300, 800), a mouse-down at (500, 850) and a pointer
        /// at (600, 820) give (400, 770).
        /// </summary>
        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.isDraggingBar)
            {
                Point newPosition = e.GetPosition(this);
                Vector diff = newPosition - positioningOrigin;
                double newX = barPositionBeforeReposition.X + diff.X;
                double newY = barPositionBeforeReposition.Y + diff.Y;

                DisplayManager displayManager = DisplayManager.Instance;
                if (Properties.Settings.Default.MultipleDisplaySupport == MultipleDisplaySupport.Primary)
                {
                    
                    double maxX = SystemHelpers.fixDpiX(displayManager.PrimaryScreen.Bounds.Width) - this.mainCanvas.Width;
                    double maxY = SystemHelpers.fixDpiY(displayManager.PrimaryScreen.Bounds.Height) - this.mainCanvas.Height - this.positioningTab.Height + 30;

                    Canvas.SetLeft(this.rootCanvas, MathUtils.clamp<double>(newX, 0, maxX));
                    Canvas.SetTop(this.rootCanvas, MathUtils.clamp<double>(newY, 0, maxY));
                } else
                {
                    // Calculate local display
                    System.Drawing.Rectangle localDisplay = displayManager.getBoundsForRelative(newPosition.X);
                    double maxX = this.Width - this.mainCanvas.Width;
                    double maxY = localDisplay.Bottom - displayManager.MinY - this.mainCanvas.Height - this.positioningTab.Height + 30;

                    Canvas.SetLeft(this.rootCanvas, MathUtils.clamp<double>(newX, 0, maxX));
                    Canvas.SetTop(this.rootCanvas, MathUtils.clamp<double>(newY, localDisplay.Top - displayManager.MinY, maxY));
                }
            }
        }

        /// <summary>
        /// A mouse-down on the body starts a drag only while configuring; the start position and
        /// pointer origin captured here are the base for Window_MouseMove.
        /// </summary>
        private void mainCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.isConfiguringPosition)
            {
                AnimationUtils.animateOpacity(this.positioningTab, 1, 300, 0);
                this.barPositionBeforeReposition = new Point(Canvas.GetLeft(this.rootCanvas), Canvas.GetTop(this.rootCanvas));
                this.positioningOrigin = e.GetPosition(this);
                this.isDraggingBar = true;
                this.positioningTabRect.Fill = new SolidColorBrush(Color.FromRgb(0, 186, 255));
            }
        }

        /// <summary>
        /// The tab is faded only when the value actually changes, so repeated calls do not restart
        /// the animation.
        /// </summary>
        public void setMovingEnabled(bool enabled)
        {
            if (enabled != this.movingEnabled)
            {
                AnimationUtils.animateOpacity(this.positioningTab, enabled ? 1 : 0, 200, 0);
            }

            this.movingEnabled = enabled;
        }

        /// <summary>
        /// Moves the Done button 80 px up over 0.4 s, speeding up as it goes, then back again, 0.8
        /// s in all. The property path expects the button's RenderTransform to be a group whose
        /// first child has a Y property.
        /// </summary>
        private void bounceDoneButton()
        {
            if (this.isBouncingButton)
            {
                return;
            }
            this.isBouncingButton = true;

            TimeSpan timespan = TimeSpan.FromSeconds(0.4);
            int distance = 80;

            Storyboard story = new Storyboard();
            var anim = new DoubleAnimation(-distance, timespan);
            anim.AutoReverse = true;
            anim.AccelerationRatio = 1;
            Storyboard.SetTarget(anim, this.btnDoneConfiguringPauseLocation);
            Storyboard.SetTargetProperty(anim, new PropertyPath("(UIElement.RenderTransform).Children[0].Y"));
            story.Children.Add(anim);

            // The guard is cleared only after the full up-and-back run has completed.
            story.Completed += (object s, EventArgs e) =>
            {
                this.isBouncingButton = false;
            };

            story.Begin();
        }
    }
}
