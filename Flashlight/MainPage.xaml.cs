using Flashlight.Resources;
using Microsoft.Devices;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using ScheduledTaskAgentWp8;
using System;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Threading;
using Windows.Phone.Devices.Power;
using Windows.Phone.Media.Capture;
using Windows.Storage;
using GestureEventArgs = System.Windows.Input.GestureEventArgs;

namespace Flashlight
{
    public partial class MainPage : PhoneApplicationPage
    {
        public const string BackgroundTaskName = "FlashlightBatteryLevel";

        private const int _lowBatteryThreshold = 25;

        /// <summary>
        /// Static so the torch state outlives the page and lock-screen transitions.
        /// TurnOffCameraFlash always resets it to false in its finally block.
        /// </summary>
        public static bool isFlashOn = false; // Need static to turn flash on when we leave the app

        private DispatcherTimer _strobeTimer;
        /// <summary>
        /// The single shared camera handle. Null means not open. Every open path checks for null
        /// first and opens through OpenBackCamera, so the back camera is never opened twice.
        /// </summary>
        public static AudioVideoCaptureDevice audioVideoCaptureDevice;
        /// <summary>
        /// The open in progress. A path that finds no handle while another path is still opening
        /// the camera awaits this same open.
        /// </summary>
        private static Task<AudioVideoCaptureDevice> _cameraOpening;

        private bool _isScreenObscured;
        private bool _isSosModeEnabled;
        private bool _isCameraReset = false;
        private bool _currentStrobeDomain = false;
        /// <summary>
        /// SOS timing in milliseconds, one entry per timer tick. Each interval is applied only
        /// after the index advances, so entry i is the wait before tick i+1. Ticks at indices 0 to
        /// 17 toggle the torch, giving 18 toggles, so the torch ends off. The tick that lands on
        /// the last index (18) skips the toggle, so its 2950 ms works as the pause before the
        /// pattern repeats.
        /// </summary>
        private int[] _sosStrobeIntervals = new int[19] {
            50, 333, 333, 333, 333, 333, 2000, 1000, 333, 1000,
            333, 1000, 2000, 333, 333, 333, 333, 333, 2950};
        private int _sosStrobeIndex = 0;

        private Battery _defaultBattery = null;

        private DateTime _lastCameraButtonPress = DateTime.MinValue;
        BitmapImage _powerButtonOn = new BitmapImage(new Uri("/Assets/PowerButtonOn.png", UriKind.Relative));
        BitmapImage _powerButtonOff = new BitmapImage(new Uri("/Assets/PowerButtonOff.png", UriKind.Relative));
        BitmapImage _sosButtonOn = new BitmapImage(new Uri("/Assets/SosOn.png", UriKind.Relative));
        BitmapImage _sosButtonOff = new BitmapImage(new Uri("/Assets/SosOff.png", UriKind.Relative));

        // Constructor
        public MainPage()
        {
            InitializeComponent();

            // Build the localized ApplicationBar
            this.BuildLocalizedApplicationBar();

            try
            {
                // Load the saved application settings
                AppSettings.LoadSettings();

                // DefaultBattery can return null
                _defaultBattery = Battery.GetDefault();

                // Update the battery percentage; without a battery the steps below still run
                if (_defaultBattery != null)
                    _defaultBattery.RemainingChargePercentChanged += BatteryRemainingChargePercentChanged;

                // Initialize the timer and the callback.
                _strobeTimer = new DispatcherTimer();
                // Placeholder interval only. The strobe and SOS paths set their own interval
                // before starting the timer.
                _strobeTimer.Interval = new TimeSpan(0, 0, 0, 0, 1000);
                _strobeTimer.Tick += StrobeTimer_Tick;

                // Subscribe to Obscured and Unobscured Event
                App.RootFrame.Obscured += new EventHandler<Microsoft.Phone.Controls.ObscuredEventArgs>(RootFrame_Obscured);
                App.RootFrame.Unobscured += new EventHandler(RootFrame_Unobscured);

                // Disabling application idle detection lets the app keep running under the lock
                // screen.
                if (AppSettings.RunUnderLockscreen)
                {
                    // Disable idle detection
                    PhoneApplicationService.Current.ApplicationIdleDetectionMode = IdleDetectionMode.Disabled;
                }

                TextBlockStrobe.Text = AppResources.StrobeLabel + " - " + AppResources.StrobeConstantOn;

                // Set check box colors when the dark theme is not active
                if ((Visibility)Application.Current.Resources["PhoneDarkThemeVisibility"] != Visibility.Visible)
                {
                    // The white background keeps the check box visible when the light theme is
                    // active.
                    CheckBoxTapAndHold.Background = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                    CheckBoxTapAndHold.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 127, 127, 127));
                }

                // Restore the Tap and hold setting, first time launch will revert to default (off)
                if (AppSettings.RememberTapAndHoldSetting && AppSettings.TapAndHoldSetting)
                    CheckBoxTapAndHold.IsChecked = true;

                // Reset strobe scales if needed
                _currentStrobeDomain = AppSettings.StrobeDomainFrequency;
                ResetStrobeScale(true);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Reconfigures the slider for the current strobe domain and parks it at Maximum, which
        /// means constant on. Tag is set before the range and Value because moving the value raises
        /// SliderStrobe_ValueChanged, and a true Tag makes that handler skip one change. Passing
        /// true during construction keeps the first change from cycling the camera.
        /// </summary>
        private void ResetStrobeScale(bool isInitialization)
        {
            // Set tag to "true" = initialization if needed, before a new range can move the value
            SliderStrobe.Tag = isInitialization;

            if (AppSettings.StrobeDomainFrequency)
            {
                // Strobe domain is frequency: 0.15 Hz to 60 Hz
                SliderStrobe.Minimum = 0.15;
                SliderStrobe.Maximum = 60;
                SliderStrobe.SmallChange = 0.01;
                SliderStrobe.LargeChange = 1;

                // Set value to strobe maximum = constant on
                SliderStrobe.Value = SliderStrobe.Maximum;
            }
            else
            {
                // Strobe domain is time: 0.0 msec to 2000 msec
                SliderStrobe.Minimum = 0.0;
                SliderStrobe.Maximum = 2.0;
                SliderStrobe.SmallChange = 0.01;
                SliderStrobe.LargeChange = 0.1;

                // Set value to strobe maximum = constant on
                SliderStrobe.Value = SliderStrobe.Maximum;
            }

            // Where neither the new range nor the new Value moved the slider, no change took the
            // skip; it is cleared so it can't swallow the user's next move.
            SliderStrobe.Tag = false;
        }

        // Load the localized strings for the AppBar items.
        // The Application Bar ordering follow the design specification prevalence
        // of functional order
        private void BuildLocalizedApplicationBar()
        {
            // Create the Application Bar
            ApplicationBar = new ApplicationBar();
            ApplicationBar.IsMenuEnabled = true;

            // Create the app bar buttons and attach their event handlers
            ApplicationBarIconButton applicationBarButton;

            // 1. Settings
            applicationBarButton = new ApplicationBarIconButton(new Uri("/Assets/AppBar/settings.png", UriKind.Relative));
            applicationBarButton.Text = AppResources.AppBarButtonSettingsText;
            ApplicationBar.Buttons.Add(applicationBarButton);
            applicationBarButton.Click += appBarButtonSettings_Click;

            // 2. Review
            applicationBarButton = new ApplicationBarIconButton(new Uri("/Assets/AppBar/like.png", UriKind.Relative));
            applicationBarButton.Text = AppResources.AppBarButtonRatingText;
            ApplicationBar.Buttons.Add(applicationBarButton);
            applicationBarButton.Click += appBarButtonRate_Click;

            // 2. Buy new from the Store
            applicationBarButton = new ApplicationBarIconButton(new Uri("/Assets/AppBar/WindowsStore.png", UriKind.Relative));
            applicationBarButton.Text = AppResources.AppBarButtonBuyText;
            ApplicationBar.Buttons.Add(applicationBarButton);
            applicationBarButton.Click += appBarButtonBuy_Click;

            // Create the menu item and attach event handlers
            ApplicationBarMenuItem applicationBarMenuItem;

            // 3. Other apps
            applicationBarMenuItem = new ApplicationBarMenuItem(AppResources.AppBarMenuItemOtherApps);
            ApplicationBar.MenuItems.Add(applicationBarMenuItem);
            applicationBarMenuItem.Click += appBarMenuItemOtherApps_Click;

            // 3. Feedback
            applicationBarMenuItem = new ApplicationBarMenuItem(AppResources.AppBarMenuItemFeedbackText);
            ApplicationBar.MenuItems.Add(applicationBarMenuItem);
            applicationBarMenuItem.Click += appBarMenuItemFeedback_Click;

            // 4. About
            applicationBarMenuItem = new ApplicationBarMenuItem(AppResources.AppBarMenuItemAboutText);
            ApplicationBar.MenuItems.Add(applicationBarMenuItem);
            applicationBarMenuItem.Click += appBarMenuItemAbout_Click;
        }

        // Other apps menu click event handler
        void appBarMenuItemOtherApps_Click(object sender, EventArgs e)
        {
            WindowsStore.ShowMyOtherApps();
        }

        // Review button and menu click event handler
        void appBarButtonRate_Click(object sender, EventArgs e)
        {
            MarketplaceReviewTask marketplaceReviewTask =
                    new MarketplaceReviewTask();
            marketplaceReviewTask.Show();
        }

        // Settings button and menu click event handler
        void appBarButtonSettings_Click(object sender, EventArgs e)
        {
            // Records the strobe domain before opening settings. The Loaded handler compares
            // against it to detect a change on return.
            _currentStrobeDomain = AppSettings.StrobeDomainFrequency;
            NavigationService.Navigate(new Uri("/SettingsPage.xaml", UriKind.RelativeOrAbsolute));
        }

        // Buy menu click event handler
        void appBarButtonBuy_Click(object sender, EventArgs e)
        {
            NavigateToWindowsStore();
        }

        // Feedback menu click event handler
        void appBarMenuItemFeedback_Click(object sender, EventArgs e)
        {
            EmailFeedback();
        }

        // About menu click event handler
        void appBarMenuItemAbout_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/AboutPage.xaml", UriKind.RelativeOrAbsolute));
        }

        // Purchase click event handler
        private void NavigateToWindowsStore()
        {
            NavigationService.Navigate(new Uri("/WindowsStore.xaml", UriKind.RelativeOrAbsolute));
        }

        // Page is not visible
        private void RootFrame_Obscured(object sender, ObscuredEventArgs e)
        {
            _isScreenObscured = true;

            // If running under the lock screen is not allowed, everything is stopped. The slider
            // is reset to constant on and the camera is released so it is free while the app is
            // hidden.
            if (!AppSettings.RunUnderLockscreen)
            {
                this._strobeTimer.Stop();

                // Ensure constant on for next time
                SliderStrobe.Value = SliderStrobe.Maximum;

                if (_isSosModeEnabled)
                {
                    TurnOffSos();
                }

                TurnOffCameraFlash(true);
            }
            else
            {
                // Under the lock screen, a lit torch and its camera are kept. Only an idle camera
                // is released.
                if (!isFlashOn)
                {
                    TurnOffCameraFlash(true);
                }
            }
        }
        // Page is visible
        private void RootFrame_Unobscured(object sender, EventArgs e)
        {
            _isScreenObscured = false;

            try
            {
                // Reopens the camera released in RootFrame_Obscured. When running under the lock
                // screen, the camera was kept, so this is skipped.
                if (!AppSettings.RunUnderLockscreen)
                {
                    InitializeCameraFlash();
                }
            }
            catch (Exception ex)
            {
            }
        }

        // When page is loaded (both initially and from back button under lockscreen)
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // IsApplicationActivated is consumed here, so the camera check runs once per
            // activation and not on every back navigation.
            if (App.IsApplicationActivated)
            {
                App.IsApplicationActivated = false;

                CheckCameraStatus(false);   // First time, check the camera and reset it if it is not available
            }

            base.OnNavigatedTo(e);

        }


        // Update interface when battery charge percentage is updated
        private void BatteryRemainingChargePercentChanged(object sender, object e)
        {
            // The tile update happens on the battery event's thread. Only the UI text is
            // marshalled to the dispatcher.
            ScheduledAgent.UpdateAppTile();

            // Need to be in the app thread, or app will crash
            this.Dispatcher.BeginInvoke(() =>
            {
                this.UpdateBatteryStat();
            });
        }

        // Update on screen battery charge information text and warning
        private void UpdateBatteryStat()
        {
            try
            {
                if (_defaultBattery != null)
                {
                    TextBlockBatteryPercentage.Text = AppResources.BatteryRemainingLabel + ": " + _defaultBattery.RemainingChargePercent + "%";

                    // The threshold is inclusive, so the warning shows at 25% and below.
                    if (_defaultBattery.RemainingChargePercent <= _lowBatteryThreshold)
                    {
                        TextBlockLowBatteryWarning.Text = AppResources.LowBatteryWarning;
                    }
                    else
                    {
                        // An empty string clears any earlier warning when the charge rises above
                        // the threshold.
                        TextBlockLowBatteryWarning.Text = "";
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        // Strobe timer tic event handler
        private void StrobeTimer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped first and always restarted in the finally block. The strobe
            // keeps running after any exception and ends only through an explicit Stop.
            _strobeTimer.Stop();

            try
            {
                try
                {
                    // If we are currently strobiong and not in old tap and hold mode then
                    // turn the flashlight on or off as determined by whether we are in
                    // SOS mode, whether this is the last count of three SOS ON's of three
                    if (!CheckBoxTapAndHold.IsChecked.Value)
                    {
                        // In SOS mode, the tick at the last index never toggles (see
                        // _sosStrobeIntervals). Ordinary strobing toggles on every tick.
                        if (!_isSosModeEnabled || (_isSosModeEnabled && (_sosStrobeIndex < _sosStrobeIntervals.Length - 1)))
                        {
                            // With the screen obscured, the torch only blinks if the user allowed
                            // running under the lock screen.
                            if (_isScreenObscured)
                            {
                                if (AppSettings.RunUnderLockscreen)
                                {
                                    ToggleFlashlight();
                                }
                            }
                            else
                            {
                                ToggleFlashlight();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // No-op
                }
            }
            finally
            {
                // If in sos mode, increment the count and reset the time interval
                // between strobes
                try
                {
                    if (_isSosModeEnabled)
                    {
                        // The modulo wraps 18 back to 0, so SOS repeats until TurnOffSos stops the
                        // timer.
                        _sosStrobeIndex = (_sosStrobeIndex + 1) % (_sosStrobeIntervals.Length);
                        _strobeTimer.Interval = new TimeSpan(0, 0, 0, 0, _sosStrobeIntervals[_sosStrobeIndex]);
                    }
                }
                catch (Exception ex)
                {
                    // No-op
                }

                _strobeTimer.Start();
            }
        }

        // Tap to toggle
        private void ImagePowerButton_Tap(object sender, GestureEventArgs e)
        {
            // In tap-and-hold mode the press and release handlers drive the torch, so a tap is
            // ignored.
            if (CheckBoxTapAndHold.IsChecked.Value)
                return;

            // When strobing, the first tap only returns to constant on. A second tap toggles the
            // torch.
            if (SliderStrobe.Value < SliderStrobe.Maximum)
            {
                // Set the strobe to be constant on
                SliderStrobe.Value = SliderStrobe.Maximum;
            }
            else
            {
                // Turn the flashlight option on or off
                ToggleFlashlight();
            }
        }

        // Toggle flashlight on and off method
        private void ToggleFlashlight()
        {
            try
            {
                if (isFlashOn)
                {
                    TurnOffCameraFlash();
                }
                else
                {
                    TurnOnCameraFlash();
                }
            }
            catch (Exception ex)
            {
            }
        }

        // Turn on the camera flash
        private async void TurnOnCameraFlash(bool turnOnFlash = true)
        {
            try
            {
                if (isFlashOn)
                    return;

                if (MainPage.audioVideoCaptureDevice == null)
                {
                    MainPage.audioVideoCaptureDevice = await OpenBackCamera();
                }

                if (turnOnFlash)
                {
                    //Check if Torch mode is supported  
                    var supportedValues =
                        AudioVideoCaptureDevice.GetSupportedPropertyValues(CameraSensorLocation.Back,
                                                                            KnownCameraAudioVideoProperties.
                                                                                VideoTorchMode);
                    if (supportedValues.ToList().Contains((uint)VideoTorchMode.On))
                    {
                        // The flag is set before the device properties are written. If SetProperty
                        // throws, the catch block clears it again.
                        isFlashOn = true;
                        // Uses the top of the reported torch power range, so the brightness is
                        // whatever maximum this device allows.
                        MainPage.audioVideoCaptureDevice.SetProperty(KnownCameraAudioVideoProperties.VideoTorchPower, AudioVideoCaptureDevice.GetSupportedPropertyRange(CameraSensorLocation.Back, KnownCameraAudioVideoProperties.VideoTorchPower).Max);
                        MainPage.audioVideoCaptureDevice.SetProperty(KnownCameraAudioVideoProperties.VideoTorchMode, VideoTorchMode.On);
                    }

                    ImagePowerButton.Source = _powerButtonOn;
                }
            }
            catch (Exception ex)
            {
                // This occurs when the phone has just failed to release the camera to us.
                // Turning the camera off and back on sorts out the problem.
                TurnOffCameraFlash(true);
                isFlashOn = false;
            }
            finally
            {
                // This runs even after a failure. Idle detection follows the DisableLockscreen
                // setting only while the torch is being turned on.
                SetLockScreenOption(AppSettings.DisableLockscreen);
            }
        }

        private static Task<AudioVideoCaptureDevice> OpenBackCamera()
        {
            if (_cameraOpening == null || _cameraOpening.IsCompleted)
            {
                _cameraOpening = AudioVideoCaptureDevice.OpenAsync(CameraSensorLocation.Back,
                    AudioVideoCaptureDevice.GetAvailableCaptureResolutions(CameraSensorLocation.Back).First());
            }

            return _cameraOpening;
        }

        private async void InitializeCameraFlash()
        {
            try
            {
                if (MainPage.audioVideoCaptureDevice == null)
                {
                    MainPage.audioVideoCaptureDevice = await OpenBackCamera();
                }
            }
            catch (Exception ex)
            {
            }
        }

        // Turn off the camera flash, dispose camer object if required
        private async void TurnOffCameraFlash(bool disposeCameraObject = false)
        {
            try
            {
                if (MainPage.audioVideoCaptureDevice == null)
                {
                    MainPage.audioVideoCaptureDevice = await OpenBackCamera();
                }

                //Check if Torch mode is supported  
                var supportedValues =
                    AudioVideoCaptureDevice.GetSupportedPropertyValues(CameraSensorLocation.Back,
                                                                        KnownCameraAudioVideoProperties.
                                                                            VideoTorchMode);
                if (supportedValues.ToList().Contains((uint)VideoTorchMode.Off))
                {
                    MainPage.audioVideoCaptureDevice.SetProperty(KnownCameraAudioVideoProperties.VideoTorchMode,
                                                                  VideoTorchMode.Off);
                }

                if (disposeCameraObject)
                {
                    MainPage.audioVideoCaptureDevice.Dispose();
                }

                ImagePowerButton.Source = _powerButtonOff;
            }
            catch (Exception ex)
            {
                // After any failure the handle is treated as unusable, and the finally block drops
                // it.
                disposeCameraObject = true;
            }
            finally
            {
                // Whatever happened above, the flag ends false and the power image shows off when
                // the device is dropped.
                isFlashOn = false;

                if (disposeCameraObject)
                {
                    MainPage.audioVideoCaptureDevice = null;
                    ImagePowerButton.Source = _powerButtonOff;
                }

                // Turning off always re-enables user idle detection, so the phone can lock once
                // the torch is off.
                SetLockScreenOption(false); // Always allow lockscreen to interrupt flashing on/off
            }
        }

        // Check camera status - in theory this will reset the camera if the camera is not available
        private async void CheckCameraStatus(bool disposeCameraObject = false)
        {
            try
            {
                if (MainPage.audioVideoCaptureDevice == null)
                {
                    MainPage.audioVideoCaptureDevice = await OpenBackCamera();
                }

                //Check if Torch mode is supported  
                var supportedValues =
                    AudioVideoCaptureDevice.GetSupportedPropertyValues(CameraSensorLocation.Back,
                                                                        KnownCameraAudioVideoProperties.
                                                                            VideoTorchMode);
                if (supportedValues.ToList().Contains((uint)VideoTorchMode.Off))
                {
                    int torchMode = Convert.ToInt32(MainPage.audioVideoCaptureDevice.GetProperty(KnownCameraAudioVideoProperties.VideoTorchMode));
                    // A torch mode of Off while isFlashOn is set means the flag and the hardware
                    // disagree. Turning off brings them back in line.
                    if (isFlashOn && torchMode == (int)VideoTorchMode.Off)
                    {
                        TurnOffCameraFlash(); // Sync up flags, this shouldn't happen but no harm in putting this in, defensive programming!
                    }
                }

                if (disposeCameraObject)
                {
                    MainPage.audioVideoCaptureDevice.Dispose();
                }
            }
            catch (Exception ex)
            {
                disposeCameraObject = true;
            }
            finally
            {
                if (disposeCameraObject)
                {
                    // This flag is raised before the slider is set to Maximum. The ValueChanged
                    // handler runs synchronously inside that assignment and reads it.
                    _isCameraReset = true;

                    if (SliderStrobe.Value != SliderStrobe.Maximum)
                        if (!CheckBoxTapAndHold.IsChecked.Value)
                            SliderStrobe.Value = SliderStrobe.Maximum;

                    // Recovery path. It releases the device, either through TurnOffSos or by
                    // disposing directly, then reopens it with turnOnFlash false so the torch
                    // stays dark.
                    if (_isSosModeEnabled)
                    {
                        TurnOffSos();
                    }
                    else
                    {
                        TurnOffCameraFlash(true);
                    }

                    TurnOnCameraFlash(false);
                    _isCameraReset = false;
                }
            }
        }

        private void PhoneApplicationPage_Loaded_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // Update Battery
                BatteryRemainingChargePercentChanged(new object(), new object());

                // Add Camera Buttons. Loaded runs again on each return to this page, so the
                // handlers are removed first and each press is handled once.
                CameraButtons.ShutterKeyPressed -= CameraButtons_ShutterKeyPressed;
                CameraButtons.ShutterKeyReleased -= CameraButtons_ShutterKeyReleased;
                CameraButtons.ShutterKeyPressed += CameraButtons_ShutterKeyPressed;
                CameraButtons.ShutterKeyReleased += CameraButtons_ShutterKeyReleased;

                // Restart background agent
                ScheduledAction scheduledAction = ScheduledActionService.Find(BackgroundTaskName);
                // The background agent is re-registered only when it is missing and live tiles are
                // enabled.
                if (scheduledAction == null && AppSettings.EnableLiveTiles)
                {
                    SettingsPage.StartBackgroundTask(false);
                }

                // Label live tiles
                ScheduledAgent.UpdateAppTile();

                // Turn on flashlight, first time only
                if (AppSettings.AutoStartFlash && App.IsApplicationLaunched)
                {
                    TurnOnCameraFlash(!CheckBoxTapAndHold.IsChecked.Value);
                    App.IsApplicationLaunched = false;
                }

                // Change the strobe slider scale when domains are changed
                if (_currentStrobeDomain != AppSettings.StrobeDomainFrequency)
                {
                    // A slider off Maximum gets Tag false, so the change is processed and the
                    // light goes back to constant on. At Maximum, the reset stays silent.
                    if (SliderStrobe != null && SliderStrobe.Value != SliderStrobe.Maximum)
                    {
                        ResetStrobeScale(false);
                    }
                    else
                    {
                        ResetStrobeScale(true);
                    }
                }

            }
            catch (Exception ex)
            {
            }

        }

        // Camera button released or let go 
        private void CameraButtons_ShutterKeyReleased(object sender, EventArgs e)
        {
            // In tap-and-hold mode, releasing the shutter key ends the hold. Any SOS pattern is
            // also stopped.
            if (CheckBoxTapAndHold.IsChecked.Value)
                TurnOffCameraFlash();

            if (_isSosModeEnabled)
                TurnOffSos();
        }

        // Camera button pressed
        private void CameraButtons_ShutterKeyPressed(object sender, EventArgs e)
        {
            // Pressing the shutter key always cancels SOS before handling the torch.
            if (_isSosModeEnabled)
                TurnOffSos();

            if (CheckBoxTapAndHold.IsChecked.Value)
                TurnOnCameraFlash(true);
            else
            {
                // Change tap and hold settings press of camera button with debounce
                if ((DateTime.Now - _lastCameraButtonPress).TotalMilliseconds > 100)
                {
                    // Turn the flashlight off or on, unless our slider for strobe is not maximum and then set to max
                    if (SliderStrobe.Value < SliderStrobe.Maximum)
                    {
                        // Set the strobe to be constant on
                        SliderStrobe.Value = SliderStrobe.Maximum;
                    }
                    else
                    {
                        _lastCameraButtonPress = DateTime.Now;
                        ToggleFlashlight();
                    }
                }
            }
        }

        /// <summary>
        /// Disabling user idle detection keeps the phone from auto-locking. Enabling it lets the
        /// phone lock again.
        /// </summary>
        public static void SetLockScreenOption(bool disableLockScreen)
        {
            if (disableLockScreen)
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            else
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Enabled;
        }

        public static void EmailFeedback()
        {
            try
            {
                EmailComposeTask email = new EmailComposeTask();
                email.Subject = "Flashlight - Feedback (Version: " + AboutPage.GetVersion() + ")";
                // The "o" format writes a round-trip ISO 8601 timestamp.
                email.Body = DateTime.Now.ToString("o") + "\n" + "Flashlight" + " " + "Feedback:" + "\n";
                email.To = "feedback@mail.example";
                email.Show();
            }
            catch (Exception ex)
            {
            }
        }

        private void SliderStrobe_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                // In case we changed strobe rate while in SOS mode
                if (_isSosModeEnabled)
                {
                    TurnOffSos();
                }

                // If in strobe mode, change the strobe display and the SOS animate period
                if (SliderStrobe != null)
                {

                    // A true Tag marks a programmatic reset from ResetStrobeScale, so this change
                    // is consumed once and the flash is left alone.
                    if ((bool)SliderStrobe.Tag) // Initializing, skip over this
                    {
                        SliderStrobe.Tag = false;
                    }
                    else
                    {
                        // Reaching Maximum means constant on. It forces tap and hold off, saves
                        // that choice and stops the strobe.
                        if (e.NewValue == SliderStrobe.Maximum)
                        {
                            // Constant On – Resets SOS function and Tap and Hold to off
                            TextBlockStrobe.Text = AppResources.StrobeLabel + " - " + AppResources.StrobeConstantOn;
                            CheckBoxTapAndHold.IsChecked = false;
                            AppSettings.TapAndHoldSetting = (bool)CheckBoxTapAndHold.IsChecked;
                            _strobeTimer.Stop();

                            // CheckCameraStatus sets _isCameraReset while it moves the slider to
                            // Maximum, so this skips the off and on cycle it handles itself.
                            if (_isCameraReset)
                            {
                                // No-op
                                _isCameraReset = false;
                            }
                            else
                            {
                                // Ensure constant on of camera
                                TurnOffCameraFlash();
                                TurnOnCameraFlash();
                            }
                        }
                        else
                        {
                            // Switch between time and frequency domain and determine the new strobe
                            // time constant in seconds and Hz
                            double strobeHz;
                            double strobeTimeSeconds;

                            if (AppSettings.StrobeDomainFrequency)
                            {
                                // Frequency domain: Calculate strobe time constant and strobe frequency
                                strobeHz = e.NewValue + .01;
                                // The slider value is the flash rate, and each tick is half a
                                // cycle (on or off). For example, 4.99 gives 5 Hz, 0.1 s per tick,
                                // a 100 ms interval and 300 BPM. Adding 0.01 keeps the divisor
                                // above zero.
                                strobeTimeSeconds = 1 / (2 * strobeHz);
                            }
                            else
                            {
                                // Time Domain: Calculate strobe time constant and strobe frequency
                                strobeTimeSeconds = (e.NewValue + .01);
                                // The slider value is the on or off time per tick. For example,
                                // 0.49 gives 0.5 s, 1 Hz and 60 BPM. At the minimum of 0, it gives
                                // 0.01 s, a 10 ms interval and 50 Hz.
                                strobeHz = 1 / (2 * strobeTimeSeconds);
                            }

                            // Convert to beats per minute
                            var strobeBPM = (int)System.Math.Round((strobeHz * 60), 0);

                            // Set checkbox, and strobe constant settings
                            // Display the strobe constants to three decimal places, 
                            //  - Time (sec), Frequency (Hz), Rate (BPM), synced to the user's
                            //    selection of the time or frequency constant
                            if (AppSettings.StrobeDomainFrequency)
                            {
                                TextBlockStrobe.Text = AppResources.StrobeLabel + " → " + strobeHz.ToString("0.000") + " Hz, " + strobeBPM.ToString() + " " + AppResources.StrobeBpmUnit + ", " + strobeTimeSeconds.ToString("0.000") + " " + AppResources.StrobeTimeUnit;
                            }
                            else
                            {
                                TextBlockStrobe.Text = AppResources.StrobeLabel + " → " + strobeTimeSeconds.ToString("0.000") + " " + AppResources.StrobeTimeUnit + ", " + strobeHz.ToString("0.000") + " Hz, " + strobeBPM.ToString() + " " + AppResources.StrobeBpmUnit;
                            }

                            // Set strobe timer
                            _strobeTimer.Stop();
                            // The seconds value is truncated to whole milliseconds.
                            _strobeTimer.Interval = new TimeSpan(0, 0, 0, 0, (int)(1000 * strobeTimeSeconds));
                            _strobeTimer.Start();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Entering tap-and-hold turns the torch off and keeps the screen from locking while the
        /// button is held.
        /// </summary>
        private void CheckBoxTapAndHold_Click(object sender, RoutedEventArgs e)
        {
            if (CheckBoxTapAndHold.IsChecked.Value)
            {
                TurnOffCameraFlash();
                SetLockScreenOption(true);
            }

            if (_isSosModeEnabled)
                TurnOffSos();

            // Save the Tap and Hold settings in case we assume they've been forgotten on next launch
            AppSettings.TapAndHoldSetting = (bool)CheckBoxTapAndHold.IsChecked;
        }

        private void ImagePowerButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (CheckBoxTapAndHold.IsChecked.Value)
                TurnOnCameraFlash();

            if (_isSosModeEnabled)
                TurnOffSos();
        }

        private void ImagePowerButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (CheckBoxTapAndHold.IsChecked.Value)
                TurnOffCameraFlash();

            if (_isSosModeEnabled)
                TurnOffSos();
        }

        private void SosButton_Tap(object sender, GestureEventArgs e)
        {
            try
            {
                // The index is reset before either branch, so SOS always starts from the first
                // interval.
                _sosStrobeIndex = 0;
                if (_isSosModeEnabled)
                {
                    TurnOffSos();
                }
                else
                {
                    // Ensure tap and hold is turned off for SOS
                    CheckBoxTapAndHold.IsChecked = false;
                    AppSettings.TapAndHoldSetting = (bool)CheckBoxTapAndHold.IsChecked;

                    // Ensure constant is on for SOS
                    SliderStrobe.Value = SliderStrobe.Maximum;

                    TurnOnSos();
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void TurnOnSos()
        {
            _isSosModeEnabled = true;
            // The pattern starts from dark, so the first tick turns the torch on.
            TurnOffCameraFlash();
            this._strobeTimer.Interval = new TimeSpan(0, 0, 0, 0, _sosStrobeIntervals[_sosStrobeIndex]);
            _strobeTimer.Start();
            ImageSosButton.Source = _sosButtonOn;
        }

        private void TurnOffSos()
        {
            _isSosModeEnabled = false;
            _strobeTimer.Stop();
            // The timer may stop mid-pattern while the torch is lit.
            TurnOffCameraFlash(); // So off blinks don't leave flash on
            ImageSosButton.Source = _sosButtonOff;
        }

        private void WhiteScreenButton_Tap(object sender, GestureEventArgs e)
        {
            NavigationService.Navigate(new Uri("/WhiteScreen.xaml", UriKind.RelativeOrAbsolute));
        }

        private void ImageStrobeMinusButton_Tap(object sender, GestureEventArgs e)
        {
            // The slider clamps to its Minimum and Maximum. A step to Maximum counts as constant
            // on.
            SliderStrobe.Value = (SliderStrobe.Value - SliderStrobe.SmallChange);
        }

        private void ImageStrobePlusButton_Tap(object sender, GestureEventArgs e)
        {
            SliderStrobe.Value = (SliderStrobe.Value + SliderStrobe.SmallChange);
        }

        private void ImageStrobeMinusButton_MouseEnter(object sender, MouseEventArgs e)
        {
            RectangleStrobeMinus.Visibility = Visibility.Visible;
        }

        private void ImageStrobeMinusButton_MouseLeave(object sender, MouseEventArgs e)
        {
            RectangleStrobeMinus.Visibility = Visibility.Collapsed;
        }

        private void ImageStrobePlusButton_MouseEnter(object sender, MouseEventArgs e)
        {
            RectangleStrobePlus.Visibility = Visibility.Visible;
        }

        private void ImageStrobePlusButton_MouseLeave(object sender, MouseEventArgs e)
        {
            RectangleStrobePlus.Visibility = Visibility.Collapsed;
        }
    }
}
