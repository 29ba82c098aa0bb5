using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using Windows.Phone.Devices.Power;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using System.Windows.Media;

namespace ScheduledTaskAgentWp8
{
    public class ScheduledAgent : ScheduledTaskAgent
    {
        private const string BackgroundTaskName = "FlashlightBatteryLevel";

        /// <summary>
        /// Hooking the handler through the dispatcher runs it on the UI thread, where
        /// Application.Current is available.
        /// </summary>
        static ScheduledAgent()
        {
            // Subscribe to the managed exception handler
            Deployment.Current.Dispatcher.BeginInvoke(delegate
                {
                    Application.Current.UnhandledException += UnhandledException;
                });
        }

        /// Code to execute on Unhandled Exceptions
        private static void UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // Outside a debugger the exception is left to the default handling.
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
        }

        /// <summary>
        /// Each scheduled run refreshes the tiles, then NotifyComplete tells the scheduler the run
        /// finished. UpdateAppTile swallows its own exceptions, so NotifyComplete is always
        /// reached.
        /// </summary>
        protected override void OnInvoke(ScheduledTask task)
        {
            UpdateAppTile();

            NotifyComplete();
        }

        public static void UpdateAppTile()
        {
            // Tile or battery failures are swallowed so a background run never ends with an
            // exception.
            try
            {
                // Tiles are refreshed only while the periodic task is registered, so the app can
                // call this directly and it stays a no-op once the task is removed.
                if (ScheduledActionService.Find(BackgroundTaskName) == null)
                    return;

                // ActiveTiles always starts with the primary tile of the app, so First() selects
                // it even when no secondary tile is pinned.
                var primaryTile = ShellTile.ActiveTiles.First();

                //
                // Update the tile to match new App data.
                //
                var tileData = new FlipTileData();        

                // Setup the new tile

                // Should not be reading the battery level from the background agent.
                // From Microsoft msdn website on using the remaining charge percent in scheduled agent:
                //   Note that retrieving the current value of the RemainingChargePercent property can take several seconds 
                //   to complete and, because battery life gradually falls over time, may not necessarily be accurate.

                Battery myBattery = Battery.GetDefault();
                // RemainingChargePercent is 0 to 100, so the count badge shows the charge
                // percentage.
                tileData.Count = myBattery.RemainingChargePercent;

                tileData.SmallBackgroundImage = new Uri("/Assets/Icons/IconicTileSmall0.png", UriKind.Relative);
                tileData.BackgroundImage = new Uri("/Assets/Icons/IconicTileMedium0.png", UriKind.Relative);
                // Back-side fields are cleared explicitly so text or images left from an earlier
                // update do not remain.
                tileData.BackContent = string.Empty;
                tileData.BackBackgroundImage = null;
                tileData.BackTitle = string.Empty;
                tileData.WideBackBackgroundImage = null;
                tileData.WideBackContent = string.Empty;

                tileData.Title = "Flashlight";
                // Push tile data
                primaryTile.Update(tileData);

                // The secondary tile is refreshed only after the primary update succeeds; an
                // exception above skips it.
                UpdateSecondaryAppTile();
            }
            catch (Exception ex)
            {
            }
        }

        public static void UpdateSecondaryAppTile()
        {
            try
            {
                // The same check applies when this is called on its own rather than from
                // UpdateAppTile.
                if (ScheduledActionService.Find(BackgroundTaskName) == null)
                    return;

                // A secondary tile is recognised only by "secondary" appearing in its navigation
                // URI; the first such tile is the one updated.
                var secondaryTile = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains("secondary"));

                if (secondaryTile == null)
                {
                    return;
                }

                // First parse the image for both tile count and iconic tile count. Must account for these values and parse the images accordingly.
                string[] tileUriParts = secondaryTile.NavigationUri.OriginalString.Split('=');

                // Parse for the tile style
                var tileStyle = 0;
                // The style number is the third '='-separated piece of the URI, so
                // "/Main.xaml?secondary=x=3" gives 3. Fewer pieces or a non-number fall back to 0,
                // the flip style.
                if (tileUriParts.Length > 2)
                {
                    if (!Int32.TryParse(tileUriParts[2], out tileStyle))
                        tileStyle = 0;
                }
                else
                {
                    tileStyle = 0;
                }

                // The style number picks the icon pair, so every value the URI can carry needs an
                // IconicTileSmallN.png and IconicTileMediumN.png in Assets/Icons.
                var tileSmallImageUri = "/Assets/Icons/IconicTileSmall" + tileStyle + ".png";
                var tileMediumImageUri = "/Assets/Icons/IconicTileMedium" + tileStyle + ".png";

                Battery myBattery = Battery.GetDefault();

                // Second create the Tile object that we want to update later, to push updated content
                ShellTileData newTileData = null;

                // Prepare Standard Tiles
                var flipTileData = new FlipTileData();
                flipTileData.Count = myBattery.RemainingChargePercent;

                flipTileData.SmallBackgroundImage = new Uri(tileSmallImageUri, UriKind.Relative);
                flipTileData.BackgroundImage = new Uri(tileMediumImageUri, UriKind.Relative);
                flipTileData.BackContent = string.Empty;
                flipTileData.BackBackgroundImage = null;
                flipTileData.BackTitle = string.Empty;
                flipTileData.WideBackBackgroundImage = null;
                flipTileData.WideBackContent = string.Empty;

                flipTileData.Title = "Flashlight";

                // Prepare Iconic Tiles
                var iconicTileData = new IconicTileData();
                iconicTileData.Title = "Flashlight";
                iconicTileData.Count = myBattery.RemainingChargePercent;
                iconicTileData.SmallIconImage = new Uri(tileSmallImageUri, UriKind.Relative);
                iconicTileData.IconImage = new Uri(tileMediumImageUri, UriKind.Relative);
                // Alpha 0 makes the background fully transparent.
                iconicTileData.BackgroundColor = new Color() {A = 0, R = 0, G = 0, B = 0};
                iconicTileData.WideContent1 = "";
                iconicTileData.WideContent2 = "";
                iconicTileData.WideContent3 = "";

                // Only 0 to 7 pick a tile style. Any other number leaves newTileData null, and the
                // Update call below receives null for that tile.
                switch (tileStyle)
                {
                    // only update the image
                    case 0:
                    case 1:
                        {
                            // Update Flip Tiles
                            newTileData = flipTileData;
                            break;
                        }

                    // only update the image and count (number)
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                        {
                            // Update Iconic Tiles
                            newTileData = iconicTileData;
                            break;
                        }
                }

                // Third and finallt update the tile
                secondaryTile.Update(newTileData);
            }
            catch (Exception ex)
            {
            }
        }

        public static void ResetAppTile()
        {
            try
            {
                // Unlike UpdateAppTile, resetting does not check that the background task is
                // registered, so it works after the task has been removed.
                var primaryTile = ShellTile.ActiveTiles.First();

                //
                // Update the tile to show 0 flashlights.
                var tileData = new FlipTileData();
                // A count of 0 hides the badge rather than showing a zero.
                tileData.Count = 0;
                tileData.SmallBackgroundImage = new Uri("/Assets/Icons/IconicTileSmall0.png", UriKind.Relative);
                tileData.BackgroundImage = new Uri("/Assets/Icons/IconicTileMedium0.png", UriKind.Relative);
                tileData.BackContent = string.Empty;
                tileData.BackBackgroundImage = null;
                tileData.BackTitle = string.Empty;
                tileData.WideBackBackgroundImage = null;
                tileData.WideBackContent = string.Empty;

                tileData.Title = "Flashlight";
                // Push the clear data
                primaryTile.Update(tileData);

                // Update the secondary tile
                ResetSecondaryAppTile();
            }
            catch (Exception ex)
            {
            }
        }

        public static void ResetSecondaryAppTile()
        {
            try
            {
                var secondaryTile = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains("secondary"));

                if (secondaryTile == null)
                {
                    return;
                }

                // First parse the image for both tile count and iconic tile count. Must account for these values and parse the images accordingly.
                string[] tileUriParts = secondaryTile.NavigationUri.OriginalString.Split('=');

                // Parse for the tile style
                var tileStyle = 0;
                // Same URI parsing as in UpdateSecondaryAppTile; both must stay in step so reset
                // picks the same style and icons as update.
                if (tileUriParts.Length > 2)
                {
                    if (!Int32.TryParse(tileUriParts[2], out tileStyle))
                        tileStyle = 0;
                }
                else
                {
                    tileStyle = 0;
                }

                var tileSmallImageUri = "/Assets/Icons/IconicTileSmall" + tileStyle + ".png";
                var tileMediumImageUri = "/Assets/Icons/IconicTileMedium" + tileStyle + ".png";

                // Second create the Tile object that we want to update later, to push updated content
                ShellTileData newTileData = null;

                // Prepare Standard Tiles
                var flipTileData = new FlipTileData();
                flipTileData.Count = 0;

                flipTileData.SmallBackgroundImage = new Uri(tileSmallImageUri, UriKind.Relative);
                flipTileData.BackgroundImage = new Uri(tileMediumImageUri, UriKind.Relative);
                flipTileData.BackContent = string.Empty;
                flipTileData.BackBackgroundImage = null;
                flipTileData.BackTitle = string.Empty;
                flipTileData.WideBackBackgroundImage = null;
                flipTileData.WideBackContent = string.Empty;

                flipTileData.Title = "Flashlight";

                // Prepare Iconic Tiles
                var iconicTileData = new IconicTileData();
                iconicTileData.Title = "Flashlight";
                iconicTileData.Count = 0;
                iconicTileData.SmallIconImage = new Uri(tileSmallImageUri, UriKind.Relative);
                iconicTileData.IconImage = new Uri(tileMediumImageUri, UriKind.Relative);
                iconicTileData.BackgroundColor = new Color() {A = 0, R = 0, G = 0, B = 0};
                iconicTileData.WideContent1 = "";
                iconicTileData.WideContent2 = "";
                iconicTileData.WideContent3 = "";

                switch (tileStyle)
                {
                    // only update the image
                    case 0:
                    case 1:
                        {
                            // Update Flip Tiles
                            newTileData = flipTileData;
                            break;
                        }

                    // only update the image and count (number)
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                        {
                            // Update Iconic Tiles
                            newTileData = iconicTileData;
                            break;
                        }
                }

                // Third and finally update the tile
                secondaryTile.Update(newTileData);
            }
            catch (Exception ex)
            {
            }
        }
    }
}
