/*
 * The application object builds the root TransitionFrame, applies the resource language and flow
 * direction, and reacts to lifecycle events. Launching and Activated set two static flags that
 * other code can read. Deactivated and Closing persist AppSettings, and Deactivated also releases
 * MainPage's shared capture device when the flash is off. Navigation handlers attach the frame as
 * the root visual on the first navigation and empty the back stack after a reset navigation.
 */
using System;
using System.Diagnostics;
using System.Resources;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Flashlight.Resources;
using Windows.Phone.Devices.Power;
using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework.Audio;

namespace Flashlight
{
    public partial class App : Application
    {
        /// <summary>
        /// Launching sets this to true, and Activated sets it back to false.
        /// </summary>
        public static bool IsApplicationLaunched = false;
        public static bool IsApplicationActivated = false;
        public static PhoneApplicationFrame RootFrame { get; private set; }

        public App()
        {
            UnhandledException += Application_UnhandledException;
            InitializeComponent();
            // The frame must be built before InitializeLanguage, which sets properties on
            // RootFrame and would fail on a null frame.
            InitializePhoneApplication();
            InitializeLanguage();
            if (Debugger.IsAttached)
            {
                Current.Host.Settings.EnableFrameRateCounter = true;
                // While a debugger is attached, the screen is kept from locking during idle time.
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }
        }

        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            IsApplicationLaunched = true;
        }

        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            IsApplicationLaunched = false;
            IsApplicationActivated = true;
        }

        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            AppSettings.SaveSettings();

            try
            {
                // The device is kept while the flash is on, so only an unlit device is released.
                if (!MainPage.isFlashOn && MainPage.audioVideoCaptureDevice != null)
                {
                    try
                    {
                        try
                        {
                            MainPage.audioVideoCaptureDevice.Dispose();
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                    finally
                    {
                        // The finally block clears the shared field even when Dispose throws, so
                        // the field never keeps a device that was disposed.
                        MainPage.audioVideoCaptureDevice = null;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            AppSettings.SaveSettings();
        }

        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }

        private bool phoneApplicationInitialized = false;

        private void InitializePhoneApplication()
        {
            // This guard makes a second call a no-op, so only one frame and one set of handlers
            // exist.
            if (phoneApplicationInitialized)
                return;
            RootFrame = new TransitionFrame();
            RootFrame.Navigated += CompleteInitializePhoneApplication;
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;
            RootFrame.Navigated += CheckForResetNavigation;
            phoneApplicationInitialized = true;
        }

        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // The frame becomes the root visual only after its first navigation, and the handler
            // then detaches itself so later navigations skip this step.
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        private void CheckForResetNavigation(object sender, NavigationEventArgs e)
        {
            // A Reset navigation only arms ClearBackStackAfterReset, which then acts on the
            // navigation that follows the reset.
            if (e.NavigationMode == NavigationMode.Reset)
                RootFrame.Navigated += ClearBackStackAfterReset;
        }

        private void ClearBackStackAfterReset(object sender, NavigationEventArgs e)
        {
            RootFrame.Navigated -= ClearBackStackAfterReset;
            // The handler detaches before this check, so it runs once per reset. The stack is
            // cleared only when the next navigation is New or Refresh.
            if (e.NavigationMode != NavigationMode.New && e.NavigationMode != NavigationMode.Refresh)
                return;
            // RemoveBackEntry returns null once the back stack is empty, which ends the loop.
            while (RootFrame.RemoveBackEntry() != null)
            {
            }
        }

        private void InitializeLanguage()
        {
            try
            {
                RootFrame.Language = XmlLanguage.GetLanguage(AppResources.ResourceLanguage);
                // The resource string must name a FlowDirection member, such as "LeftToRight"; any
                // other text makes Enum.Parse throw.
                FlowDirection flowDirection = (FlowDirection)Enum.Parse(typeof(FlowDirection), AppResources.ResourceFlowDirection);
                RootFrame.FlowDirection = flowDirection;
            }
            catch
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
                // After an optional debugger break, the exception is rethrown, so a bad language
                // resource stops App construction.
                throw;
            }
        }
    }
}
