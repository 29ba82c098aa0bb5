using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using PhoneStandIn;
using Xunit;

namespace Flashlight.Tests
{
    public class MainPageTests : PhoneTest
    {
        static string ImageOf(string name) => ((BitmapImage)Named<Image>(name).Source).UriSource.OriginalString;

        [Fact]
        public void M1_StartShowsConstantOnBatteryAppBarAndLitTorch()
        {
            PhoneHost.SetBattery(87);
            var page = Launch();

            Assert.Equal("Strobe - Constant On", Text("TextBlockStrobe"));
            Assert.Equal("Battery remaining: 87%", Text("TextBlockBatteryPercentage"));
            Assert.Equal(new[] { "settings", "rate", "buy" }, page.ApplicationBar.Buttons.Select(b => b.Text));
            Assert.Equal(new[] { "other apps", "feedback", "about" }, page.ApplicationBar.MenuItems.Select(m => m.Text));
            Assert.True(PhoneHost.TorchLit);
            Assert.Equal("/Assets/PowerButtonOn.png", ImageOf("ImagePowerButton"));
            Assert.NotNull(ScheduledActionService.Find(MainPage.BackgroundTaskName));
            Assert.Equal(87, PhoneHost.PrimaryTile.Data.Count);
        }
    }
}
