using System;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Flashlight;
using PhoneStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Flashlight.Tests
{
    /// <summary>Each test starts the phone afresh (storage, tiles, tasks, battery, clock) and captures what it shows.</summary>
    public abstract class PhoneTest : IDisposable
    {
        readonly TextWriter console = Console.Out;
        protected readonly StringWriter Shown = new StringWriter();

        protected PhoneTest()
        {
            PhoneHost.Reset(Path.Combine(Path.GetTempPath(), "flashlight-tests", Guid.NewGuid().ToString()));
            Console.SetOut(Shown);
        }

        public void Dispose() => Console.SetOut(console);

        protected static T Named<T>(string name) => (T)PhoneHost.Page.FindName(name);

        protected static string Text(string name) => Named<TextBlock>(name).Text;

        protected static string ImageOf(string name) => ((BitmapImage)Named<Image>(name).Source).UriSource.OriginalString;

        /// <summary>Clicks the page's button or link that shows the given text.</summary>
        protected static void ClickLabelled<T>(string content) where T : ButtonBase =>
            PhoneHost.Click(PhoneHost.Find<T>(PhoneHost.Page, b => (string)b.Content == content));

        protected static Slider Strobe => Named<Slider>("SliderStrobe");

        protected static MainPage Launch()
        {
            PhoneHost.Launch<App>();
            return (MainPage)PhoneHost.Page;
        }

        /// <summary>Opens the settings page from the main page's app bar and clicks the named check boxes.</summary>
        protected static void ChangeSettings(params string[] checkBoxes)
        {
            PhoneHost.Click(((MainPage)PhoneHost.Page).ApplicationBar.Buttons[0]);
            foreach (var name in checkBoxes)
                PhoneHost.Click(Named<CheckBox>(name));
        }
    }
}
