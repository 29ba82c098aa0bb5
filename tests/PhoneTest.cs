using System;
using System.IO;
using System.Windows.Controls;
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

        protected static MainPage Launch()
        {
            PhoneHost.Launch<App>();
            return (MainPage)PhoneHost.Page;
        }
    }
}
