using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Speech.Synthesis;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using DirectShowLib;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using OpenSesameApp.Cascade;
using OpenSesameApp.MovementCalculators;
using OpenSesameApp.Actions;
using OpenSesameApp.KeyListeners;
using OpenSesameApp.Pointer;
using OpenSesameApp.Utils;
using Serilog;
using SesameEngineCLI;
using OpenSesameApp.Action_Bar;
using OpenSesameApp.Updater;
using OpenSesameApp.Onboarding;
using OpenSesameApp.Analytica;
using System.Windows.Controls;

namespace OpenSesameApp
{
    public partial class MainWindow : Window
    {
        const int UPDATE_CHECK_INTERVAL_IN_HOURS = 24;

        private SettingsWindow settingsWindow = null;
        public CursorInterfaceWindow interfaceWindow = null;

        public ActionBar actionBar;
        public CalibrationManager calibrationManager;

        private VideoCapture _capture;
        public int captureWidth = default(int);
        public int captureHeight = default(int);

        private bool hasMultipleCameras;
        private bool needCameraRepopulate = false;

        private BitmapSource frameBitmapSource;
        private bool showDebugWindow = false;
        private CVDebugWindow cvDebugWindow = null;

        private string selectedVideoCameraName = "";

        /// <summary>
        /// faceLocation, originalFaceLocation, movementRange and lastManualFaceLocation are in
        /// preview pixels. faceLocationFromCalibration and faceLocationFromEngine are in
        /// camera-frame pixels.
        /// </summary>
        private Rect faceLocation = new Rect();
        private Rect faceLocationFromCalibration = new Rect();
        private Rect faceLocationFromEngine = new Rect();
        private Rect originalFaceLocation = new Rect();
        private Rect movementRange = new Rect();
        private Rect lastManualFaceLocation = new Rect();

        private bool faceFound = false;
        private bool initialFaceFound = false;
        /// <summary>
        /// lastFoundFace and foundFace are in camera-frame pixels.
        /// </summary>
        private System.Drawing.Rectangle lastFoundFace;
        private int faceLostFrameCount = 0;
        private const int FACE_LOST_FRAME_MAX = 5;
        private bool reportedFaceLost = false;
        private Stopwatch faceLostStopwatch;
        /// <summary>
        /// Milliseconds; after 10 seconds of lost tracking in auto-detect mode, tracking restarts
        /// with a repositioning calibration.
        /// </summary>
        private long TIME_UNTIL_REPOSITION = 10 * 1000;

        private System.Windows.Forms.NotifyIcon notifyIcon = new System.Windows.Forms.NotifyIcon();

        double screenToFrameRatio;
        /// <summary>
        /// Milliseconds, filled by loadSettings.
        /// </summary>
        double clickTime;
        double mouseX;
        double mouseY;

        internal bool isDragging = false;
       
        double actionTriggeredX;
        double actionTriggeredY;
        /// <summary>
        /// Negative means no dwell anchor has been set yet.
        /// </summary>
        double clickLocationX = -1;
        double clickLocationY = -1;
        double innerFaceMargin = 0.15;

        PointerTimer pointerTimer;
        bool captureFaceFlag = false;

        internal bool isProcessing = false;
        public bool isPaused = false;
        bool actionBarHasTimerControl = false;
        public bool openedSesame = false;
        bool closeSesamePending = false;
        bool sesameRanBeforeSensitivityCalibration = false;
        bool dontClick = false;
        bool dontShowActionBar = false;

        private KeyListenerManager keyListenerManager;

        delegate void delActionDetected(int actionLocationX, int actionLocationY);
        bool isLeftMouseDown = false;
        bool isRightMouseDown = false;

        bool wasWindowMinimized = false;
        bool shuttingDown = false;

        private bool spoofingSignIn = false;

        private SesameEngineWrapper sesameEngine;

        // Configure selection of objects for tracking
        private bool isDraggingObjectSelection = false;
        private Point selectedObjectOrigin;

         // Automatic face detection
        private bool isAutoDetectFace = false;
        private CascadeClassifier _cascadeClassifier;
        System.Drawing.Rectangle foundFace;

        private bool isAlwaysClick = false;

        Stopwatch uptimeStopwatch;
        const int uptimeSecondsDelta = 30;
        double lastReportedUptimeSeconds = 0;

        internal VoiceCommandsManager voiceCommandsManager;

        private bool shouldCheckForAutoDetectInEndOfRun;

        private CascadePolicy currentCascadePolicy;
        private FanAngleCascade fanAngleCascade;
        private SingleAngleCascade singleAngleCascade;

        private WatchdogWatcher watchdogWatcher;

        private bool active;

        /// <summary>
        /// PRC flavour frames are halved in size, and the cascade input is shrunk by a further 0.7.
        /// </summary>
        private const float globalPRCScale = 0.5f;
        private const float PRCCascadeAdditionalScale = 0.7f;

        private System.Timers.Timer alwaysOnTopTimer;
        private const int onTopCheckInterval = 300;

        public MainWindow()
        {
            Activated += MainWindow_Activated;
            Deactivated += MainWindow_Deactivated;
            Assembly assembly = Assembly.GetExecutingAssembly();
            System.Console.WriteLine("Running version: " + assembly.GetName().Version);
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            // The exception handler is registered before any further setup, so failures from here
            // on are reported.
            sesameEngine = new SesameEngineWrapper(FrameworkUtils.FullLogPath(), "Nose.xml", showDebugWindow);
            InitializeComponent();
            Topmost = Properties.Settings.Default.showSesameOnTop;
            captureFaceFlag = false;
            isProcessing = false;
            isAutoDetectFace = false;
            isPaused = false;
            openedSesame = false;
            dontClick = false;
            dontShowActionBar = false;
            shouldCheckForAutoDetectInEndOfRun = false;
            SystemHelpers.getActualDPI();
            pointerTimer = new PointerTimer();
            uptimeStopwatch = new Stopwatch();
            faceLostStopwatch = new Stopwatch();

            lblStatus.Content = StatusMessageOpeningCamera;

            if (!populateNumberOfCameras()) {
                MessageBox.Show("No camera was detected on this computer. Sesame needs a camera to operate, application will now close.", "Attention");
                FrameworkUtils.shutDownApplication();
            }

            Stream iconStream = Application.GetResourceStream(new Uri("/Assets/favicon.ico", UriKind.Relative)).Stream;
            notifyIcon.Icon = new System.Drawing.Icon(iconStream);
            notifyIcon.Visible = true;

            // A single click and a double click on the tray icon both restore the window.
            notifyIcon.Click += notifyIcon_MouseDoubleClick;
            notifyIcon.DoubleClick += notifyIcon_MouseDoubleClick;

            actionBar = new ActionBar();
            actionBar.ActionBarMoveSelectedEvent += actionBarMoveSelected;
            actionBar.ActionBarAcquireTimerControlEvent += giveTimerControlToActionBar;
            actionBar.ActionBarReleaseTimerControlEvent += takeTimerControlFromActionBar;

            _cascadeClassifier = new CascadeClassifier(AppDomain.CurrentDomain.BaseDirectory + "haarcascade_frontalface_alt2.xml");
            Properties.Settings.Default.PropertyChanged += SettingChanged;
            isAutoDetectFace = Properties.Settings.Default.AutoDetectFace;

            var screenRect = System.Windows.Forms.Screen.PrimaryScreen.Bounds;

            asmMovementCalculator = new ASMMovementCalculator(screenRect.Width, screenRect.Height);
            absoluteMovementCalculator = new AbsoluteMovementCalculator(screenRect.Width, screenRect.Height);
            adaptiveMovementCalculator = new AdaptiveMovementCalculator(screenRect.Width, screenRect.Height);

            fanAngleCascade = new FanAngleCascade(120, 5);
            singleAngleCascade = new SingleAngleCascade(10);
            currentCascadePolicy = fanAngleCascade;

            GlobalEvents.onStartSesame += globalStartSesameRequested;
            GlobalEvents.onStopSesame += globalStopSesameRequested;
            GlobalEvents.onDisableClicking += disableClickingRequested;
            GlobalEvents.onHideActionsExcluding += hideActionsExcludingRequested;
            GlobalEvents.onShowAllActions += showAllActionsRequested;
            GlobalEvents.ondisableActionDrilldown += disableActionDrillDownRequested;

            // When speech is unsupported, the setting is forced off so startup never calls into
            // the null manager.
            SpeechRecognitionError error;
            if(VoiceCommandsManager.isSpeechRecognitionSupported(out error))
            {
                voiceCommandsManager = new VoiceCommandsManager();
                voiceCommandsManager.startSesameCommandRecognized += startTrackingCommand;
                voiceCommandsManager.sesameRespoitionCommandRecognized += restartTrackingCommand;
                voiceCommandsManager.stopSesameCommandRecognized += stopTrackingCommand;
                voiceCommandsManager.pauseSesameCommandRecognized += pauseSesameCommand;
                voiceCommandsManager.resumeSesameCommandRecognized += resumeSesameCommand;
            }
            else
            {
                Properties.Settings.Default.voiceCommandsEnabled = false;
                voiceCommandsManager = null;
            }

            Microsoft.Win32.SystemEvents.SessionSwitch += SystemEvents_SessionSwitch;
            // When always-on is off, any watchdog left from an earlier run is stopped.
            if (Properties.Settings.Default.keepSesameAlwaysOn)
            {
                createWatchdogWatcher();
            } else
            {
                WatchdogWatcher.KillWatchDog();
            }
            // The timer fires on a pool thread; ensureStillOnTop marshals its work to the main
            // thread.
            alwaysOnTopTimer = new System.Timers.Timer(onTopCheckInterval);
            alwaysOnTopTimer.Elapsed += ensureStillOnTop;
            alwaysOnTopTimer.Start();
            darkModeOverlay.Opacity = Properties.Settings.Default.darkMode;
        }

        public void updateDarkMode()
        {
            darkModeOverlay.Opacity = Properties.Settings.Default.darkMode;
            if (calibrationManager != null && calibrationManager.calibrationWindow != null)
            {
                calibrationManager.calibrationWindow.updateDarkMode();
            }
        }

        private void ensureStillOnTop(object sender, ElapsedEventArgs e)
        {
            FrameworkUtils.runOnMainThread(() =>
            {
                if (Properties.Settings.Default.showSesameOnTop)
                {
                    // While tracking runs normally the main window is not raised. It is raised
                    // again when tracking is off or lost, unless onboarding is showing.
                    if (!isSesameRunning() || reportedFaceLost)
                    {
                        if (!OnboardingWindow.isOnboardingShown)
                        {
                            SystemHelpers.bringNoTaskbarWindowToTop(this);
                        }
                    }
                }

                if (OnboardingWindow.isOnboardingShown)
                {
                    SystemHelpers.bringWindowToTop(OnboardingWindow.activeOnboardingWindow);
                }

                if (calibrationManager != null)
                {
                    calibrationManager.bringCalibrationWindowToTop();
                }
                // The cursor window is not raised while a drag is in progress.
                if (interfaceWindow != null && !Application.Current.sesameMainWindow().isDragging)
                {
                    SystemHelpers.bringNoTaskbarWindowToTop(interfaceWindow);
                }
            });
        }

        private void MainWindow_Activated(object sender, EventArgs e)
        {
            active = true;
            if (!openedSesame)
            {
                AnimationUtils.animateOpacity(lblInactive, 0, 400);
            }
        }

        private void MainWindow_Deactivated(object sender, EventArgs e)
        {
            active = false;
            // The prompt appears only when face search would otherwise run, because
            // findFaceToTrack skips detection while the window is inactive.
            if (!openedSesame && isAutoDetectFace && _capture != null && calibrationManager == null)
            {
                AnimationUtils.animateOpacity(lblInactive, 1, 400);
            }
        }

        private void SystemEvents_SessionSwitch(object sender, Microsoft.Win32.SessionSwitchEventArgs e)
        {
            switch(e.Reason)
            {
                // Locking the screen stops tracking and releases the camera; unlocking reopens the
                // selected camera.
                case Microsoft.Win32.SessionSwitchReason.SessionLock:
                    Serilog.Log.Information("Screen has been locked");
                    if (btnStopTracking.IsVisible)
                    {
                        btnStopTracking_Click(this, null);
                    }
                    if (_capture != null)
                    {
                        destroyCapture();
                    }
                    break;
                case Microsoft.Win32.SessionSwitchReason.SessionUnlock:
                    {
                        Serilog.Log.Information("Screen has been unlocked");
                        openSelectedCamera();
                    }
                    break;

            }
        }

        /// <summary>
        /// The dwell timer restarts so that a dwell can drop the bar once it is moving.
        /// </summary>
        private void actionBarMoveSelected()
        {
            actionBar.startMoveingActionBar();
            pointerTimer.start();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            Task.Run(() =>
            {
                // The next periodic check is scheduled only when no update was scheduled.
                bool isUpdateIsScheduled = checkForUpdates();
                if (!isUpdateIsScheduled)
                {
                    // Since there's no newer version we should schedule the next check.
                    scheduleNextCheck();
                }
            });

            setupMainWindowAndstartupCamera();
            showOnboardingOnFirstRun();
        }


        private void showOnboardingOnFirstRun()
        {
            // The flag is saved before the window opens, so onboarding is shown only once even if
            // the app closes during it.
            if (!Properties.Settings.Default.shownOnboarding)
            {
                // First time the the user uses Sesame
                Properties.Settings.Default.shownOnboarding = true;
                Properties.Settings.Default.Save();

                OnboardingWindow onboardingWindow = new OnboardingWindow();
                onboardingWindow.openOnboardingWindow();
            }
        }

        /// <summary>
        /// The native window handle first exists here, and both the key listener and the USB
        /// notification receive this window.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            keyListenerManager = new KeyListenerManager(this);
            setupKeyboardListenersBeforeRun();

            USBUtils.RegisterUsbDeviceNotification(this, refreshCameraList);
        }

        private void refreshCameraList()
        {
            // The camera list is not rebuilt during a run; stop rebuilds it.
            if (isProcessing)
            {
                needCameraRepopulate = true;
            }
            else
            {
                populateNumberOfCameras();
            }
        }

        private void dwellKeyEvent(GlobalKeyboardHook.KeyboardState keyState)
        {
            if (openedSesame && isProcessing)
            {
                if (keyState == GlobalKeyboardHook.KeyboardState.KeyDown)
                {
                    // Key auto-repeat sends repeated KeyDown events. The flag makes only the first
                    // one press the button, and a KeyUp without a prior press does nothing.
                    if (!isLeftMouseDown)
                    {
                        MouseController.LeftDown((int)mouseX, (int)mouseY);
                        isLeftMouseDown = true;
                    }
                }
                else if (keyState == GlobalKeyboardHook.KeyboardState.KeyUp)
                {
                    if (isLeftMouseDown)
                    {
                        MouseController.LeftUp((int)mouseX, (int)mouseY);
                        isLeftMouseDown = false;
                    }
                }
            }
        }

        private void rightKeyEvent(GlobalKeyboardHook.KeyboardState keyState)
        {
            if (openedSesame && isProcessing)
            {
                if (keyState == GlobalKeyboardHook.KeyboardState.KeyDown)
                {
                    if (!isRightMouseDown)
                    {
                        MouseController.RightDown((int)mouseX, (int)mouseY);
                        isRightMouseDown = true;
                    }
                }
                else if (keyState == GlobalKeyboardHook.KeyboardState.KeyUp)
                {
                    if (isRightMouseDown)
                    {
                        MouseController.RightUp((int)mouseX, (int)mouseY);
                        isRightMouseDown = false;
                    }
                }
            }
        }

        private void loadSettings()
        {
            // Seconds are converted to milliseconds, for example 1.5 to 1500.
            clickTime = Properties.Settings.Default.ClickTimeSeconds * 1000;
            // The AACCompanion flavour always clicks, whatever the setting says.
            if (FlavorManager.currentFlavor == AppFlavors.AACCompanion)
            {
                isAlwaysClick = true;
            } else
            {
                isAlwaysClick = Properties.Settings.Default.AlwaysClickMode;
            }
        }


        private void setupTrialIndication(bool isTrial)
        {
            lblTrialIndicator.Visibility = Visibility.Hidden;
        }

        private bool showTrialExpiredMessage()
        {
            return this.Dispatcher.Invoke(() =>
            {
                return new TrialExpiredWindow().ShowDialog().Value;
            });
        }

        /// <summary>
        /// Settings can change from any thread, so handling is marshalled to the main thread.
        /// </summary>
        private void SettingChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            FrameworkUtils.runOnMainThread(new Action(() =>
            {
                if (e.PropertyName == "VerticalSensitivity" || e.PropertyName == "HorizontalSensitivity")
                {
                    setMovementRangeAccordingToFaceLocation(openedSesame);
                    drawFaceLocation();
                    if (interfaceWindow != null)
                    {
                        interfaceWindow.updateControlRegionRect(adaptiveMovementCalculator.getControlRegion());
                    }
                }
                else if (e.PropertyName == "cursorControlMode")
                {
                    if ((CursorControlModes)Properties.Settings.Default.cursorControlMode == CursorControlModes.Absolute)
                    {
                        mouseMovementCalculator = absoluteMovementCalculator;
                    }
                    else
                    {
                        mouseMovementCalculator = adaptiveMovementCalculator;
                    }
                    // The menu calculator is not replaced while it is active. The new mode takes
                    // effect when returnMouseMovementCalculator runs.
                    if (currentMovementCalculator != asmMovementCalculator)
                    {
                        currentMovementCalculator = mouseMovementCalculator;
                    }
                    if (interfaceWindow != null)
                    {
                        interfaceWindow.updateControlRegionRect(adaptiveMovementCalculator.getControlRegion());
                    }
                }
                else if (e.PropertyName == "ActionSelectionStyle")
                {
                    if (interfaceWindow != null)
                    {
                        var actionSelectionMenuControl = interfaceWindow.getASM();
                        // An open menu is closed and treated as cancelled before it is rebuilt, so
                        // the pointer calculator and dwell timer recover.
                        if (interfaceWindow.isActionSelectionMenuOpen())
                        {
                            actionSelectionMenuControl.hideMenu();
                            asmCanceled();
                        }
                        actionSelectionMenuControl.reloadMenuFromSettings();
                    }
                }
                else if (e.PropertyName == "replaceDwellKeyEnabled" || e.PropertyName == "replaceRightKeyEnabled")
                {
                    if (isProcessing)
                    {
                        if (Properties.Settings.Default.replaceDwellKeyEnabled || Properties.Settings.Default.replaceRightKeyEnabled)
                        {
                            if (actionBar != null)
                            {
                                actionBar.hide();
                            }
                        }
                        else if (calibrationManager == null)
                        {
                            if (actionBar != null)
                            {
                                actionBar.show();
                            }
                        }
                    }
                } else if (e.PropertyName == "AutoDetectFace")
                {
                    if (isProcessing)
                    {
                        // This toggles rather than sets, so two flips during one run cancel out
                        // and stop does not switch mode.
                        shouldCheckForAutoDetectInEndOfRun = !shouldCheckForAutoDetectInEndOfRun;
                    }
                    else
                    {
                        changeDetectionMode();
                    }
                } else if(e.PropertyName == "adaptiveControlRatio")
                {
                    if (adaptiveMovementCalculator != null)
                    {
                        adaptiveMovementCalculator.updateScreenRatio((float)Properties.Settings.Default.adaptiveControlRatio);
                    }
                }
            }));
        }

        private void changeDetectionMode()
        {
            isAutoDetectFace = Properties.Settings.Default.AutoDetectFace;
            faceLocationMarkerFill.Visibility = (isAutoDetectFace ? Visibility.Hidden : Visibility.Visible);

            if (!isAutoDetectFace)
            {
                faceLocation = lastManualFaceLocation;
                setMovementRangeAccordingToFaceLocation(false);
                drawFaceLocation();

                if (!active)
                {
                    AnimationUtils.animateOpacity(lblInactive, 0, 400);
                }
            }
            else if (!active)
            {
                AnimationUtils.animateOpacity(lblInactive, 1, 400);
            }

            setStatusLabelAccordingToCalibrationMode();
        }

        private void startTrackingHotKey()
        {
            Log.Information("HOTKEY: start tracking");
            startTrackingCommand();
        }

        private void restartTrackingHotKey()
        {
            Log.Information("HOTKEY: REstart tracking");
            restartTrackingCommand();
        }

        private void stopTrackingHotKey()
        {
            Log.Information("HOTKEY: stop tracking");
            Analytics.Instance.TrackAsync(AnalyticEvents.StopTrackingHotKeyPressed);
            stopTrackingCommand();
        }

        private void startTrackingCommand()
        {
            Log.Information("Command for starting Sesame called");
            // Start, stop, pause and resume commands are no-ops in the wrong state, so repeated
            // voice or hotkey commands are harmless.
            if (!openedSesame)
            {
                btnStartTracking_Click(this, null);
            }
        }

        private void restartTrackingCommand()
        {
            Log.Information("Command for restarting Sesame called");
            // Restart is honoured only in auto-detect mode, because repositioning finds the face
            // automatically.
            if (openedSesame && isProcessing && isAutoDetectFace)
            {
                restartTracking();
            }
        }

        private void stopTrackingCommand()
        {
            Log.Information("Command for stopping Sesame called");
            if (openedSesame)
            {
                btnStopTracking_Click(this, null);
            }
        }

        private void pauseSesameCommand()
        {
            Log.Information("Command for pausing Sesame called (openedSesame={0}, isProcesseing={1}, isPaused={2})", openedSesame, isProcessing, isPaused);
            if (openedSesame && isProcessing && !isPaused)
            {
                togglePauseSesameCommand();
            }
        }

        private void resumeSesameCommand()
        {
            Log.Information("Command for resuming Sesame called (openedSesame={0}, isProcesseing={1}, isPaused={2})", openedSesame, isProcessing, isPaused);
            if (openedSesame && isProcessing && isPaused)
            {
                togglePauseSesameCommand();
            }
        }

        private void togglePauseSesameCommand()
        {
            SesameAction pauseAction = ActionManager.Instance.getActionByName("Pause");
            pauseAction.startAction(0, 0);
            // The label is chosen from isPaused after the Pause action has run.
            actionBar.updateActionLabel(pauseAction, isPaused ? "RESUME" : "PAUSE");
        }

        [OpenSesameApp.Utils.BackgroundThread]
        private bool checkForUpdates()
        {
            ApplicationUpdater appUpdater = new ApplicationUpdater();
            // The handler is attached before the check, so a found version brings up the dialog.
            appUpdater.OnNewVersionAvailableEvent += (version) => showNewVersionQuestion(appUpdater, version);
            return appUpdater.checkForUpdates();
        }

        [OpenSesameApp.Utils.BackgroundThread]
        private void scheduleNextCheck()
        {
            // Setup a timmer for periodic check.
            double periodicCheckIntervalInMiliseconds = TimeSpan.FromHours(UPDATE_CHECK_INTERVAL_IN_HOURS).TotalMilliseconds;
            var timer = new System.Timers.Timer(periodicCheckIntervalInMiliseconds);

            timer.Elapsed += (object sender, ElapsedEventArgs e) =>
            {
                timer.Dispose();
                // As at start-up, a found update schedules the next check from its dialog.
                if (!checkForUpdates())
                {
                    scheduleNextCheck();
                }
            };

            // Each timer fires once and disposes itself; every round creates a new timer.
            timer.AutoReset = false;
            timer.Enabled = true;
        }

        [OpenSesameApp.Utils.BackgroundThread]
        private void showNewVersionQuestion(ApplicationUpdater updater, AvailableVersion version)
        {
            FrameworkUtils.runOnMainThread(() =>
            {
                string alertMessage = "Would you like to download and install it now?\n\nNOTE: Updating will require assistance to resume hands free control";
                string alertTitle = "New version available";
                string detailsTitle = $"What's new in {version.displayName}?";
                string detailsContent = version.news;
                string alertResultingMessage = $"Open Sesame version {version.displayName} is available\n{alertMessage}";

                MessageBoxResult result = MessageBoxWithLink.Show(alertResultingMessage, alertTitle, detailsTitle, detailsContent);

                if (result == MessageBoxResult.Yes)
                {
                    Task.Run(() =>
                    {
                        updater.OnShutDownRequestEvent += () =>
                        {
                            FrameworkUtils.shutDownApplication();
                        };

                        updater.OnDownloadErrorEvent += (errorCode) =>
                        {
                            // ERROR_USER_DECLINED shows no message, but every error code reschedules the
                            // check.
                            if (errorCode != ApplicationUpdater.ERROR_USER_DECLINED)
                            {
                                MessageBox.Show("Couldn't download update, Please try again later.\nIf the problem persists, contact Sesame at support@vendor.example", "Couldn't Update", System.Windows.MessageBoxButton.OK);
                            }
                            scheduleNextCheckAndSyncIfNeeded();
                        };

                        updater.downloadVersionAndInstall(version);
                    });
                }
                else
                {
                    Task.Run(() => { scheduleNextCheckAndSyncIfNeeded(); });
                }
            });
        }

        [OpenSesameApp.Utils.BackgroundThread]
        private void scheduleNextCheckAndSyncIfNeeded()
        {
            scheduleNextCheck();
        }

        private void setupMainWindowAndstartupCamera()
        {
            Analytics.Instance.TrackAsync(AnalyticEvents.ApplicationLaunched, new Dictionary<string, string>()
            {
                {"App Version", Assembly.GetExecutingAssembly().GetName().Version.ToString() }
            });

            setupTrialIndication(false);
            openSelectedCamera();
            lblInitializing.Visibility = Visibility.Hidden;

            this.Focus();

            if (showDebugWindow)
            {
                cvDebugWindow = new CVDebugWindow();
                cvDebugWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                cvDebugWindow.Left = this.Left + this.Width;
                cvDebugWindow.Top = this.Top;
                cvDebugWindow.Show();
            }

            if (Properties.Settings.Default.voiceCommandsEnabled)
            {
                // Non-null here, because the constructor forces this setting off when the manager
                // is not created.
                voiceCommandsManager.startVoiceRecognition();
            }
        }

        private void didNotSignIn()
        {
            if (!shuttingDown)
            {
                MessageBox.Show("You must sign in to use this application. Application will now close", "Attention");
                this.Close();
            }
        }

        internal void createWatchdogWatcher()
        {
            // Repeated calls keep the existing watcher.
            if (watchdogWatcher != null)
            {
                return;
            }
            watchdogWatcher = new WatchdogWatcher(10000);
        }

        internal void killWatchdogWatcher()
        {
            if (watchdogWatcher != null)
            {
                watchdogWatcher.stopMonitoring();
                WatchdogWatcher.KillWatchDog();
                watchdogWatcher = null;
            }
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // InvokeAsync queues the delay and the heartbeat stop, so the message box below is
            // shown without waiting for them.
            Dispatcher.InvokeAsync(() =>
            {
                Thread.Sleep(10000);
                watchdogWatcher?.stopHeartbeat();
            });

            MessageBox.Show($"{FlavorManager.MainWindowTitle} has unexpectedly stopped. We apologize for the inconvinience. If the problem persists kindly let us know at support@vendor.example");
        }

        private void asmActionSelected(string action)
        {
            ActionManager actionManager = ActionManager.Instance;
            // The action starts at the dwell point stored when the dwell completed.
            actionManager.startAction(action, actionTriggeredX, actionTriggeredY);
            if (actionManager.hasFlag(SesameAction.FLAG_DISABLES_POINTER_MOVEMENT))
            {
                mouseX = actionTriggeredX;
                mouseY = actionTriggeredY;
            }
            // An action with FLAG_CONTINUOUS adds a Quit_Always button, with its label depending on the
            // action, plus a handler that removes the button when it is used.
            if (actionManager.getActionByName(action).hasFlag(SesameAction.FLAG_CONTINUOUS))
            {
                string quitAlwaysText;
                if (action == "Always_Click")
                {
                    quitAlwaysText = "STOP\nCLICKING";
                }
                else
                {
                    quitAlwaysText = "STOP\nDRAGGING";
                }
                actionBar.addAction(actionManager.getActionByName("Quit_Always"), quitAlwaysText);
                actionBar.ActionBarActionOccuredEvent += quitAlwaysModeActionPerformed;
            }
            returnMouseMovementCalculator();
        }

        private void quitAlwaysModeActionPerformed(SesameAction action)
        {
            if (action.Name == "Quit_Always")
            {
                // The handler detaches itself, so every added button gets exactly one handler.
                actionBar.ActionBarActionOccuredEvent -= quitAlwaysModeActionPerformed;
                actionBar.removeAction(ActionManager.Instance.getActionByName("Quit_Always"));
            }
        }

        private void asmCanceled()
        {
            pointerTimer.start();
            returnMouseMovementCalculator();
        }

        private void returnMouseMovementCalculator()
        {
            currentMovementCalculator = mouseMovementCalculator;
        }

        private void giveTimerControlToActionBar()
        {
            // While the action bar holds timer control, ProcessFrame keeps the dwell timer stopped
            // unless the bar is moving.
            actionBarHasTimerControl = true;
        }

        private void takeTimerControlFromActionBar()
        {
            actionBarHasTimerControl = false;
            pointerTimer.startIfStopped();
        }

        /// <summary>
        /// Combo item positions match DirectShow device indexes, and openCamera passes them to
        /// VideoCapture with the DirectShow backend. With no devices, the list is left as it was
        /// and false is returned.
        /// </summary>
        private bool populateNumberOfCameras()
        {
            hasMultipleCameras = false;
            var devices = DsDevice.GetDevicesOfCat(DirectShowLib.FilterCategory.VideoInputDevice);
            if (devices.Length == 0)
            {
                return false;
            }

            cmbCameraList.Items.Clear();
            for (int i = 0; i < devices.Length; i++)
            {
                DsDevice camera = devices[i];
                cmbCameraList.Items.Add(camera.Name);
            }

            hasMultipleCameras = devices.Length > 1;

            initializeCameraChoice();
            return true;
        }

        private void setInitialFaceLocation()
        {
            var relativeLocation = imgCameraPreview.TransformToAncestor(((TopContainerWindow)Application.Current.MainWindow).mainWindow).Transform(new Point(0, 0));
            double width = imgCameraPreview.Width;
            // This is the preview height; for example, 0.625 * 480 = 300.
            double height = screenToFrameRatio * captureHeight;
            double heightProportion = 1.0 / 3;
            double widthProportion = 0.20d;
            // A centred rectangle 20% of the preview wide and a third high. For a 400x300 preview
            // it is (160,100,80,100).
            faceLocation = new Rect((1 - widthProportion) * width / 2, (1 - heightProportion) * height / 2, widthProportion * width, heightProportion * height);
            setMovementRangeAccordingToFaceLocation(false);
        }

        private void drawFaceLocation()
        {
            if (faceLocation.IsEmpty)
            {
                faceLocationMarker.Visibility = Visibility.Hidden;
                faceLocationMarkerFill.Visibility = Visibility.Hidden;
            }
            else
            {
                faceLocationMarker.Width = faceLocation.Width;
                faceLocationMarker.Height = faceLocation.Height;
                Canvas.SetLeft(faceLocationMarker, faceLocation.X);
                Canvas.SetTop(faceLocationMarker, faceLocation.Y);

                faceLocationMarkerFill.Width = faceLocation.Width;
                faceLocationMarkerFill.Height = faceLocation.Height;
                Canvas.SetLeft(faceLocationMarkerFill, faceLocation.X);
                Canvas.SetTop(faceLocationMarkerFill, faceLocation.Y);

                updateFaceLocationClip(faceLocationMarker.Width, faceLocationMarker.Height);

                faceLocationMarker.Visibility = Visibility.Visible;
            }

            if (movementRange.IsEmpty)
            {
                movementRangeMarker.Visibility = Visibility.Hidden;
            }
            else
            {
                // The Exclude clip dims everything outside the movement range. Showing the marker
                // is left to startSesameRun.
                movementRangeMarkerEmptyClip.Rect = new Rect(movementRange.TopLeft, movementRange.BottomRight);
            }
        }

        /// <summary>
        /// The choice is made in priority order: the current camera name, then the saved preferred
        /// name, then the first device. The camera is reopened only when one was chosen before and
        /// the choice changed, for example after unplugging. The first call leaves opening to
        /// startup.
        /// </summary>
        private void initializeCameraChoice()
        {
            string oldCameraName = this.selectedVideoCameraName;
            bool selectedBefore = this.selectedVideoCameraName != "";

            int cameraIndex = cmbCameraList.Items.IndexOf(selectedVideoCameraName);
            if (cameraIndex == -1)
            {
                cameraIndex = cmbCameraList.Items.IndexOf(Properties.Settings.Default.preferredCameraName);
            }
            if (cameraIndex == -1)
            {
                cameraIndex = 0;
            }
            if (cmbCameraList.Items.Count > 0)
            {
                // Setting the index in code does not open a camera, because
                // cmbCameraList_SelectionChanged acts only while the drop-down is open.
                cmbCameraList.SelectedIndex = cameraIndex;
                selectedVideoCameraName = (string)cmbCameraList.SelectedItem;
                if (selectedBefore && oldCameraName != selectedVideoCameraName)
                {
                    openCamera(cmbCameraList.SelectedIndex);
                }
            }
            else
            {
                cmbCameraList.SelectedIndex = -1;
                selectedVideoCameraName = "";
            }
        }

        private bool openSelectedCamera()
        {
            return openCamera(cmbCameraList.SelectedIndex);
        }

        /// <summary>
        /// The capture is mirrored and any previous capture is released first. Only a
        /// NullReferenceException from the constructor is caught here.
        /// </summary>
        private bool openCamera(int cameraIndex)
        {
            setStatusLabelAccordingToCalibrationMode();

            if (_capture != null)
            {
                destroyCapture();
            }
            try
            {
                _capture = new VideoCapture(cameraIndex, VideoCapture.API.DShow);
            }
            catch (NullReferenceException expt)
            {
                Console.WriteLine("Failed to open camera ({0}) - {1}", cameraIndex, expt.Message);
                _capture = null;
            }
            if (_capture == null)
            {
                MessageBox.Show("Failed to open the camera." + (hasMultipleCameras ? "Try selecting a different camera." : ""), "Attention");
                return false;
            }

            _capture.FlipHorizontal = true;
            _capture.SetCaptureProperty(Emgu.CV.CvEnum.CapProp.Fps, 30);
            captureWidth = _capture.Width;
            captureHeight = _capture.Height;
            // A width or height of zero means the device opened but reports no frame size.
            if (captureWidth == 0 || captureHeight == 0)
            {
                MessageBox.Show("Failed to open the camera." + (hasMultipleCameras ? "Try selecting a different camera." : ""), "Attention");
                return false;
            }

            if (FlavorManager.currentFlavor == AppFlavors.PRCVersion)
            {
                captureWidth = (int)(captureWidth * globalPRCScale);
                captureHeight = (int)(captureHeight * globalPRCScale);
            }

            // The handler is attached before Start so no grabbed frame is missed.
            _capture.ImageGrabbed += _capture_ImageGrabbed;
            _capture.Start();
            // Preview pixels per frame pixel, for example 400/640 = 0.625. Both axes use this one
            // ratio, which assumes the Uniform preview keeps the camera's aspect.
            screenToFrameRatio = imgCameraPreview.Width / captureWidth;
            return true;
        }

        private void destroyCapture()
        {
            if (_capture != null)
            {
                _capture.Stop();
                _capture.ImageGrabbed -= _capture_ImageGrabbed;
                _capture.Dispose();
                _capture = null;
            }
        }

        /// <summary>
        /// ImageGrabbed is raised on the capture's background thread, not the UI thread.
        /// </summary>
        void _capture_ImageGrabbed(object sender, EventArgs e)
        {
            ProcessFrame();
        }

        private Rect transformScreenToCamera(System.Windows.Shapes.Rectangle rectInScreen)
        {
            double x = 1.0 / screenToFrameRatio * Canvas.GetLeft(rectInScreen);
            double y = 1.0 / screenToFrameRatio * Canvas.GetTop(rectInScreen);
            double width = 1.0 / screenToFrameRatio * rectInScreen.Width;
            double height = 1.0 / screenToFrameRatio * rectInScreen.Height;
            return new Rect(x, y, width, height);
        }

        private Rect transformScreenToCamera(Rect rectInScreen)
        {
            double x = 1.0 / screenToFrameRatio * rectInScreen.X;
            double y = 1.0 / screenToFrameRatio * rectInScreen.Y;
            double width = 1.0 / screenToFrameRatio * rectInScreen.Width;
            double height = 1.0 / screenToFrameRatio * rectInScreen.Height;
            return new Rect(x, y, width, height);
        }

        /// <summary>
        /// For example, with a ratio of 0.625, a camera rectangle of (320,240,100,100) becomes
        /// (200,150,62.5,62.5) on the preview.
        /// </summary>
        private Rect transformCameraToScreen(Rect rectInCamera)
        {
            double x = screenToFrameRatio * rectInCamera.X;
            double y = screenToFrameRatio * rectInCamera.Y;
            double width = screenToFrameRatio * rectInCamera.Width;
            double height = screenToFrameRatio * rectInCamera.Height;
            return new Rect(x, y, width, height);
        }

        /// <summary>
        /// Each value is truncated toward zero, so 12.9 becomes 12.
        /// </summary>
        private System.Drawing.Rectangle systemRectangleFromRect(Rect rect)
        {
            int x = (int)rect.X;
            int y = (int)rect.Y;
            int width = (int)rect.Width;
            int height = (int)rect.Height;
            return new System.Drawing.Rectangle(x, y, width, height);
        }

        public delegate void engineInitiatedOnObjectCallback(Mat Frame);
        /// <summary>
        /// Runs on the main thread. It stores the start rectangle that anchors the movement range
        /// during tracking, and a picture of it shown as guidance when tracking is lost.
        /// </summary>
        public void engineInitiatedOnObject(Mat frame)
        {
            lblStatus.Content = StatusMessageTracking;

            Mat faceImage = new Mat(frame, systemRectangleFromRect(transformScreenToCamera(faceLocation)));
            originalFaceLocation = faceLocation;
            imgRepositionFace.Source = loadBitmap(faceImage.Bitmap);
            imgRepositionFace.Width = originalFaceLocation.Width;
            imgRepositionFace.Height = originalFaceLocation.Height;
            if (Properties.Settings.Default.hideWindowOnTrackingStart)
            {
                WindowState = WindowState.Minimized;
            }
        }

        public delegate void engineProcessedFrameCallback(Mat Frame, Mat debugFrame);
        public void UpdateOnUIThread(Mat frame, Mat debugFrame)
        {
            this.frameBitmapSource = loadBitmap(frame.Bitmap);
            imgCameraPreview.Source = frameBitmapSource;

            if (showDebugWindow && debugFrame != null)
            {
                var debugFrameBitmapSource = loadBitmap(debugFrame.Bitmap);
                cvDebugWindow.imgCameraPreview.Source = debugFrameBitmapSource;
            }

            if (calibrationManager != null)
            {
                calibrationManager.updateCameraFrame(frameBitmapSource);
            }
            if (isProcessing || isAutoDetectFace)
            {
                drawFaceLocation();
            }
            if (!isProcessing && isAutoDetectFace)
            {
                setMovementRangeAccordingToFaceLocation(false);
            }
            // The pointer is driven from the main thread using mouseX and mouseY, which the
            // capture thread computed. The pointer is not moved while the menu is open, or while
            // the action manager has FLAG_DISABLES_POINTER_MOVEMENT set.
            if (isProcessing && openedSesame)
            {
                interfaceWindow.updateVisualFeedback(frameBitmapSource, transformScreenToCamera(faceLocation));

                if (currentMovementCalculator is AdaptiveMovementCalculator)
                {
                    interfaceWindow.updateControlRegionRect(adaptiveMovementCalculator.getControlRegion());
                }
                if (faceFound)
                {
                    initialFaceFound = true;
                    if (!ActionManager.Instance.hasFlag(SesameAction.FLAG_DISABLES_POINTER_MOVEMENT))
                    {
                        if (!interfaceWindow.isActionSelectionMenuOpen())
                        {
                            MouseController.MoveTo((int)mouseX, (int)mouseY);
                        }
                        interfaceWindow.updateMousePosition(mouseX, mouseY);
                    }

                    if (pointerTimer.IsRunning)
                    {
                        // Progress is clamped to 1. With clickTime 1500, an elapsed time of 750
                        // gives 0.5, and 1800 gives 1.
                        interfaceWindow.updateClickProgress(pointerTimer.Elapsed > clickTime ? 1 : (pointerTimer.Elapsed / clickTime));
                    }
                    else
                    {
                        interfaceWindow.updateClickProgress(0);
                    }

                    // The face is found again, so the loss report ends. The stopwatch is cleared,
                    // so a later loss starts a fresh 10 second count.
                    if (reportedFaceLost)
                    {
                        faceLostStopwatch.Stop();
                        faceLostStopwatch.Reset();

                        hideRepositionGuidance();
                        reportedFaceLost = false;
                    }
                }
                else
                {
                    pointerTimer.reset();
                    // Loss is reported once per episode, and only after the face was seen at least
                    // once since tracking started. Later lost frames only check the timeout, and
                    // only in auto-detect mode do they restart tracking automatically.
                    if (initialFaceFound && !reportedFaceLost)
                    {
                        reportedFaceLost = true;
                        faceLostStopwatch.Start();

                        notifyIcon.ShowBalloonTip(
                            3000,
                            "Open Sesame",
                            "Tracking lost, please assume original position",
                            System.Windows.Forms.ToolTipIcon.Info);

                        showRepositionGuidance();
                    } else if(faceLostStopwatch.ElapsedMilliseconds >= TIME_UNTIL_REPOSITION && isAutoDetectFace)
                    {
                        faceLostStopwatch.Stop();
                        faceLostStopwatch.Reset();

                        restartTracking();
                    }
                }
            }
        }

        /// <summary>
        /// Only sets a flag; the capture thread acts on it during the next tracked frame. Requests
        /// are ignored in manual mode.
        /// </summary>
        public void requestReposition()
        {
            if (isAutoDetectFace)
            {
                isRestartTrackingRequested = true;
            }
        }

        /// <summary>
        /// Tracking state is saved because the measurement clears openedSesame, and it is restored
        /// when the measurement finishes. The cursor window is recreated only if it was closed in
        /// between.
        /// </summary>
        public void requestMeasureSensitivity(CalibrationManager.CalibrationFinishedMeasuring calibrationFinished,
                                              CalibrationManager.CalibrationAborted calibrationAborted)
        {
            sesameRanBeforeSensitivityCalibration = openedSesame;
            performOnceOnMainThreadAtEndOfProcessingLoop(() =>
            {
                closeCalibration();
                openedSesame = false;
                calibrationManager = new CalibrationManager(CalibrationType.MeasureSensitivity,
                                                            measureSensitivityFoundFace,
                                                            (double hr, double vr) =>
                                                            {
                                                                performOnceOnMainThreadAtEndOfProcessingLoop(() =>
                                                                {
                                                                    if (sesameRanBeforeSensitivityCalibration)
                                                                    {
                                                                        openedSesame = true;
                                                                    }
                                                                    closeCalibration();
                                                                    if (sesameRanBeforeSensitivityCalibration && interfaceWindow == null)
                                                                    {
                                                                        addPauseActionAndShowActionBar();
                                                                        FrameworkUtils.runOnMainThread(() =>
                                                                        {
                                                                            showNewCursorInterfaceWindow();
                                                                        });
                                                                    }
                                                                }, false);
                                                                calibrationFinished(hr, vr);
                                                            },
                                                            measureSensitivityLostFace,
                                                            () =>
                                                            {
                                                                performOnceOnMainThreadAtEndOfProcessingLoop(() =>
                                                                {
                                                                    closeCalibration();
                                                                }, false);
                                                                calibrationAborted();
                                                            },
                                                            Application.Current.sesameMainWindow().captureWidth,
                                                            Application.Current.sesameMainWindow().captureHeight,
                                                            this.Dispatcher);
                calibrationManager.openCalibrationWindow();
                Activate();
            });
        }

        private void measureSensitivityFoundFace(Rect foundFace)
        {
            calibrationFoundFace(foundFace);
        }

        /// <summary>
        /// Stopping processing while the calibration is open sends later frames back to face
        /// search.
        /// </summary>
        private void measureSensitivityLostFace()
        {
            performOnceOnMainThreadAtEndOfProcessingLoop(() =>
            {
                isProcessing = false;
            }, false);
        }

        /// <summary>
        /// All teardown runs between frames. Clearing isProcessing while a repositioning
        /// calibration is open sends frames to face search. When a face is found,
        /// calibrationFoundFace restarts the run as a repositioning.
        /// </summary>
        private void restartTracking()
        {
            performOnceOnMainThreadAtEndOfProcessingLoop(() =>
            {
                hideRepositionGuidance();
                interfaceWindow?.Close();
                interfaceWindow = null;
                clearActionBar();
                ActionManager.Instance.clearCurrentAction();
                captureFaceFlag = false;
                isProcessing = false;
                calibrationManager = new CalibrationManager(CalibrationType.Repositioning,
                                                            calibrationFoundFace,
                                                            null,
                                                            null,
                                                            userAbortedCalibration,
                                                            captureWidth,
                                                            captureHeight,
                                                            this.Dispatcher);
                calibrationManager.updateCameraFrame(frameBitmapSource);
                calibrationManager.openCalibrationWindow();
            }, false);
        }

        private void showRepositionGuidance()
        {
            // The minimized state is remembered so hideRepositionGuidance can minimize the window
            // again.
            wasWindowMinimized = (WindowState == WindowState.Minimized);
            showAndBringToFront();
            lblTrackingLost.Visibility = Visibility.Visible;
            lblRepositionGuide.Visibility = Visibility.Visible;
            lblStatus.Content = StatusMessageTrackingLost;
            lblStatus.FontWeight = FontWeights.Bold;
            borderRepositionFace.Visibility = Visibility.Visible;
            Canvas.SetLeft(borderRepositionFace, originalFaceLocation.Left);
            Canvas.SetTop(borderRepositionFace, originalFaceLocation.Top);
        }

        private void hideRepositionGuidance()
        {
            lblTrackingLost.Visibility = Visibility.Hidden;
            lblRepositionGuide.Visibility = Visibility.Hidden;
            lblStatus.Content = StatusMessageTracking;
            lblStatus.FontWeight = FontWeights.Normal;
            borderRepositionFace.Visibility = Visibility.Hidden;

            if (wasWindowMinimized)
            {
                WindowState = WindowState.Minimized;
            }
        }

        private void UpdateFaceLocation()
        {
            if (!foundFace.IsEmpty)
            {   
                Rect convertedValue = transformCameraToScreen(new Rect(foundFace.X, foundFace.Y, foundFace.Width, foundFace.Height));
                Canvas.SetLeft(faceLocationMarker, convertedValue.X);
                Canvas.SetTop(faceLocationMarker, convertedValue.Y);
                faceLocationMarker.Width = convertedValue.Width;
                faceLocationMarker.Height = convertedValue.Height;
                updateFaceLocationClip(faceLocationMarker.Width, faceLocationMarker.Height);
            }
        }

        /// <summary>
        /// Runs on the capture thread for every grabbed frame. Each frame goes to exactly one
        /// branch, in this order: search for a face when no tracking is set up, initialise the
        /// engine once when captureFaceFlag is set, or track. UI work is always marshalled to the
        /// main thread.
        /// </summary>
        private void ProcessFrame()
        {
            Mat originalFrame = new Mat(), debugFrame = new Mat();
            if (_capture.Retrieve(originalFrame, 0))
            {
                if (originalFrame != null)
                {
                    if (FlavorManager.currentFlavor == AppFlavors.PRCVersion)
                    {
                        // An empty target size makes Resize use the scale factors. Frames are
                        // halved here, which matches the captureWidth and captureHeight halving in
                        // openCamera; for example 640x480 becomes 320x240.
                        CvInvoke.Resize(originalFrame, originalFrame, new System.Drawing.Size(), globalPRCScale, globalPRCScale, Inter.Cubic);
                    }
                    if (showDebugWindow)
                    {
                        debugFrame = originalFrame.Clone();
                    }
                    // The engine receives every frame, whatever the tracking state. Without the
                    // debug window, debugFrame is still the empty Mat created above, so a valid
                    // pointer is always passed.
                    sesameEngine.feedFrame(originalFrame.Ptr, debugFrame.Ptr);

                    // OpenSesame processing is in the following order:
                    //      1. Find face (if auto detect face is on or calibration is running)
                    //      2a. Calibrate with the chosen face
                    //      2b. Track the chosen face

                    if ((isAutoDetectFace || calibrationManager != null) && !captureFaceFlag && !isProcessing)
                    {
                        findFaceToTrack(originalFrame);
                    }
                    else if (captureFaceFlag)
                    {
                        if (isAutoDetectFace)
                        {
                            setMovementRangeAccordingToFaceLocation(false);
                        }

                        // faceLocationFromCalibration is in camera-frame pixels, not preview
                        // pixels. Manual starts convert it with transformScreenToCamera, and
                        // calibration passes frame coordinates directly.
                        sesameEngine.initializeTrackingWithRegionInFrame(originalFrame.Ptr,
                            (int)faceLocationFromCalibration.X,
                            (int)faceLocationFromCalibration.Y,
                            (int)faceLocationFromCalibration.Width,
                            (int)faceLocationFromCalibration.Height);
                        FrameworkUtils.runOnMainThread(new engineInitiatedOnObjectCallback(engineInitiatedOnObject), originalFrame);

                        if (calibrationManager != null)
                        {
                            calibrationManager.objectLearned();
                            // Only initial calibration and repositioning end here with the
                            // tracking UI shown. A sensitivity measurement keeps its calibration
                            // window open.
                            if (calibrationManager.calibrationType == CalibrationType.InitialCalibration || calibrationManager.calibrationType == CalibrationType.Repositioning)
                            {
                                closeCalibration();
                                addPauseActionAndShowActionBar();
                                FrameworkUtils.runOnMainThread(() =>
                                {
                                    showNewCursorInterfaceWindow();
                                });
                            }
                        }

                        // These two are set last, so the next frame takes the tracking branch and
                        // the engine is initialised exactly once per request.
                        captureFaceFlag = false;
                        isProcessing = true;
                    }
                    else if (isProcessing)
                    {
                        // A reposition request is consumed on the capture thread. The return skips
                        // the end-of-loop step, so the restart work queued by restartTracking runs
                        // at the end of a later frame.
                        if (isRestartTrackingRequested)
                        {
                            isRestartTrackingRequested = false;
                            restartTracking();
                            return;
                        }

                        sesameEngine.processFrame(originalFrame.Ptr);
                        faceLocationFromEngine = new Rect(sesameEngine.objectRectLeft(),
                                                          sesameEngine.objectRectTop(),
                                                          sesameEngine.objectRectWidth(),
                                                          sesameEngine.objectRectHeight());

                        // The engine reports camera-frame coordinates; faceLocation is always kept
                        // in preview coordinates.
                        faceLocation = transformCameraToScreen(faceLocationFromEngine);

                        // Either calibrate, or perform mouse movement, Actions, and attach to interface

                        if (calibrationManager == null)
                        {
                            if (sesameEngine.isObjectFound())
                            {
                                faceFound = true;

                                currentMovementCalculator.calculate(faceLocation, out mouseX, out mouseY,
                                    ActionManager.Instance.hasFlag(SesameAction.FLAG_DISABLES_POINTER_MOVEMENT));
                                var actionManager = ActionManager.Instance;

                                if (actionBar.IsMoving)
                                {
                                    actionBar.updateActionBarMovement(mouseX, mouseY);
                                }

                                if (actionManager.isInMidAction() && actionManager.CurrentAction.hasFlag(SesameAction.FLAG_UPDATABLE))
                                {
                                    actionManager.updateAction(mouseX, mouseY, currentMovementCalculator.getFaceLocXRatio(), currentMovementCalculator.getFaceLocYRatio());
                                }

                                if (!Properties.Settings.Default.replaceDwellKeyEnabled && !Properties.Settings.Default.replaceRightKeyEnabled)
                                {
                                    // Any of these conditions stops the dwell timer and clears the
                                    // progress ring. A moving action bar still lets the dwell run
                                    // while the bar holds timer control, so a dwell can drop the
                                    // bar.
                                    if (isPaused || dontClick || (actionBarHasTimerControl && !actionBar.IsMoving) || Properties.Settings.Default.NoClickMode || actionManager.hasFlag(SesameAction.FLAG_DISABLE_TIMER))
                                    {
                                        if (pointerTimer.IsRunning)
                                        {
                                            pointerTimer.stop();
                                            FrameworkUtils.runOnMainThread(new Action(() =>
                                            {
                                                interfaceWindow.updateClickProgress(0);
                                            }));
                                        }
                                    }
                                    else if (interfaceWindow != null && !interfaceWindow.isActionSelectionMenuOpen())
                                    {
                                        // A negative click location means no dwell anchor exists
                                        // yet. This re-anchoring only happens when multiple
                                        // display support is disabled.
                                        if (Properties.Settings.Default.MultipleDisplaySupport == Displays.MultipleDisplaySupport.Primary &&
                                            (clickLocationX < 0 || clickLocationY < 0))
                                        {
                                            clickLocationX = mouseX;
                                            clickLocationY = mouseY;
                                            pointerTimer.reset();
                                        }
                                        else if (Math.Pow(mouseX - clickLocationX, 2) + Math.Pow(mouseY - clickLocationY, 2) > Math.Pow(Properties.Settings.Default.dwellRegionThreshold, 2))
                                        {
                                            clickLocationX = mouseX;
                                            clickLocationY = mouseY;
                                            pointerTimer.reset();
                                        }
                                        else
                                        {
                                            pointerTimer.startIfStopped();
                                            // When a dwell completes, exactly one thing happens,
                                            // in this priority: drop a moving action bar, advance
                                            // an action already in progress, click directly in
                                            // always-click mode, or open the action selection menu
                                            // on the main thread.
                                            if (pointerTimer.Elapsed > clickTime)
                                            {
                                                // The trigger point is stored because the menu
                                                // action is started later at this position, not
                                                // wherever the pointer has moved to by then.
                                                actionTriggeredX = mouseX;
                                                actionTriggeredY = mouseY;
                                                pointerTimer.stop();
                                                if (actionBar.IsMoving)
                                                {
                                                    actionBar.stopMovingActionBar();
                                                    FrameworkUtils.runOnMainThread(() =>
                                                    {
                                                        interfaceWindow.updateClickProgress(0);
                                                    });
                                                }
                                                else if (ActionManager.Instance.isInMidAction())
                                                {
                                                    ActionManager.Instance.actionStep(mouseX, mouseY);
                                                }
                                                else if (isAlwaysClick)
                                                {
                                                    ActionManager.Instance.startAction("Click", mouseX, mouseY);
                                                }
                                                else
                                                {
                                                    FrameworkUtils.runOnMainThread(new delActionDetected(actionDetected), (int)mouseX, (int)mouseY);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                faceFound = false;
                            }

                            reportAnalyticsUptime();
                        }
                        else if (calibrationManager != null)
                        {
                            // During a sensitivity measurement the calibration gets engine
                            // rectangles in camera-frame pixels, or null when the object is not
                            // found.
                            calibrationManager.feedFaceRect(sesameEngine.isObjectFound() ? faceLocationFromEngine : (Rect?)null);
                        }
                    }

                    if (showDebugWindow)
                    {
                        sesameEngine.drawDebugFrame(debugFrame.Ptr);
                    }
                    FrameworkUtils.runOnMainThread(new engineProcessedFrameCallback(UpdateOnUIThread), originalFrame, debugFrame);
                    originalFrame.Dispose();
                    debugFrame.Dispose();
                }
            }
            fireActionsAtEndOfProcessLoop();
        }

        /// <summary>
        /// A global start may ask for no action bar. The bar is shown only when neither key
        /// replacement is on.
        /// </summary>
        private void addPauseActionAndShowActionBar()
        {
            if (dontShowActionBar)
            {
                return;
            }
            SesameAction pauseAction = ActionManager.Instance.getActionByName("Pause");
            if (!Properties.Settings.Default.NoClickMode)
            {
                actionBar.addAction(ActionManager.Instance.getActionByName("Pause"), "PAUSE");
                actionBar.ActionBarActionOccuredEvent += (SesameAction action) => {
                    if (action.Name == "Pause")
                    {
                        actionBar.IsMovingEnabled = !isPaused;
                        actionBar.enableAction(ActionManager.Instance.getActionByName("Quit_Always"), !isPaused);
                        actionBar.updateActionLabel(pauseAction, isPaused ? "RESUME" : "PAUSE");
                    }
                };
            }
            if (!Properties.Settings.Default.replaceDwellKeyEnabled && !Properties.Settings.Default.replaceRightKeyEnabled)
            {
                actionBar.show();
            }
        }

        /// <summary>
        /// The cascade runs only while tracking is started, the window is active, or a calibration
        /// is open. Otherwise no face is reported. This is why the "Click here to activate" overlay
        /// appears when the window loses focus in auto-detect mode.
        /// </summary>
        private void findFaceToTrack(Mat frame)
        {
            if (openedSesame || active || calibrationManager != null)
            {
                Image<Gray, byte> imageClone = frame.ToImage<Gray, byte>();
                if (FlavorManager.currentFlavor == AppFlavors.PRCVersion)
                {
                    // In the PRC flavour the cascade input is shrunk again, and the result is
                    // scaled back up by the same factor. For example, a 320-wide frame becomes 224
                    // wide, and a face at x=70 in the cascade image maps back to x=100.
                    imageClone = imageClone.Resize(PRCCascadeAdditionalScale, Inter.Nearest);
                }
                var rect = currentCascadePolicy.findFace(_cascadeClassifier, imageClone);
                if (rect != CascadePolicy.NO_FACE)
                {
                    foundFace = rect;
                    if (FlavorManager.currentFlavor == AppFlavors.PRCVersion)
                    {
                        foundFace.X = (int)(foundFace.X / PRCCascadeAdditionalScale);
                        foundFace.Y = (int)(foundFace.Y / PRCCascadeAdditionalScale);
                        foundFace.Width = (int)(foundFace.Width / PRCCascadeAdditionalScale);
                        foundFace.Height = (int)(foundFace.Height / PRCCascadeAdditionalScale);
                    }
                    faceLostFrameCount = 0;
                    // Negative inflation shrinks each side by 15%, so the tracked area is 70% of
                    // the detection. For example, a face of 100x100 at (50,40) becomes 70x70 at
                    // (65,55).
                    foundFace.Inflate((int)(-innerFaceMargin * foundFace.Width), (int)(-innerFaceMargin * foundFace.Height));
                    lastFoundFace = foundFace;
                    // After the first hit from the fan search, the single-angle policy continues
                    // from the angle that found the face. Once the current policy reports done,
                    // the search falls back to the fan policy.
                    if (currentCascadePolicy is FanAngleCascade)
                    {
                        singleAngleCascade.currentAngle = fanAngleCascade.currentAngle;
                        currentCascadePolicy = singleAngleCascade;
                        currentCascadePolicy.start();
                    }
                }
                else
                {
                    // Short detection gaps are bridged. The last face is reused for up to
                    // FACE_LOST_FRAME_MAX consecutive misses (5), and it is cleared on the next
                    // miss (the 6th).
                    faceLostFrameCount++;
                    if (lastFoundFace.IsEmpty || faceLostFrameCount > FACE_LOST_FRAME_MAX)
                    {
                        faceLostFrameCount = 0;
                        foundFace = lastFoundFace = System.Drawing.Rectangle.Empty;
                    }
                    else
                    {
                        foundFace = lastFoundFace;
                    }
                }
                if (currentCascadePolicy.isDone())
                {
                    currentCascadePolicy = fanAngleCascade;
                    currentCascadePolicy.start();
                }
            }
            else
            {
                foundFace = System.Drawing.Rectangle.Empty;
            }

            // faceLocation is in preview coordinates, but the calibration below receives foundFace
            // in camera-frame coordinates.
            faceLocation = (foundFace.IsEmpty ? Rect.Empty : transformCameraToScreen(new Rect(foundFace.X, foundFace.Y, foundFace.Width, foundFace.Height)));

            FrameworkUtils.runOnMainThread(UpdateFaceLocation);
            if (calibrationManager != null)
            {
                calibrationManager.feedFaceRect(foundFace.IsEmpty ? null : new Rect?(new Rect(foundFace.X, foundFace.Y, foundFace.Width, foundFace.Height)));
            }
        }

        /// <summary>
        /// Uptime is reported once per 30 second bucket using integer division. For example, 95,000
        /// ms gives 95 s, which falls in bucket 3 and is reported as 90. Nothing is sent before the
        /// first 30 seconds.
        /// </summary>
        private void reportAnalyticsUptime()
        {
            if ((int)((uptimeStopwatch.ElapsedMilliseconds / 1000) / uptimeSecondsDelta) * uptimeSecondsDelta != lastReportedUptimeSeconds)
            {
                lastReportedUptimeSeconds = ((uptimeStopwatch.ElapsedMilliseconds / 1000 / uptimeSecondsDelta) * uptimeSecondsDelta);
                Analytics.Instance.TrackAsync(AnalyticEvents.Uptime, new { UptimeInSeconds = lastReportedUptimeSeconds });
            }
        }

        /// <summary>
        /// The menu opens at the dwell point, and the menu calculator then steers within the menu's
        /// rectangle.
        /// </summary>
        private void actionDetected(int mouseX, int mouseY)
        {
            interfaceWindow.updateClickProgress(0);
            interfaceWindow.showASM(mouseX, mouseY);

            asmMovementCalculator.setASMRect(interfaceWindow.asmPositionX, interfaceWindow.asmPositionY, interfaceWindow.asmWidth, interfaceWindow.asmHeight);
            currentMovementCalculator = asmMovementCalculator;
        }

        private void startDragging(int mouseX, int mouseY)
        {
            interfaceWindow.setDragging(false);
            MouseController.LeftDown(mouseX, mouseY);
        }

        private void endDragging(int mouseX, int mouseY)
        {
            MouseController.LeftUp(mouseX, mouseY);
        }

        [DllImport("gdi32")]
        private static extern int DeleteObject(IntPtr o);

        /// <summary>
        /// GetHbitmap creates a GDI bitmap that must be freed with DeleteObject. The finally block
        /// frees it even if the conversion throws.
        /// </summary>
        public static BitmapSource loadBitmap(System.Drawing.Bitmap source)
        {
            IntPtr ip = source.GetHbitmap();
            BitmapSource bs = null;
            try
            {
                bs = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ip, IntPtr.Zero, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                DeleteObject(ip);
            }

            return bs;
        }

        /// <summary>
        /// During tracking, the range stays centred on the rectangle captured at tracking start, so
        /// sensitivity changes do not follow the moving face. The inflation amount is always taken
        /// from the size of this.faceLocation. With an empty rectangle, movementRange becomes empty
        /// and the calculators keep their previous range.
        /// </summary>
        private void setMovementRangeAccordingToFaceLocation(bool isDuringTracking)
        {
            Rect faceLocation = isDuringTracking ? originalFaceLocation : this.faceLocation;
            movementRange = faceLocation;
            if (!faceLocation.IsEmpty)
            {
                // Inflate adds the amount to every side. For a face of 80x100 with horizontal
                // sensitivity 1.5 and vertical 1.0, the range grows by 120 on the left and right
                // and by 100 on the top and bottom, giving 320x300.
                movementRange.Inflate(Properties.Settings.Default.HorizontalSensitivity * this.faceLocation.Width, Properties.Settings.Default.VerticalSensitivity * this.faceLocation.Height);
                absoluteMovementCalculator.setMovementRange(movementRange, faceLocation, isDuringTracking);
                adaptiveMovementCalculator.setMovementRange(movementRange, faceLocation, isDuringTracking);
                adaptiveMovementCalculator.updateScreenRatio((float)Properties.Settings.Default.adaptiveControlRatio);
                asmMovementCalculator.setMovementRange(movementRange, faceLocation, isDuringTracking);
            }
        }

        internal void setupKeyboardListenersAccordingToState()
        {
            if (openedSesame)
            {
                setupKeyboardListenersForRun();
            }
            else
            {
                setupKeyboardListenersBeforeRun();
            }
        }

        /// <summary>
        /// unregisterAll comes first in every listener setup, so hotkeys from another state never
        /// linger. Before a run, only the start hotkey is active.
        /// </summary>
        private void setupKeyboardListenersBeforeRun()
        {
            keyListenerManager.unregisterAll();

            if (Properties.Settings.Default.startTrackingHotKeyEnabled)
            {
                keyListenerManager.listenForHotKey(SesameKeyGesture.fromString(Properties.Settings.Default.startTrackingHotKey), startTrackingHotKey);
            }
        }

        private void setupKeyboardListenersForRun()
        {
            keyListenerManager.unregisterAll();
            if (Properties.Settings.Default.restartTrackingHotKeyEnabled)
            {
                keyListenerManager.listenForHotKey(SesameKeyGesture.fromString(Properties.Settings.Default.restartTrackingHotKey), restartTrackingHotKey);
            }
            if (Properties.Settings.Default.stopTrackingHotKeyEnabled)
            {
                keyListenerManager.listenForHotKey(SesameKeyGesture.fromString(Properties.Settings.Default.stopTrackingHotKey), stopTrackingHotKey);
            }
            if (Properties.Settings.Default.replaceDwellKeyEnabled)
            {
                keyListenerManager.listenForKeyEvents(SesameKeyGesture.fromString(Properties.Settings.Default.replaceDwellKey), new KeyListenerManager.singleKeyEventHandler(dwellKeyEvent));
            }
            if (Properties.Settings.Default.replaceRightKeyEnabled)
            {
                keyListenerManager.listenForKeyEvents(SesameKeyGesture.fromString(Properties.Settings.Default.replaceRightKey), new KeyListenerManager.singleKeyEventHandler(rightKeyEvent));
            }
        }

        private void setupKeyboardListenersOnlyDwell()
        {
            keyListenerManager.unregisterAll();
            if (Properties.Settings.Default.replaceDwellKeyEnabled)
            {
                keyListenerManager.listenForKeyEvents(SesameKeyGesture.fromString(Properties.Settings.Default.replaceDwellKey), new KeyListenerManager.singleKeyEventHandler(dwellKeyEvent));
            }
        }

        private const string StatusMessageOpeningCamera = "Opening camera...";
        private const string StatusMessageManualCalibration = "Manually select object to track";
        private const string StatusMessageAutoCalibration = "Finding face automatically...";
        private const string StatusMessageStartTracking = "Initializing tracking...";
        private const string StatusMessageTracking = "Tracking...";
        private const string StatusMessageTrackingLost = "Searching...";

        private CursorMovementCalculator currentMovementCalculator;
        private CursorMovementCalculator mouseMovementCalculator;
        private AbsoluteMovementCalculator absoluteMovementCalculator;
        private AdaptiveMovementCalculator adaptiveMovementCalculator;
        private ASMMovementCalculator asmMovementCalculator;

        /// <summary>
        /// The camera is opened here if needed, because the actual start is deferred to the end of
        /// a processing loop and only runs once frames arrive. State therefore never flips in the
        /// middle of a frame.
        /// </summary>
        private void btnStartTracking_Click(object sender, RoutedEventArgs e)
        {
            if (_capture == null && !openSelectedCamera()) {
                return;
            }

            performOnceOnMainThreadAtEndOfProcessingLoop(() => 
            {
                openedSesame = true;
                sesameRanBeforeSensitivityCalibration = false;
                btnStartTracking.IsEnabled = false;
                cmbCameraList.IsEnabled = false;
                Topmost = false;
                Analytics.Instance.TrackAsync(AnalyticEvents.StartTrackingClicked, new { isAutoDetectFace, isAlwaysClick });
                loadSettings();
                if (isAutoDetectFace)
                {
                    calibrationManager = new CalibrationManager(CalibrationType.InitialCalibration, calibrationFoundFace, null, null, userAbortedCalibration, captureWidth, captureHeight, this.Dispatcher);
                    calibrationManager.updateCameraFrame(frameBitmapSource);
                    calibrationManager.openCalibrationWindow();
                }
                else
                {
                    // A manual start needs a rectangle drawn on the preview. It is converted to
                    // camera-frame coordinates before the run starts.
                    if (faceLocation.IsEmpty || faceLocation.Width == 0 || faceLocation.Height == 0)
                    {
                        MessageBox.Show("An object was not selected for tracking. Either turn on \"Auto Detect\", or select one manually.", "Attention");
                        btnStopTracking_Click(this, null);
                        return;
                    }
                    faceLocationFromCalibration = transformScreenToCamera(faceLocation);
                    startSesameRun(false);
                }

                if (!active)
                {
                    AnimationUtils.animateOpacity(lblInactive, 0, 400);
                }
            });
        }

        /// <summary>
        /// foundFace arrives in camera-frame coordinates. The calibration type decides whether a
        /// new run starts, an existing run is re-initialised after repositioning, or only the
        /// engine is re-initialised.
        /// </summary>
        internal void calibrationFoundFace(Rect foundFace)
        {
            faceLocationFromCalibration = foundFace;
            faceLocation = transformCameraToScreen(faceLocationFromCalibration);

            if (calibrationManager.calibrationType == CalibrationType.InitialCalibration)
            {
                startSesameRun(false);
            }
            else if (calibrationManager.calibrationType == CalibrationType.Repositioning)
            {
                startSesameRun(true);
            }
            else if (calibrationManager.calibrationType == CalibrationType.MeasureSensitivity)
            {
                if (sesameRanBeforeSensitivityCalibration)
                {
                    startSesameRun(false);
                }
                else
                {
                    // Tracking was not running before the measurement, so only the engine is
                    // re-initialised on the face, without starting a run.
                    captureFaceFlag = true; // rerun track, via recalibration
                }
            }
            else
            {
                throw new Exception("Calibration found face for unknown calibration type");
            }
        }

        private void showNewCursorInterfaceWindow()
        {
            interfaceWindow = new CursorInterfaceWindow(clickTime, asmActionSelected, asmCanceled);
            interfaceWindow.Owner = Application.Current.MainWindow;
            ActionManager.Instance.InterfaceWindow = interfaceWindow;
            SystemHelpers.removeFromAltTab(interfaceWindow);
            interfaceWindow.setProgressColor(Properties.Settings.Default.ActionTimerColor);
            interfaceWindow.updateControlRegionRect(adaptiveMovementCalculator.getControlRegion());

            if (!isAutoDetectFace)
            {
                interfaceWindow.getASM().hideAction("System");
            } else
            {
                interfaceWindow.getASM().showAction("System");
            }
            interfaceWindow.Show();
            GlobalEvents.reportInterfaceWindowAdded();
        }



        /// <summary>
        /// The UI changes are marshalled to the main thread. The state fields below are set on the
        /// calling thread. captureFaceFlag makes the next frame initialise the engine on
        /// faceLocationFromCalibration.
        /// </summary>
        private void startSesameRun(bool isRepositioning)
        {
            FrameworkUtils.runOnMainThread(new Action(() => 
            {
                lblStatus.Content = StatusMessageStartTracking;
                movementRangeMarker.Visibility = Visibility.Visible;
                faceLocationMarkerFill.Visibility = Visibility.Hidden;
                if (!isRepositioning)
                {
                    setupKeyboardListenersForRun();
                }

                // In auto-detect mode the cursor window and action bar are shown later, by
                // ProcessFrame, after the engine is initialised on the calibrated face.
                if (!isAutoDetectFace)
                {
                    showNewCursorInterfaceWindow();
                    addPauseActionAndShowActionBar();
                }

                AnimationUtils.animateOpacity(btnStartTracking, 0, 500, 0, () => 
                {
                    btnStartTracking.Visibility = Visibility.Collapsed;
                    btnStartTracking.Opacity = 1;
                    btnStopTracking.Opacity = 0;
                    btnStopTracking.Visibility = Visibility.Visible;
                    AnimationUtils.animateOpacity(btnStopTracking, 1, 500);
                });
            }));
            // Repositioning continues the same run, so the uptime count and the hotkeys registered
            // for the run are kept.
            if (!isRepositioning)
            {
                uptimeStopwatch.Reset();
                lastReportedUptimeSeconds = 0;
                uptimeStopwatch.Start();
            }
            isPaused = false;
            initialFaceFound = false;
            reportedFaceLost = false;
            faceLostStopwatch.Reset();
            captureFaceFlag = true;
            if ((CursorControlModes)Properties.Settings.Default.cursorControlMode == CursorControlModes.Absolute)
            {
                mouseMovementCalculator = absoluteMovementCalculator;
            }
            else
            {
                mouseMovementCalculator = adaptiveMovementCalculator;
            }
            currentMovementCalculator = mouseMovementCalculator;
        }

        /// <summary>
        /// closeSesamePending is set immediately, so isSesameRunning reports false before the
        /// deferred teardown runs.
        /// </summary>
        private void btnStopTracking_Click(object sender, RoutedEventArgs e)
        {
            closeSesamePending = true;
            performOnceOnMainThreadAtEndOfProcessingLoop(() => 
            {
                if (!openedSesame)
                {
                    closeSesamePending = false;
                    return;
                }
                if (calibrationManager != null)
                {
                    closeCalibration();
                }
                captureFaceFlag = false;
                isProcessing = false;
                openedSesame = false;
                dontShowActionBar = false;
                uptimeStopwatch.Stop();
                uptimeStopwatch.Reset();
                lastReportedUptimeSeconds = 0;
                pointerTimer.stop();
                if (interfaceWindow != null)
                {
                    interfaceWindow.Close();
                    interfaceWindow = null;
                }
                // This must come before clearCurrentAction, because clearActionBar reads the
                // current action to decide whether Quit_Always is on the bar.
                clearActionBar();
                ActionManager.Instance.clearCurrentAction();
                AnimationUtils.animateOpacity(btnStopTracking, 0, 500, 0, () =>
                {
                    btnStopTracking.Visibility = Visibility.Collapsed;
                    btnStopTracking.Opacity = 1;
                    btnStartTracking.IsEnabled = true;
                    btnStartTracking.Opacity = 0;
                    btnStartTracking.Visibility = Visibility.Visible;
                    AnimationUtils.animateOpacity(btnStartTracking, 1, 500);
                });

                cmbCameraList.IsEnabled = true;
                // Camera lists that changed while tracking are rebuilt only now, in a later loop,
                // so the combo box never changes during a run.
                if (needCameraRepopulate)
                {
                    performOnceOnMainThreadAtEndOfProcessingLoop(() =>
                    {
                        populateNumberOfCameras();
                    }, false);
                }

                // In manual mode the last drawn rectangle is restored, so the user can start again
                // without redrawing it.
                if (isAutoDetectFace || lastManualFaceLocation.IsEmpty || lastManualFaceLocation.Width == 0 || lastManualFaceLocation.Height == 0)
                {
                    faceLocationMarker.Visibility = Visibility.Hidden;
                    faceLocationMarkerFill.Visibility = Visibility.Hidden;
                }
                else
                {
                    faceLocation = lastManualFaceLocation;
                    setMovementRangeAccordingToFaceLocation(false);
                    drawFaceLocation();
                    faceLocationMarkerFill.Visibility = Visibility.Visible;
                }
                movementRangeMarker.Visibility = Visibility.Hidden;
                borderRepositionFace.Visibility = Visibility.Hidden;
                lblTrackingLost.Visibility = Visibility.Hidden;
                lblRepositionGuide.Visibility = Visibility.Hidden;

                // An AutoDetectFace change made while tracking ran is applied only here.
                if (shouldCheckForAutoDetectInEndOfRun)
                {
                    shouldCheckForAutoDetectInEndOfRun = false;
                    changeDetectionMode();
                }
                else
                {
                    setStatusLabelAccordingToCalibrationMode();
                }

                setupKeyboardListenersBeforeRun();

                if (calibrationManager == null && isAutoDetectFace && !active)
                {
                    AnimationUtils.animateOpacity(lblInactive, 1, 400);
                }

                Topmost = Properties.Settings.Default.showSesameOnTop;
                closeSesamePending = false;
            });
        }

        private void clearActionBar()
        {
            actionBar.hide();
            SesameAction action = ActionManager.Instance.CurrentAction;
            if (action != null && action.hasFlag(SesameAction.FLAG_CONTINUOUS))
            {
                actionBar.removeAction(ActionManager.Instance.getActionByName("Quit_Always"));
            }
            actionBar.removeAction(ActionManager.Instance.getActionByName("Pause"));
        }

        private void userAbortedCalibration()
        {
            // The stop is deferred, but the calibration window closes immediately.
            btnStopTracking_Click(this, null);
            closeCalibration();
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
        }

        private void notifyIcon_MouseDoubleClick(object sender, EventArgs e)
        {
            showAndBringToFront();
        }

        /// <summary>
        /// Setting Topmost to true and then false brings the window to the front without leaving it
        /// topmost. The setting is reapplied only when not tracking.
        /// </summary>
        private void showAndBringToFront()
        {
            Show();
            WindowState = WindowState.Normal;
            Activate();
            Topmost = true;
            Topmost = false;
            this.Focus();
            if (!isSesameRunning())
            {
                Topmost = Properties.Settings.Default.showSesameOnTop;
            }
        }

        private void cameraDrawingCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!isAutoDetectFace)
            {
                isDraggingObjectSelection = true;
                selectedObjectOrigin = e.GetPosition(cameraDrawingCanvas);
                faceLocationMarker.Visibility = Visibility.Visible;
                faceLocationMarkerFill.Visibility = Visibility.Visible;
            }
        }

        private void cameraDrawingCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (isDraggingObjectSelection)
            {
                // The rectangle is normalised for any drag direction. For example, origin
                // (200,150) and pointer (120,90) give left 120, top 90, and size 80x60.
                Point startMarker = e.GetPosition(cameraDrawingCanvas);
                Canvas.SetLeft(faceLocationMarker, Math.Min(startMarker.X, selectedObjectOrigin.X));
                Canvas.SetTop(faceLocationMarker, Math.Min(startMarker.Y, selectedObjectOrigin.Y));
                faceLocationMarker.Width = Math.Abs(startMarker.X - selectedObjectOrigin.X);
                faceLocationMarker.Height = Math.Abs(startMarker.Y - selectedObjectOrigin.Y);

                Canvas.SetLeft(faceLocationMarkerFill, Math.Min(startMarker.X, selectedObjectOrigin.X));
                Canvas.SetTop(faceLocationMarkerFill, Math.Min(startMarker.Y, selectedObjectOrigin.Y));
                faceLocationMarkerFill.Width = Math.Abs(startMarker.X - selectedObjectOrigin.X);
                faceLocationMarkerFill.Height = Math.Abs(startMarker.Y - selectedObjectOrigin.Y);

                updateFaceLocationClip(faceLocationMarker.Width, faceLocationMarker.Height);

                faceLocation = GraphicHelpers.getRectFromElement(faceLocationMarker);
                // Kept so manual mode can restore the rectangle after a run or a mode switch.
                lastManualFaceLocation = faceLocation;
            }
        }

        /// <summary>
        /// Only 10x10 corner squares of the stroke stay visible. The top-left square stays at the
        /// origin set in the XAML.
        /// </summary>
        private void updateFaceLocationClip(double width, double height)
        {
            bottomLeftCenterCornerClip.Rect = new Rect(0, height - 10, 10, 10);
            topRightCenterCornerClip.Rect = new Rect(width - 10, 0, 10, 10);
            bottomRightCenterCornerClip.Rect = new Rect(width - 10, height - 10, 10, 10);
        }

        private void cameraDrawingCanvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (isDraggingObjectSelection)
            {
                isDraggingObjectSelection = false;
                setMovementRangeAccordingToFaceLocation(false);
                drawFaceLocation();
            }
        }

        private void cameraDrawingCanvas_MouseLeave(object sender, MouseEventArgs e)
        {
            isDraggingObjectSelection = false;
        }
        private void setStatusLabelAccordingToCalibrationMode()
        {
            if (isAutoDetectFace)
            {
                lblStatus.Content = StatusMessageAutoCalibration;
            }
            else
            {
                lblStatus.Content = StatusMessageManualCalibration;
            }
        }

        private void chkAlwaysClick_Checked(object sender, RoutedEventArgs e)
        {
            isAlwaysClick = true;
        }

        private void chkAlwaysClick_Unchecked(object sender, RoutedEventArgs e)
        {
            isAlwaysClick = false;
        }

        private void btnPositionPauseControl_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnSettings_Clicked(object sender, RoutedEventArgs e)
        {
            settingsWindow = new SettingsWindow(this, null, null);
            settingsWindow.Owner = this;
            settingsWindow.Show();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            shuttingDown = true;
            USBUtils.UnregisterUsbDeviceNotification();
            destroyCapture();
            if(voiceCommandsManager != null)
            {
                voiceCommandsManager.stopVoiceRecognition();
            }
            if (notifyIcon != null)
            {
                if (notifyIcon.Icon != null)
                {
                    notifyIcon.Icon.Dispose();
                }
                notifyIcon.Dispose();
            }
        }

        private void cmbCameraList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbCameraList.SelectedItem == null)
            {
                return;
            }
            // Only a user pick from the open list is saved and opened; programmatic selection
            // changes are ignored.
            if (cmbCameraList.IsDropDownOpen)
            {
                selectedVideoCameraName = (string)cmbCameraList.SelectedItem;
                Properties.Settings.Default.preferredCameraName = selectedVideoCameraName;
                Properties.Settings.Default.Save();

                openCamera(cmbCameraList.SelectedIndex);
            }
        }

        private void btnAbout_Click(object sender, RoutedEventArgs e)
        {
            AboutWindow about = new AboutWindow();
            about.Owner = this;
            about.Show();
        }

        private void lockMainWindow()
        {
            disabledOverlay.Visibility = Visibility.Visible;
        }

        private void unlockMainWindow()
        {
            disabledOverlay.Visibility = Visibility.Hidden;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // The timer is stopped before shutdown so it does not touch a closed window.
            alwaysOnTopTimer?.Stop();
            alwaysOnTopTimer = null;
            FrameworkUtils.shutDownApplication();
        }

        /// <summary>
        /// Synchronized locks on this instance, because both the capture thread and the main thread
        /// close calibrations.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        internal void closeCalibration()
        {
            // With no run started, the capture and processing flags are cleared, so the next
            // frames go back to face search.
            if (!openedSesame)
            {
                captureFaceFlag = false;
                isProcessing = false;
            }
            if (calibrationManager != null)
            {
                calibrationManager.closeCalibrationWindow();
                calibrationManager = null;
            }
            if (!openedSesame || !captureFaceFlag)
            {
                if (isAutoDetectFace && !active && !sesameRanBeforeSensitivityCalibration)
                {
                    FrameworkUtils.runOnMainThread(new Action(() =>
                    {
                        AnimationUtils.animateOpacity(lblInactive, 1, 400);
                    }));
                }
            }
        }

        public bool isSesameRunning()
        {
            return openedSesame && !closeSesamePending;
        }

        private void globalStartSesameRequested(bool showActionBar)
        {
            // Reset to false when tracking stops.
            dontShowActionBar = !showActionBar;
            btnStartTracking_Click(this, null);
        }

        private void globalStopSesameRequested()
        {
            btnStopTracking_Click(this, null);
        }

        private void disableClickingRequested(bool shouldDisable)
        {
            // Deferred so clicking is never toggled in the middle of a frame's dwell logic.
            performOnceOnMainThreadAtEndOfProcessingLoop(() => 
            {
                dontClick = shouldDisable;
            });
        }

        private void hideActionsExcludingRequested(List<string> actionsNotToHide)
        {
            interfaceWindow?.getASM().hideAllTopActionsExcluding(actionsNotToHide);
        }

        private void showAllActionsRequested()
        {
            interfaceWindow?.getASM().showAllTopActions();
        }

        private void disableActionDrillDownRequested(bool disableDrilldown)
        {
            if(interfaceWindow != null)
            {
                interfaceWindow.getASM().disableDrillDown = disableDrilldown;
            }
        }

        private List<Action> oneTimeActions = new List<Action>();
        internal void performOnceOnMainThreadAtEndOfProcessingLoop(Action handler)
        {
            performOnceOnMainThreadAtEndOfProcessingLoop(handler, true);
        }

        /// <summary>
        /// Queue of work that must run between frames. Callers may be on any thread, so the list is
        /// only touched under its own lock. With allowDuplicates false, a handler equal to one
        /// already queued is dropped with a warning instead of running twice.
        /// </summary>
        internal void performOnceOnMainThreadAtEndOfProcessingLoop(Action handler, bool allowDuplicates)
        {
            lock (oneTimeActions)
            {
                if (!allowDuplicates && oneTimeActions.Contains(handler))
                {
                    Log.Warning("Rejected end of processing loop action due to duplication");
                }
                else
                {
                    oneTimeActions.Add(handler);
                }
            }
        }

        /// <summary>
        /// This is called only at the end of ProcessFrame, so queued work waits until a frame is
        /// grabbed. If the camera is stopped or delivers nothing, start, stop and calibration
        /// changes queued here stay pending.
        /// </summary>
        private void fireActionsAtEndOfProcessLoop()
        {
            Action[] toRun;
            lock (oneTimeActions)
            {
                // Snapshot and clear under the lock, then run outside it. A handler that queues
                // more work adds it to the next frame's batch instead of deadlocking or changing
                // the list being iterated.
                toRun = oneTimeActions.ToArray();
                oneTimeActions.Clear();
            }
            foreach (Action action in toRun)
            {
                FrameworkUtils.runOnMainThread(action);
            }
        }

        /// <summary>
        /// Set on the main thread, read and cleared on the capture thread.
        /// </summary>
        bool isRestartTrackingRequested = false;
    }
}
