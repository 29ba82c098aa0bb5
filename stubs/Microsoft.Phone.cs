// Stand-in of the phone's application model (Microsoft.Phone.*, Microsoft.Devices, the toolkit's
// TransitionFrame, System.Windows.Navigation): frames, pages, the app bar, tiles, the scheduler,
// the shutter key and the phone's tasks. It holds what the app sets and raises what the phone
// would raise; it draws nothing and shows a task or message as one line on standard output.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace System.Windows.Navigation
{
    /// <summary>
    /// Navigation here is synchronous: Navigate builds the page from the app's XAML, pushes the
    /// shown page onto the back stack and raises OnNavigatedTo, Navigated and Loaded before it
    /// returns, whereas the phone navigates asynchronously.
    /// </summary>
    public enum NavigationMode { New, Back, Forward, Refresh, Reset }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(NavigationMode mode) { NavigationMode = mode; }
        public NavigationMode NavigationMode { get; private set; }
    }

    public class NavigationFailedEventArgs : EventArgs { }

    public class JournalEntry { }

    public class NavigationContext
    {
        public IDictionary<string, string> QueryString { get; } = new Dictionary<string, string>();
    }

    public class NavigationService
    {
        readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;
        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame) { this.frame = frame; }
        public bool Navigate(Uri source) => frame.Navigate(source);
    }
}

namespace Microsoft.Phone.Controls
{
    public class ObscuredEventArgs : EventArgs { }

    public class PhoneApplicationPage : UserControl
    {
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; }
        public Shell.ApplicationBar ApplicationBar { get; set; }
        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }
        internal void NavigatedTo(NavigationEventArgs e) => OnNavigatedTo(e);
    }

    /// <summary>Makes the page whose XAML the URI names, and keeps the back stack of page instances.</summary>
    public class PhoneApplicationFrame : ContentControl
    {
        internal static PhoneApplicationFrame Last;
        readonly Stack<PhoneApplicationPage> backStack = new Stack<PhoneApplicationPage>();

        public PhoneApplicationFrame() { Last = this; }

        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;
        public event EventHandler<ObscuredEventArgs> Obscured;
        public event EventHandler Unobscured;

        public bool CanGoBack => backStack.Count > 0;

        public bool Navigate(Uri uri)
        {
            string[] parts = uri.OriginalString.Split('?');
            var assembly = Application.Current.GetType().Assembly;
            var xaml = XamlLoader.Read(assembly, parts[0]);
            if (xaml == null)
            {
                NavigationFailed?.Invoke(this, new NavigationFailedEventArgs());
                return false;
            }
            var page = (PhoneApplicationPage)Activator.CreateInstance(XamlLoader.ClassOf(xaml, assembly));
            page.NavigationService = new NavigationService(this);
            page.NavigationContext = new NavigationContext();
            if (parts.Length > 1)
                foreach (var pair in parts[1].Split('&').Select(p => p.Split('=')))
                    page.NavigationContext.QueryString[Uri.UnescapeDataString(pair[0])] = pair.Length > 1 ? Uri.UnescapeDataString(pair[1]) : "";
            if (Content is PhoneApplicationPage current)
                backStack.Push(current);
            Show(page, NavigationMode.New);
            return true;
        }

        public void GoBack()
        {
            Show(backStack.Pop(), NavigationMode.Back);
        }

        public JournalEntry RemoveBackEntry()
        {
            if (backStack.Count == 0)
                return null;
            backStack.Pop();
            return new JournalEntry();
        }

        void Show(PhoneApplicationPage page, NavigationMode mode)
        {
            Content = page;
            var e = new NavigationEventArgs(mode);
            page.NavigatedTo(e);
            Navigated?.Invoke(this, e);
            page.RaiseLoaded();
        }

        internal void RaiseObscured(bool obscured)
        {
            if (obscured)
                Obscured?.Invoke(this, new ObscuredEventArgs());
            else
                Unobscured?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>The phone toolkit's frame, which animates page changes on the phone.</summary>
    public class TransitionFrame : PhoneApplicationFrame { }

    public class Pivot : ItemsControl
    {
        public string Title { get; set; }
        public int SelectedIndex { get; set; }
    }

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }
}

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode { Enabled, Disabled }

    public class LaunchingEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }

    /// <summary>The one that App.xaml declares becomes Current; the host raises its events.</summary>
    public class PhoneApplicationService
    {
        public PhoneApplicationService() { Current = this; }
        public static PhoneApplicationService Current { get; internal set; }
        public IdleDetectionMode UserIdleDetectionMode { get; set; }
        public IdleDetectionMode ApplicationIdleDetectionMode { get; set; }
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        internal void RaiseLaunching() => Launching?.Invoke(this, new LaunchingEventArgs());
        internal void RaiseActivated() => Activated?.Invoke(this, new ActivatedEventArgs());
        internal void RaiseDeactivated() => Deactivated?.Invoke(this, new DeactivatedEventArgs());
        internal void RaiseClosing() => Closing?.Invoke(this, new ClosingEventArgs());
    }

    public class ApplicationBar
    {
        public bool IsMenuEnabled { get; set; }
        /// <summary>
        /// Any number of buttons can be added here; on the phone the app bar holds at most four
        /// icon buttons and throws on a fifth.
        /// </summary>
        public List<ApplicationBarIconButton> Buttons { get; } = new List<ApplicationBarIconButton>();
        public List<ApplicationBarMenuItem> MenuItems { get; } = new List<ApplicationBarMenuItem>();
    }

    public class ApplicationBarMenuItem
    {
        public ApplicationBarMenuItem() { }
        public ApplicationBarMenuItem(string text) { Text = text; }
        public string Text { get; set; }
        public event EventHandler Click;
        internal void RaiseClick() => Click?.Invoke(this, EventArgs.Empty);
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public ApplicationBarIconButton(Uri iconUri) { IconUri = iconUri; }
        public Uri IconUri { get; set; }
    }

    public abstract class ShellTileData
    {
        public string Title { get; set; }
        public int? Count { get; set; }
    }

    public class FlipTileData : ShellTileData
    {
        public Uri SmallBackgroundImage { get; set; }
        public Uri BackgroundImage { get; set; }
        public Uri BackBackgroundImage { get; set; }
        public Uri WideBackBackgroundImage { get; set; }
        public string BackTitle { get; set; }
        public string BackContent { get; set; }
        public string WideBackContent { get; set; }
    }

    public class IconicTileData : ShellTileData
    {
        public Uri SmallIconImage { get; set; }
        public Uri IconImage { get; set; }
        public System.Windows.Media.Color BackgroundColor { get; set; }
        public string WideContent1 { get; set; }
        public string WideContent2 { get; set; }
        public string WideContent3 { get; set; }
    }

    /// <summary>The tiles pinned to the start screen; the first is always the app's primary tile.</summary>
    public class ShellTile
    {
        static readonly List<ShellTile> tiles = new List<ShellTile>();

        static ShellTile() { Reset(); }

        public static IEnumerable<ShellTile> ActiveTiles => tiles.ToList();
        public Uri NavigationUri { get; private set; }
        /// <summary>What the last Create or Update gave the tile, for the host to read.</summary>
        public ShellTileData Data { get; private set; }

        /// <summary>
        /// supportsWideTile is ignored, and a second tile with the same NavigationUri is simply
        /// added, unlike the phone, which throws InvalidOperationException for a duplicate.
        /// </summary>
        public static void Create(Uri navigationUri, ShellTileData initialData, bool supportsWideTile)
        {
            tiles.Add(new ShellTile { NavigationUri = navigationUri, Data = initialData });
        }

        /// <summary>
        /// Update replaces Data whole here; on the phone only the properties set in the new data
        /// change, and unset ones keep their old values.
        /// </summary>
        public void Update(ShellTileData data) => Data = data;

        public void Delete() => tiles.Remove(this);

        internal static void Reset()
        {
            tiles.Clear();
            tiles.Add(new ShellTile { NavigationUri = new Uri("/", UriKind.Relative) });
        }
    }
}

namespace Microsoft.Phone.Scheduler
{
    public abstract class ScheduledAction
    {
        protected ScheduledAction(string name) { Name = name; }
        public string Name { get; private set; }
        public string Description { get; set; }
    }

    public abstract class ScheduledTask : ScheduledAction
    {
        protected ScheduledTask(string name) : base(name) { }
    }

    public class PeriodicTask : ScheduledTask
    {
        public PeriodicTask(string name) : base(name) { }
    }

    public static class ScheduledActionService
    {
        internal static readonly List<ScheduledAction> Actions = new List<ScheduledAction>();

        public static ScheduledAction Find(string name) => Actions.FirstOrDefault(a => a.Name == name);

        /// <summary>
        /// Only a name that is already scheduled makes Add throw here; on the phone Add also throws
        /// InvalidOperationException when the user has turned off background agents for the app.
        /// </summary>
        public static void Add(ScheduledAction action)
        {
            if (Find(action.Name) != null)
                throw new InvalidOperationException("BNS Error: The action with the name " + action.Name + " is already scheduled.");
            Actions.Add(action);
        }

        public static void Remove(string name) => Actions.RemoveAll(a => a.Name == name);
    }

    public abstract class ScheduledTaskAgent
    {
        internal bool Completed;
        protected abstract void OnInvoke(ScheduledTask task);
        /// <summary>
        /// NotifyComplete only records completion for PhoneHost.RunAgent to read; on the phone it
        /// ends the agent's run.
        /// </summary>
        protected void NotifyComplete() => Completed = true;
        internal void Invoke(ScheduledTask task) => OnInvoke(task);
    }
}

namespace Microsoft.Phone.Tasks
{
    public class EmailComposeTask
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public void Show() => Console.WriteLine("EmailComposeTask: To=" + To + "; Subject=" + Subject + "; Body=" + Body.Replace("\n", "\\n"));
    }

    public class MarketplaceReviewTask
    {
        public void Show() => Console.WriteLine("MarketplaceReviewTask");
    }

    public class MarketplaceSearchTask
    {
        public string SearchTerms { get; set; }
        public void Show() => Console.WriteLine("MarketplaceSearchTask: SearchTerms=" + SearchTerms);
    }
}

namespace Microsoft.Devices
{
    /// <summary>The phone's camera shutter key; the host presses and releases it.</summary>
    public static class CameraButtons
    {
        public static event EventHandler ShutterKeyPressed;
        public static event EventHandler ShutterKeyReleased;

        internal static void Raise(bool pressed) => (pressed ? ShutterKeyPressed : ShutterKeyReleased)?.Invoke(null, EventArgs.Empty);
        internal static void Reset() => ShutterKeyPressed = ShutterKeyReleased = null;
    }
}

namespace Microsoft.Xna.Framework.Audio
{
    /// <summary>Only makes the app's import resolve.</summary>
    public class SoundEffect { }
}
