using System;
using System.IO.IsolatedStorage;
using System.Linq;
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
    /// Settings page, persisted settings, tiles and the icons page.
    /// </summary>
    public class SettingsAndTilesTests : PhoneTest
    {
        /// <summary>
        /// Kept in the order of the default checks asserted in the first test.
        /// </summary>
        static readonly string[] Settings = { "CheckBoxEnableLiveTiles", "CheckBoxRunUnderLockscreen", "CheckBoxAutoStartFlash",
            "CheckBoxDisableLockscreen", "CheckBoxRememberTapAndHoldSetting", "CheckBoxStrobeDomainFrequency" };

        /// <summary>
        /// The first active tile is the primary one.
        /// </summary>
        static ShellTile[] SecondaryTiles => ShellTile.ActiveTiles.Skip(1).ToArray();

        static void OpenIcons()
        {
            ChangeSettings();
            ClickLabelled<Button>("tile icons");
        }

        static void Pin(int design)
        {
            PhoneHost.Tap(Named<Image>("ImageIcon" + design));
            // The first app bar button pins the design that is currently framed.
            PhoneHost.Click(PhoneHost.Page.ApplicationBar.Buttons[0]);
        }

        /// <summary>
        /// Eight designs, 0 to 7; a design is framed when its rectangle is visible.
        /// </summary>
        static int[] FramedDesigns => Enumerable.Range(0, 8).Where(i => Named<Rectangle>("Rectangle" + i).Visibility == Visibility.Visible).ToArray();

        [Fact]
        public void SettingsShowTheFieldsAndAChangeOutlivesTheApp()
        {
            Launch();
            ChangeSettings();
            Assert.Equal(new bool?[] { true, true, true, true, false, false }, Settings.Select(n => Named<CheckBox>(n).IsChecked));
            PhoneHost.Click(Named<CheckBox>("CheckBoxAutoStartFlash"));
            Assert.False(AppSettings.AutoStartFlash);
            PhoneHost.Close();

            Launch();
            Assert.False(PhoneHost.TorchLit);
            ChangeSettings();
            Assert.False(Named<CheckBox>("CheckBoxAutoStartFlash").IsChecked.Value);
        }

        [Fact]
        public void LoadingStopsAtAWronglyTypedValueAndDefaultsAMissingOne()
        {
            var stored = IsolatedStorageSettings.ApplicationSettings;
            // Loading stops at the wrongly typed AutoStartFlash, so AutoStartFlash and the later
            // StrobeDomainFrequency keep their defaults. The missing EnableLiveTiles also
            // defaults, and RunUnderLockscreen, read before the fault, is applied.
            stored.Add("RunUnderLockscreen", false);
            stored.Add("AutoStartFlash", "no");
            stored.Add("StrobeDomainFrequency", true);
            stored.Save();

            Launch();
            Assert.True(AppSettings.EnableLiveTiles);
            Assert.False(AppSettings.RunUnderLockscreen);
            Assert.True(AppSettings.AutoStartFlash);
            Assert.False(AppSettings.StrobeDomainFrequency);
        }

        [Fact]
        public void LiveTilesOffRemovesTheTaskAndResetsTheTiles()
        {
            Launch();
            OpenIcons();
            Pin(4);
            PhoneHost.Back();
            PhoneHost.Click(Named<CheckBox>("CheckBoxEnableLiveTiles"));
            Assert.Null(ScheduledActionService.Find(MainPage.BackgroundTaskName));
            // Turning live tiles off zeroes the count on both tiles.
            Assert.Equal(0, PhoneHost.PrimaryTile.Data.Count);
            Assert.Equal(0, SecondaryTiles.Single().Data.Count);

            // Battery changes do not reach the tiles while live tiles are off.
            PhoneHost.SetBattery(50);
            Assert.Equal(0, PhoneHost.PrimaryTile.Data.Count);

            PhoneHost.Click(Named<CheckBox>("CheckBoxEnableLiveTiles"));
            Assert.NotNull(ScheduledActionService.Find(MainPage.BackgroundTaskName));
            // Turning live tiles back on restores the task and the current charge.
            Assert.Equal(50, PhoneHost.PrimaryTile.Data.Count);
        }

        [Fact]
        public void StrobeDomainChangeRescalesTheSlider()
        {
            Launch();
            ChangeSettings("CheckBoxStrobeDomainFrequency");
            PhoneHost.Back();
            // The frequency range is 0.15 to 60, starting at the maximum, which means constant on.
            Assert.Equal(new[] { 0.15, 60, 60 }, new[] { Strobe.Minimum, Strobe.Maximum, Strobe.Value });
            Assert.Equal("Strobe - Constant On", Text("TextBlockStrobe"));

            PhoneHost.Tap(Named<UIElement>("ImagePowerButton"));
            ChangeSettings("CheckBoxStrobeDomainFrequency");
            PhoneHost.Back();
            Assert.False(PhoneHost.TorchLit);
            // Switching back restores the 0 to 2 range at its maximum but leaves the torch off.
            Assert.Equal(new[] { 0, 2.0, 2.0 }, new[] { Strobe.Minimum, Strobe.Maximum, Strobe.Value });
            Strobe.Value = 0.49;
            Assert.Equal("Strobe → 0.500 s, 1.000 Hz, 60 BPM", Text("TextBlockStrobe"));
        }

        [Fact]
        public void IconButtonOpensTheIconsPage()
        {
            Launch();
            OpenIcons();
            Assert.IsType<IconsPage>(PhoneHost.Page);
        }

        [Theory]
        [InlineData(1, typeof(FlipTileData))]
        [InlineData(3, typeof(IconicTileData))]
        public void AgentCountsTheBatteryOnBothTiles(int design, Type tileData)
        {
            Launch();
            OpenIcons();
            Pin(design);
            // The agent runs with the app closed, so the counts come from the agent alone.
            PhoneHost.Close();
            PhoneHost.SetBattery(42);

            Assert.True(PhoneHost.RunAgent());
            Assert.Equal(42, PhoneHost.PrimaryTile.Data.Count);
            var data = SecondaryTiles.Single().Data;
            Assert.IsType(tileData, data);
            Assert.Equal(42, data.Count);
            Assert.Equal("/Assets/Icons/IconicTileMedium" + design + ".png",
                ((data as FlipTileData)?.BackgroundImage ?? ((IconicTileData)data).IconImage).OriginalString);
        }

        [Fact]
        public void IconsPageFramesAndPinsOneSecondaryTile()
        {
            PhoneHost.SetBattery(64);
            Launch();
            OpenIcons();
            // Design 0 is framed before anything is pinned.
            Assert.Equal(new[] { 0 }, FramedDesigns);
            Pin(5);
            Assert.Equal(new[] { 5 }, FramedDesigns);
            var tile = SecondaryTiles.Single();
            Assert.Equal("/MainPage.xaml?sourece=secondary&type=5", tile.NavigationUri.OriginalString);
            Assert.Equal(64, tile.Data.Count);

            PhoneHost.Back();
            PhoneHost.Click(Named<CheckBox>("CheckBoxEnableLiveTiles"));
            ClickLabelled<Button>("tile icons");
            // The framed design comes from the pinned tile.
            Assert.Equal(new[] { 5 }, FramedDesigns);
            PhoneHost.Click(PhoneHost.Page.ApplicationBar.Buttons[0]);
            Assert.EndsWith("type=5", SecondaryTiles.Single().NavigationUri.OriginalString);
            // There is only ever one secondary tile: pinning replaces it, with a zero count while
            // live tiles are off.
            Pin(0);
            Assert.IsType<FlipTileData>(SecondaryTiles.Single().Data);
            Assert.Equal(0, SecondaryTiles.Single().Data.Count);
        }
    }
}
