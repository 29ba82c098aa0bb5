// Stand-in of the phone's Silverlight runtime (System.Windows): it holds what the app sets and
// raises what the phone would raise; it draws nothing. Only the members that Flashlight calls.
using System;
using System.Collections.Generic;
using System.Windows.Markup;
using System.Windows.Threading;

namespace System.Windows
{
    /// <summary>
    /// Events fire only when the host calls an internal Raise method, work passed to
    /// Dispatcher.BeginInvoke runs only when the host pumps the queue, and timers fire only as the
    /// host moves the clock on, so nothing happens between host calls, as it would on the phone's
    /// UI thread.
    /// </summary>
    public enum Visibility { Visible, Collapsed }
    public enum FlowDirection { LeftToRight, RightToLeft }
    public enum MessageBoxButton { OK, OKCancel }
    public enum MessageBoxResult { None, OK, Cancel }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedEventArgs : EventArgs { }

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangedEventArgs(T oldValue, T newValue) { OldValue = oldValue; NewValue = newValue; }
        public T OldValue { get; private set; }
        public T NewValue { get; private set; }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs { }

    public class ResourceDictionary : Dictionary<object, object> { }

    public class Settings { public bool EnableFrameRateCounter { get; set; } }

    public class SilverlightHost { public Settings Settings { get; } = new Settings(); }

    public class Deployment
    {
        public static Deployment Current { get; } = new Deployment();
        public Dispatcher Dispatcher => Dispatcher.Main;
    }

    public class Application
    {
        /// <summary>The phone's theme: dark unless the host picks light before launch.</summary>
        internal static bool LightTheme;

        public Application()
        {
            Current = this;
            Resources["PhoneDarkThemeVisibility"] = LightTheme ? Visibility.Collapsed : Visibility.Visible;
            // The accent colour and font size are fixed here; on the phone the accent brush
            // follows the accent colour the user has chosen.
            Resources["PhoneAccentBrush"] = new Media.SolidColorBrush(Media.Color.FromArgb(255, 27, 161, 226));
            Resources["PhoneFontFamilyNormal"] = new Media.FontFamily("Segoe WP");
            Resources["PhoneFontSizeNormal"] = 20.0;
            Resources["PhoneForegroundBrush"] = new Media.SolidColorBrush(LightTheme ? Media.Color.FromArgb(255, 0, 0, 0) : Media.Color.FromArgb(255, 255, 255, 255));
        }

        public static Application Current { get; internal set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();
        public List<object> ApplicationLifetimeObjects { get; } = new List<object>();
        public UIElement RootVisual { get; set; }
        public SilverlightHost Host { get; } = new SilverlightHost();
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.Load(component, resourceLocator.OriginalString.Substring(resourceLocator.OriginalString.IndexOf("component/") + 10));
        }
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText) => Show(messageBoxText, "", MessageBoxButton.OK);

        /// <summary>
        /// Prints and returns OK at once; on the phone Show blocks until the user dismisses the
        /// box, and OKCancel can give Cancel.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Console.WriteLine("MessageBox: " + caption + ": " + messageBoxText);
            return MessageBoxResult.OK;
        }
    }

    public class DependencyObject
    {
        public Dispatcher Dispatcher => Dispatcher.Main;
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public event EventHandler<Input.GestureEventArgs> Tap;
        public event EventHandler<Input.MouseEventArgs> MouseEnter;
        public event EventHandler<Input.MouseEventArgs> MouseLeave;
        public event EventHandler<Input.MouseButtonEventArgs> MouseLeftButtonDown;
        public event EventHandler<Input.MouseButtonEventArgs> MouseLeftButtonUp;

        internal void RaiseTap() => Tap?.Invoke(this, new Input.GestureEventArgs());
        internal void RaisePointer(bool enter) => (enter ? MouseEnter : MouseLeave)?.Invoke(this, new Input.MouseEventArgs());
        internal void RaiseLeftButton(bool down) => (down ? MouseLeftButtonDown : MouseLeftButtonUp)?.Invoke(this, new Input.MouseButtonEventArgs());
    }

    public class FrameworkElement : UIElement
    {
        internal readonly Dictionary<string, object> Names = new Dictionary<string, object>();
        internal readonly List<object> Elements = new List<object>();

        public object Tag { get; set; }
        public XmlLanguage Language { get; set; }
        public FlowDirection FlowDirection { get; set; }
        public event RoutedEventHandler Loaded;

        public object FindName(string name) => Names.TryGetValue(name, out var element) ? element : null;

        internal void RaiseLoaded() => Loaded?.Invoke(this, new RoutedEventArgs());
    }
}

namespace System.Windows.Markup
{
    public class XmlLanguage
    {
        public string IetfLanguageTag { get; private set; }
        public static XmlLanguage GetLanguage(string ietfLanguageTag) => new XmlLanguage { IetfLanguageTag = ietfLanguageTag };
    }
}

namespace System.Windows.Resources
{
    /// <summary>Only makes AboutPage's import resolve.</summary>
    public class StreamResourceInfo { }
}

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        internal static readonly Dispatcher Main = new Dispatcher();
        static readonly Queue<Action> queue = new Queue<Action>();

        public void BeginInvoke(Action action) => queue.Enqueue(action);

        /// <summary>Runs what was queued, on the host's thread.</summary>
        internal static void Pump()
        {
            while (queue.Count > 0)
                queue.Dequeue()();
        }

        internal static void Clear() => queue.Clear();
    }

    /// <summary>Ticks only as the host moves the phone's clock on, every due tick in order.</summary>
    public class DispatcherTimer
    {
        internal static long Now;
        static readonly List<DispatcherTimer> running = new List<DispatcherTimer>();
        long due;

        public TimeSpan Interval { get; set; }
        public event EventHandler Tick;

        public void Start()
        {
            due = Now + (long)Interval.TotalMilliseconds;
            if (!running.Contains(this))
                running.Add(this);
        }

        public void Stop() => running.Remove(this);

        internal static void Advance(long milliseconds)
        {
            long end = Now + milliseconds;
            DispatcherTimer next;
            while ((next = running.Find(t => t.due <= end && running.TrueForAll(o => o.due >= t.due))) != null)
            {
                Now = next.due;
                next.due = Now + (long)next.Interval.TotalMilliseconds;
                next.Tick?.Invoke(next, EventArgs.Empty);
                Dispatcher.Pump();
            }
            Now = end;
        }

        internal static void StopAll() => running.Clear();
    }
}

namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs { }
    public class MouseEventArgs : RoutedEventArgs { }
    public class MouseButtonEventArgs : MouseEventArgs { }
}

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };
    }

    public class Brush { }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public class FontFamily
    {
        public FontFamily(string source) { Source = source; }
        public string Source { get; private set; }
    }

    public class ImageSource { }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapImage : ImageSource
    {
        public BitmapImage() { }
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
        public Uri UriSource { get; set; }
    }
}

namespace System.Windows.Shapes
{
    public class Rectangle : FrameworkElement { }
}

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        public bool IsEnabled { get; set; } = true;
        public Media.Brush Background { get; set; }
        public Media.Brush BorderBrush { get; set; }
    }

    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    public class UserControl : ContentControl { }

    public class ItemsControl : Control
    {
        public List<object> Items { get; } = new List<object>();
    }

    public class ListBox : ItemsControl { }

    public class Panel : FrameworkElement
    {
        public List<UIElement> Children { get; } = new List<UIElement>();
    }

    public class Grid : Panel { }
    public class StackPanel : Panel { }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = "";
    }

    public class Image : FrameworkElement
    {
        public Media.ImageSource Source { get; set; }
    }

    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        /// <summary>A disabled button takes no click, as on the phone.</summary>
        internal virtual void OnClick()
        {
            if (IsEnabled)
                Click?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class Button : ButtonBase { }
    public class HyperlinkButton : ButtonBase { }

    public class CheckBox : ButtonBase
    {
        public bool? IsChecked { get; set; } = false;

        /// <summary>A click toggles the box, then raises Click.</summary>
        internal override void OnClick()
        {
            if (!IsEnabled)
                return;
            IsChecked = !IsChecked.Value;
            base.OnClick();
        }
    }

    public class Slider : Primitives.RangeBase
    {
        public Slider() { Maximum = 10; }
    }
}

namespace System.Windows.Controls.Primitives
{
    /// <summary>Keeps Value within Minimum..Maximum and raises ValueChanged whenever Value changes.</summary>
    public class RangeBase : Control
    {
        double minimum, maximum = 1, value;

        public double SmallChange { get; set; } = 0.1;
        public double LargeChange { get; set; } = 1;
        public event EventHandler<RoutedPropertyChangedEventArgs<double>> ValueChanged;

        public double Minimum
        {
            get { return minimum; }
            set { minimum = value; maximum = Math.Max(maximum, value); Value = this.value; }
        }

        public double Maximum
        {
            get { return maximum; }
            set { maximum = Math.Max(minimum, value); Value = this.value; }
        }

        public double Value
        {
            get { return value; }
            set
            {
                double old = this.value, clamped = Math.Max(minimum, Math.Min(maximum, value));
                if (clamped == old)
                    return;
                this.value = clamped;
                ValueChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<double>(old, clamped));
            }
        }
    }
}
