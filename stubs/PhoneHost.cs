// Stand-in of the phone itself: it does what the phone does to the app (launch, deactivate and
// activate, close, back key, lock and unlock, the clock, the battery, the shutter key, taps and
// clicks, the scheduled agent) and shows what a person would see of the torch and the tiles.
// The example, the tests and anyone trying the app use it. One phone per process.
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Devices;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using Windows.ApplicationModel.Store;
using Windows.Phone.Devices.Power;
using Windows.Phone.Media.Capture;

namespace PhoneStandIn
{
    public static class PhoneHost
    {
        static Type agentType;

        public static PhoneApplicationFrame Frame => PhoneApplicationFrame.Last;
        public static PhoneApplicationPage Page => Frame?.Content as PhoneApplicationPage;
        public static ShellTile PrimaryTile => ShellTile.ActiveTiles.First();
        public static bool TorchLit => AudioVideoCaptureDevice.TorchLit;
        public static bool CameraOpen => AudioVideoCaptureDevice.Open.Count > 0;

        /// <summary>While set, opening the camera fails, as when another app holds it.</summary>
        public static bool CameraRefuses { set { AudioVideoCaptureDevice.Refuses = value; } }

        /// <summary>The phone's theme for the next launch; dark unless set.</summary>
        public static bool LightTheme { set { Application.LightTheme = value; } }

        /// <summary>What the store stand-in lists; a failure message makes the listing fail.</summary>
        public static void SetStore(string failure, params ProductListing[] catalogue)
        {
            CurrentApp.Failure = failure;
            CurrentApp.Catalogue.Clear();
            CurrentApp.Catalogue.AddRange(catalogue);
        }

        /// <summary>For tests only: the store itself never grants a licence.</summary>
        public static void GrantLicense(string productId) =>
            CurrentApp.Licenses[productId] = new ProductLicense { ProductId = productId, IsActive = true };

        /// <summary>A new phone: storage in the given folder, only the primary tile, no tasks, a full battery, the clock at 0, an empty store.</summary>
        public static void Reset(string storageFolder)
        {
            EndProcess();
            IsolatedStorageSettings.Folder = storageFolder;
            ShellTile.Reset();
            ScheduledActionService.Actions.Clear();
            Battery.SetCharge(100);
            DispatcherTimer.Now = 0;
            CurrentApp.Licenses.Clear();
            SetStore(null);
            CameraRefuses = false;
            LightTheme = false;
        }

        /// <summary>Starts the app in a new process: fresh statics, Launching, then the manifest's start page.</summary>
        public static void Launch<TApp>() where TApp : Application, new()
        {
            EndProcess();
            var assembly = typeof(TApp).Assembly;
            var manifest = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Properties", "WMAppManifest.xml"));
            var agent = manifest.Descendants("BackgroundServiceAgent").First();
            agentType = Type.GetType(agent.Attribute("Type").Value + ", " + agent.Attribute("Source").Value, true);
            foreach (var type in assembly.GetTypes().Concat(agentType.Assembly.GetTypes()).Where(t => !t.ContainsGenericParameters))
            {
                foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where(f => !f.IsInitOnly && !f.IsLiteral))
                    field.SetValue(null, null);
                type.TypeInitializer?.Invoke(null, null);
            }
            new TApp();
            string startPage = manifest.Descendants("DefaultTask").First().Attribute("NavigationPage").Value;
            Do(() =>
            {
                PhoneApplicationService.Current.RaiseLaunching();
                Frame.Navigate(new Uri("/" + startPage, UriKind.Relative));
            });
        }

        public static void Deactivate() => Do(() => PhoneApplicationService.Current.RaiseDeactivated());

        /// <summary>Back from the background: Activated, then the current page's OnNavigatedTo, as on the phone.</summary>
        public static void Activate() => Do(() =>
        {
            PhoneApplicationService.Current.RaiseActivated();
            Page.NavigatedTo(new NavigationEventArgs(NavigationMode.Back));
        });

        public static void Close()
        {
            Do(() => PhoneApplicationService.Current.RaiseClosing());
            EndProcess();
        }

        /// <summary>The back key: the page before, or out of the app from the first page.</summary>
        public static void Back()
        {
            if (Frame.CanGoBack)
                Do(Frame.GoBack);
            else
                Close();
        }

        public static void Lock() => Do(() => Frame.RaiseObscured(true));
        public static void Unlock() => Do(() => Frame.RaiseObscured(false));
        public static void AdvanceClock(int milliseconds) => Do(() => DispatcherTimer.Advance(milliseconds));
        public static void SetBattery(int percent) => Do(() => Battery.SetCharge(percent));
        public static void PressShutter() => Do(() => CameraButtons.Raise(true));
        public static void ReleaseShutter() => Do(() => CameraButtons.Raise(false));

        /// <summary>A finger on the element: pressed, lifted, then the tap.</summary>
        public static void Tap(UIElement element) => Do(() =>
        {
            element.RaiseLeftButton(true);
            element.RaiseLeftButton(false);
            element.RaiseTap();
        });

        public static void Press(UIElement element) => Do(() => element.RaiseLeftButton(true));
        public static void Release(UIElement element) => Do(() => element.RaiseLeftButton(false));
        public static void PointerEnter(UIElement element) => Do(() => element.RaisePointer(true));
        public static void PointerLeave(UIElement element) => Do(() => element.RaisePointer(false));

        /// <summary>Clicks a button, check box or link, or an app bar button or menu item.</summary>
        public static void Click(object target) => Do(() =>
        {
            if (target is ButtonBase button)
                button.OnClick();
            else
                ((ApplicationBarMenuItem)target).RaiseClick();
        });

        /// <summary>Runs the manifest's agent for the registered periodic task; false when none ran to completion.</summary>
        public static bool RunAgent()
        {
            var task = ScheduledActionService.Actions.OfType<PeriodicTask>().FirstOrDefault();
            if (task == null)
                return false;
            var agent = (ScheduledTaskAgent)Activator.CreateInstance(agentType);
            Do(() => agent.Invoke(task));
            return agent.Completed;
        }

        /// <summary>An element of the page's XAML that has no name, such as a link.</summary>
        public static T Find<T>(FrameworkElement root, Func<T, bool> match) => root.Elements.OfType<T>().First(match);

        static void Do(Action action)
        {
            action();
            Dispatcher.Pump();
        }

        /// <summary>The app's process ends: its timers, queued work, handlers and camera go with it.</summary>
        static void EndProcess()
        {
            Dispatcher.Clear();
            DispatcherTimer.StopAll();
            CameraButtons.Reset();
            Battery.Unsubscribe();
            AudioVideoCaptureDevice.Open.Clear();
            IsolatedStorageSettings.Forget();
            PhoneApplicationFrame.Last = null;
        }
    }
}
