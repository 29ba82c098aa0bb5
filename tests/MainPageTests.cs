using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using PhoneStandIn;
using Xunit;

namespace Flashlight.Tests
{
    /// <summary>
    /// Drives the main page through PhoneHost, whose clock moves only when AdvanceClock is called,
    /// so every torch timing below is exact to the millisecond.
    /// </summary>
    public class MainPageTests : PhoneTest
    {
        /// <summary>
        /// Milliseconds between torch changes in one SOS cycle, starting dark. After the leading
        /// 50: three 333 ms flashes, a 2000 ms gap, three 1000 ms flashes with 333 ms gaps, a 2000
        /// ms gap and three 333 ms flashes. The count is even, so each cycle ends dark.
        /// </summary>
        static readonly int[] SosWaits = { 50, 333, 333, 333, 333, 333, 2000, 1000, 333, 1000, 333, 1000, 2000, 333, 333, 333, 333, 333 };

        static void Tap(string name) => PhoneHost.Tap(Named<UIElement>(name));

        /// <summary>Moves the clock on to just before the wait ends and then to its end: the torch changes only at the end.</summary>
        static void AssertTorchChangesAfter(int milliseconds)
        {
            bool lit = PhoneHost.TorchLit;
            // Stopping one millisecond short proves the change does not come early.
            PhoneHost.AdvanceClock(milliseconds - 1);
            Assert.Equal(lit, PhoneHost.TorchLit);
            PhoneHost.AdvanceClock(1);
            Assert.NotEqual(lit, PhoneHost.TorchLit);
        }

        [Fact]
        public void StartShowsConstantOnBatteryAppBarAndLitTorch()
        {
            // Set before Launch so that startup reads 87 rather than a later update.
            PhoneHost.SetBattery(87);
            var page = Launch();

            Assert.Equal("Strobe - Constant On", Text("TextBlockStrobe"));
            Assert.Equal("Battery remaining: 87%", Text("TextBlockBatteryPercentage"));
            // Button order fixes the indices other tests click: 0 settings, 1 rate, 2 buy; menu
            // items 0 other apps, 1 feedback, 2 about.
            Assert.Equal(new[] { "settings", "rate", "buy" }, page.ApplicationBar.Buttons.Select(b => b.Text));
            Assert.Equal(new[] { "other apps", "feedback", "about" }, page.ApplicationBar.MenuItems.Select(m => m.Text));
            Assert.True(PhoneHost.TorchLit);
            Assert.Equal("/Assets/PowerButtonOn.png", ImageOf("ImagePowerButton"));
            Assert.NotNull(ScheduledActionService.Find(MainPage.BackgroundTaskName));
            // The tile count mirrors the battery percentage while live tiles are on.
            Assert.Equal(87, PhoneHost.PrimaryTile.Data.Count);
        }

        [Fact]
        public void PowerButtonTogglesTorchAndEndsStrobe()
        {
            Launch();
            Tap("ImagePowerButton");
            Assert.False(PhoneHost.TorchLit);
            Assert.Equal("/Assets/PowerButtonOff.png", ImageOf("ImagePowerButton"));
            Tap("ImagePowerButton");
            Assert.True(PhoneHost.TorchLit);
            Assert.Equal("/Assets/PowerButtonOn.png", ImageOf("ImagePowerButton"));

            // A slider value v gives a half-period of v + 0.01 s: 0.49 gives 0.5 s, so the first
            // change comes after 500 ms and the torch is dark here.
            Strobe.Value = 0.49;
            PhoneHost.AdvanceClock(500);
            Tap("ImagePowerButton");
            // Tapping power during a strobe returns the slider to its maximum, which means
            // constant on, and lights the torch.
            Assert.Equal(Strobe.Maximum, Strobe.Value);
            Assert.True(PhoneHost.TorchLit);
        }

        [Fact]
        public void StrobeInTimeDomain()
        {
            Launch();
            Strobe.Value = 0.49;
            // 0.5 s on plus 0.5 s off is a 1 s cycle: 1 Hz, 60 BPM.
            Assert.Equal("Strobe → 0.500 s, 1.000 Hz, 60 BPM", Text("TextBlockStrobe"));
            AssertTorchChangesAfter(500);
            AssertTorchChangesAfter(500);

            Strobe.Value = 0;
            // 0 gives 0.01 s: 1 / (2 × 0.01) = 50 Hz, 3000 BPM.
            Assert.Equal("Strobe → 0.010 s, 50.000 Hz, 3000 BPM", Text("TextBlockStrobe"));
            AssertTorchChangesAfter(10);
        }

        [Fact]
        public void StrobeInFrequencyDomain()
        {
            Launch();
            ChangeSettings("CheckBoxStrobeDomainFrequency");
            PhoneHost.Back();
            // In the frequency domain 4.99 + 0.01 = 5 Hz, which is 300 BPM with a half-period of 1
            // / (2 × 5) = 0.1 s.
            Strobe.Value = 4.99;
            Assert.Equal("Strobe → 5.000 Hz, 300 BPM, 0.100 s", Text("TextBlockStrobe"));
            AssertTorchChangesAfter(100);
            AssertTorchChangesAfter(100);
        }

        [Fact]
        public void MinusAndPlusStepAndStopAtTheEnds()
        {
            Launch();
            Tap("ImageStrobeMinusButton");
            // A step is 0.01; compared to six places because 2.0 - 0.01 is not exact in floating
            // point.
            Assert.Equal(1.99, Strobe.Value, 6);
            Assert.StartsWith("Strobe → 2.000 s", Text("TextBlockStrobe"));
            Tap("ImageStrobePlusButton");
            Tap("ImageStrobePlusButton");
            // The second plus must clamp at exactly the maximum, which shows constant on again.
            Assert.Equal(2.0, Strobe.Value);
            Assert.Equal("Strobe - Constant On", Text("TextBlockStrobe"));
            Assert.True(PhoneHost.TorchLit);

            Strobe.Value = 0;
            Tap("ImageStrobeMinusButton");
            // Minus at the minimum stays there instead of going negative.
            Assert.Equal(0, Strobe.Value);
        }

        [Fact]
        public void HighlightShowsWhilePointerIsOverMinusOrPlus()
        {
            Launch();
            foreach (var side in new[] { "Minus", "Plus" })
            {
                PhoneHost.PointerEnter(Named<Image>("ImageStrobe" + side + "Button"));
                Assert.Equal(Visibility.Visible, Named<Rectangle>("RectangleStrobe" + side).Visibility);
                PhoneHost.PointerLeave(Named<Image>("ImageStrobe" + side + "Button"));
                Assert.Equal(Visibility.Collapsed, Named<Rectangle>("RectangleStrobe" + side).Visibility);
            }
        }

        [Fact]
        public void SosSignalsThePatternUntilTappedAgain()
        {
            Launch();
            // Checked first so the test can show that starting SOS clears tap-and-hold.
            PhoneHost.Click(Named<CheckBox>("CheckBoxTapAndHold"));
            Tap("ImageSosButton");
            Assert.Equal("/Assets/SosOn.png", ImageOf("ImageSosButton"));
            Assert.False(Named<CheckBox>("CheckBoxTapAndHold").IsChecked.Value);
            Assert.False(PhoneHost.TorchLit);

            for (int repeat = 0; repeat < 2; repeat++)
            {
                foreach (var wait in SosWaits)
                    AssertTorchChangesAfter(repeat > 0 && wait == 50 ? 3000 : wait);
                Assert.False(PhoneHost.TorchLit);
            }

            Tap("ImageSosButton");
            Assert.Equal("/Assets/SosOff.png", ImageOf("ImageSosButton"));
            // 5000 ms is longer than any wait in the cycle, so a change still pending would show
            // up here.
            PhoneHost.AdvanceClock(5000);
            Assert.False(PhoneHost.TorchLit);
        }

        [Fact]
        public void TapAndHoldLightsOnlyWhilePressedAndIsRememberedOnRequest()
        {
            Launch();
            // Turning tap-and-hold on puts the lit torch out.
            PhoneHost.Click(Named<CheckBox>("CheckBoxTapAndHold"));
            Assert.False(PhoneHost.TorchLit);
            PhoneHost.Press(Named<Image>("ImagePowerButton"));
            Assert.True(PhoneHost.TorchLit);
            PhoneHost.Release(Named<Image>("ImagePowerButton"));
            Assert.False(PhoneHost.TorchLit);
            // A tap is a press and a release, so it ends dark.
            Tap("ImagePowerButton");
            Assert.False(PhoneHost.TorchLit);
            Assert.True(AppSettings.TapAndHoldSetting);

            PhoneHost.Close();
            Launch();
            // The tap-and-hold state is not kept across a close unless remembering it is turned
            // on.
            Assert.False(Named<CheckBox>("CheckBoxTapAndHold").IsChecked.Value);

            ChangeSettings("CheckBoxRememberTapAndHoldSetting");
            PhoneHost.Back();
            PhoneHost.Click(Named<CheckBox>("CheckBoxTapAndHold"));
            PhoneHost.Close();
            Launch();
            Assert.True(Named<CheckBox>("CheckBoxTapAndHold").IsChecked.Value);
            Assert.False(PhoneHost.TorchLit);
        }

        [Fact]
        public void ShutterKeyTogglesWithDebounce()
        {
            Launch();
            // The torch starts lit, so the first press puts it out and the release does nothing.
            PhoneHost.PressShutter();
            PhoneHost.ReleaseShutter();
            Assert.False(PhoneHost.TorchLit);
            // A second press inside the debounce window is ignored.
            PhoneHost.PressShutter();
            Assert.False(PhoneHost.TorchLit);
            // The debounce runs on real time, not PhoneHost's clock, so a real sleep is needed and
            // 150 ms must exceed the window.
            Thread.Sleep(150);
            PhoneHost.PressShutter();
            Assert.True(PhoneHost.TorchLit);
        }

        [Fact]
        public void ShutterKeyWhileStrobingInTapAndHoldAndInSos()
        {
            Launch();
            Tap("ImageWhiteScreenButton");
            PhoneHost.Back();
            Strobe.Value = 0.49;
            PhoneHost.AdvanceClock(500);
            // The shutter ends a strobe the same way the power button does.
            PhoneHost.PressShutter();
            Assert.Equal(Strobe.Maximum, Strobe.Value);
            Assert.True(PhoneHost.TorchLit);

            PhoneHost.Click(Named<CheckBox>("CheckBoxTapAndHold"));
            PhoneHost.PressShutter();
            Assert.True(PhoneHost.TorchLit);
            PhoneHost.ReleaseShutter();
            Assert.False(PhoneHost.TorchLit);

            Tap("ImageSosButton");
            // In SOS, releasing the shutter stops the signal.
            PhoneHost.ReleaseShutter();
            Assert.Equal("/Assets/SosOff.png", ImageOf("ImageSosButton"));
            PhoneHost.AdvanceClock(5000);
            Assert.False(PhoneHost.TorchLit);
        }

        [Fact]
        public void BatteryChargeUpdatesTextTilesAndLowWarning()
        {
            Launch();
            // 25% still warns, and 26% clears the warning.
            PhoneHost.SetBattery(25);
            Assert.Equal("Battery remaining: 25%", Text("TextBlockBatteryPercentage"));
            Assert.Equal("Low battery: the torch drains it quickly.", Text("TextBlockLowBatteryWarning"));
            Assert.Equal(25, PhoneHost.PrimaryTile.Data.Count);
            PhoneHost.SetBattery(26);
            Assert.Equal("", Text("TextBlockLowBatteryWarning"));
            Assert.Equal(26, PhoneHost.PrimaryTile.Data.Count);
        }

        [Fact]
        public void LockWithoutRunningUnderLockscreenStopsAndReleases()
        {
            Launch();
            // This setting is on by default, so this turns it off.
            ChangeSettings("CheckBoxRunUnderLockscreen");
            PhoneHost.Back();
            Strobe.Value = 0.49;
            // Locking resets the strobe and releases the camera.
            PhoneHost.Lock();
            Assert.Equal(Strobe.Maximum, Strobe.Value);
            Assert.False(PhoneHost.CameraOpen);
            PhoneHost.AdvanceClock(2000);
            Assert.False(PhoneHost.TorchLit);
            PhoneHost.Unlock();
            Assert.True(PhoneHost.CameraOpen);

            Tap("ImageSosButton");
            PhoneHost.Lock();
            Assert.Equal("/Assets/SosOff.png", ImageOf("ImageSosButton"));
            Assert.False(PhoneHost.CameraOpen);
        }

        [Fact]
        public void LockWhileRunningUnderLockscreenKeepsTheLight()
        {
            Launch();
            // Both idle detections are off at launch because running under the lockscreen is on by
            // default.
            Assert.Equal(IdleDetectionMode.Disabled, PhoneApplicationService.Current.ApplicationIdleDetectionMode);
            Assert.Equal(IdleDetectionMode.Disabled, PhoneApplicationService.Current.UserIdleDetectionMode);
            PhoneHost.Lock();
            Assert.True(PhoneHost.TorchLit);

            Strobe.Value = 0.49;
            AssertTorchChangesAfter(500);
            AssertTorchChangesAfter(500);
            PhoneHost.Unlock();

            // After the torch goes off and on again, user idle detection is back on and locking
            // releases the camera.
            Tap("ImagePowerButton");
            Tap("ImagePowerButton");
            Assert.Equal(IdleDetectionMode.Enabled, PhoneApplicationService.Current.UserIdleDetectionMode);
            PhoneHost.Lock();
            Assert.False(PhoneHost.CameraOpen);
        }

        [Fact]
        public void DeactivationSavesSettingsAndReleasesAnIdleCamera()
        {
            Launch();
            // Deactivating with the torch lit keeps the camera.
            PhoneHost.Deactivate();
            Assert.True(PhoneHost.CameraOpen);
            PhoneHost.Activate();

            ChangeSettings("CheckBoxAutoStartFlash");
            PhoneHost.Back();
            Tap("ImagePowerButton");
            // With the torch off the camera is released, and the saved settings hold on the next
            // launch.
            PhoneHost.Deactivate();
            Assert.False(PhoneHost.CameraOpen);

            Launch();
            Assert.False(AppSettings.AutoStartFlash);
            Assert.False(PhoneHost.TorchLit);
        }

        [Fact]
        public void ActivationResetsACameraThatCannotBeHad()
        {
            Launch();
            Strobe.Value = 0.49;
            PhoneHost.AdvanceClock(500);
            Assert.False(PhoneHost.TorchLit);
            PhoneHost.Deactivate();
            // The camera refuses only after deactivation, so activation is what has to cope.
            PhoneHost.CameraRefuses = true;
            PhoneHost.Activate();

            Assert.Equal(Strobe.Maximum, Strobe.Value);
            Assert.Equal("Strobe - Constant On", Text("TextBlockStrobe"));
            Assert.False(PhoneHost.CameraOpen);
            PhoneHost.CameraRefuses = false;
            // Nothing retries the camera after activation, even once it becomes available.
            PhoneHost.AdvanceClock(2000);
            Assert.False(PhoneHost.TorchLit);
        }

        [Fact]
        public void WhiteScreenAndBack()
        {
            var page = Launch();
            Tap("ImageWhiteScreenButton");
            Assert.IsType<WhiteScreen>(PhoneHost.Page);
            PhoneHost.Back();
            Assert.Same(page, PhoneHost.Page);
        }
    }
}
