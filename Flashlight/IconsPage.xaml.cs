/*
 * Lets the user pick one of eight tile designs and pins a single secondary Start tile that opens
 * MainPage.xaml with the chosen design in its URI. The shared iconSelectionIndex field links the
 * handlers. The Loaded handler reads the design back from an existing secondary tile's URI and
 * highlights it, and each tap handler changes the selection and moves the highlight frame. The pin
 * button's handler builds flip tile data and iconic tile data, keeps the one that matches the
 * design, deletes any existing secondary tile and creates the new one. Because Loaded sets the
 * field first, pinning without tapping re-pins the current design.
 */
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System;
using System.Windows;
using Flashlight.Resources;
using System.Windows.Input;
using System.Windows.Media;
using System.Linq;
using Windows.Phone.Devices.Power;

namespace Flashlight
{
    public partial class IconsPage : PhoneApplicationPage
    {
        public IconsPage()
        {
            // Creates the XAML elements, including Rectangle0 to Rectangle7 that the tap and
            // Loaded handlers change, so it has to run before anything touches them.
            InitializeComponent();

            // The button always shows "pin". Pinning replaces any existing tile instead of
            // toggling it.
            this.BuildLocalizedApplicationBar(true);
        }
        /// <summary>
        /// usePinIcon selects both the icon and the label, so the two always agree.
        /// </summary>
        private void BuildLocalizedApplicationBar(bool usePinIcon)
        {
            // The paths are relative to the app package. The pin image is the default, and the
            // unpin image replaces it only when usePinIcon is false.
            string pinOrUnpinIcon = "/Assets/AppBar/pin.png";
            if (!usePinIcon)
            {
                pinOrUnpinIcon = "/Assets/AppBar/unpin.png";
            }
            
            // Set the page's ApplicationBar to a new instance of ApplicationBar.
            ApplicationBar = new ApplicationBar();
            // The menu is enabled, but this method adds no menu items.
            ApplicationBar.IsMenuEnabled = true;

            // The relative URI has to match the package path built above, or the button shows no
            // image.
            ApplicationBarIconButton appBarButtonPin = new ApplicationBarIconButton(new Uri(pinOrUnpinIcon, UriKind.Relative));
            appBarButtonPin.Text = usePinIcon ? AppResources.AppBarPinText : AppResources.AppBarUnpinText;
            ApplicationBar.Buttons.Add(appBarButtonPin);
            // Each call assigns a new ApplicationBar. The buttons and handlers from an earlier
            // call go away with the old bar, so the handler is never attached twice to the same
            // button.
            appBarButtonPin.Click += new EventHandler(appBarButtonPin_Click);
        }

        /// <summary>
        /// Builds both kinds of tile data from the current selection, then keeps only the one that
        /// suits the design and swaps it in for any existing secondary tile.
        /// </summary>
        private void appBarButtonPin_Click(object sender, System.EventArgs e)
        {
            // Any exception from the battery, the tile lookup, the delete or the create is caught
            // and discarded, so the user sees no error. If the create throws after the delete, no
            // secondary tile is left.
            try
            {
                // File names are indexed by the selection. For example, index 3 gives
                // IconicTileSmall3.png and IconicTileMedium3.png under /Assets/Icons.
                string imgSmallUrl = "/Assets/Icons/IconicTileSmall" + iconSelectionIndex + ".png";
                string imgMediumUrl = "/Assets/Icons/IconicTileMedium" + iconSelectionIndex + ".png";
                // The battery is read once, so both tile kinds carry the same percentage. It is
                // read even when live tiles are off.
                Battery battery = Battery.GetDefault();

                // Finds an existing secondary tile by the substring in its URI. At most one is
                // replaced per pin.
                var pinnedTile = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains("secondary"));
                // Stays null unless the switch below picks a design.
                ShellTileData tileData = null;
                // Flip tile data is used for designs 0 and 1.
                var standardData = new FlipTileData();

                if (AppSettings.EnableLiveTiles)
                {
                    // With live tiles on, the badge count is the battery percentage at the moment
                    // of pinning, for example 0–100. A count of 0 hides the badge.
                    standardData.Count = battery.RemainingChargePercent;
                }
                else
                {
                    standardData.Count = 0;
                }
                standardData.SmallBackgroundImage = new Uri(imgSmallUrl, UriKind.Relative);
                standardData.BackgroundImage = new Uri(imgMediumUrl, UriKind.Relative);
                // The back and wide-back faces are all emptied, so no text or image is set for the
                // flip tile's reverse side.
                standardData.BackContent = string.Empty;
                standardData.BackBackgroundImage = null;
                standardData.BackTitle = string.Empty;
                // The title is a fixed literal and not a localized resource.
                standardData.Title = "Flashlight";
                standardData.WideBackBackgroundImage = null;
                standardData.WideBackContent = string.Empty;

                // Iconic tile data is used for designs 2 to 7. It shares the image URIs built
                // above.
                var iconicData = new IconicTileData();
                iconicData.Title = "Flashlight";
                if (AppSettings.EnableLiveTiles)
                {
                    // The count follows the same rule as the flip data, so the badge is the same
                    // whichever tile kind is chosen.
                    iconicData.Count = battery.RemainingChargePercent;
                }
                else
                {
                    iconicData.Count = 0;
                }
                iconicData.SmallIconImage = new Uri(imgSmallUrl, UriKind.Relative);
                iconicData.IconImage = new Uri(imgMediumUrl, UriKind.Relative);
                // Alpha 0 makes the background transparent, so the tile takes the theme accent
                // colour.
                iconicData.BackgroundColor = new Color() { A = 0x00, R = 0, G = 0, B = 0 };
                // All three wide text lines are blank, so the wide iconic layout shows only the
                // icon and the title.
                iconicData.WideContent1 = "";
                iconicData.WideContent2 = "";
                iconicData.WideContent3 = "";

                // Designs 0–1 use flip tiles and 2–7 use iconic tiles. Any other index leaves
                // tileData null, so nothing is deleted or created.
                switch (iconSelectionIndex)
                {
                    case 0:
                    case 1:
                        tileData = standardData;
                        break;
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                        tileData = iconicData;
                        break;
                }

                if (tileData != null)
                {
                    if (pinnedTile != null)
                    {
                        // The old tile is deleted before the new one is created, so only one
                        // secondary tile exists at a time.
                        pinnedTile.Delete();
                    }

                    // The design index goes last in the URI. The Loaded handler reads it back as
                    // the text after the second '='.
                    ShellTile.Create(new Uri("/MainPage.xaml?sourece=secondary&type=" + iconSelectionIndex, UriKind.Relative), tileData, false);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Defaults to design 0, which matches the fallback highlight in the Loaded handler. The
        /// Loaded handler sets it to the pinned tile's design, so pinning without tapping keeps it.
        /// </summary>
        private int iconSelectionIndex = 0;

        /// <summary>
        /// Each tap handler sets the index and shows only its own rectangle, keeping exactly one
        /// frame visible.
        /// </summary>
        private void ImageIcon0_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Tapping changes only the pending choice. No tile changes until the pin button is
            // clicked.
            iconSelectionIndex = 0;
            Rectangle0.Visibility = System.Windows.Visibility.Visible;
            Rectangle1.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle2.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle3.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle4.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle5.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle6.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle7.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Same pattern as ImageIcon0_Tap, for design 1.
        /// </summary>
        private void ImageIcon1_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            iconSelectionIndex = 1;
            Rectangle0.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle1.Visibility = System.Windows.Visibility.Visible;
            Rectangle2.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle3.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle4.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle5.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle6.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle7.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Design 2 is the first index the pin handler maps to iconic tile data.
        /// </summary>
        private void ImageIcon2_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            iconSelectionIndex = 2;
            Rectangle0.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle1.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle2.Visibility = System.Windows.Visibility.Visible;
            Rectangle3.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle4.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle5.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle6.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle7.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void ImageIcon3_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            iconSelectionIndex = 3;
            Rectangle0.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle1.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle2.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle3.Visibility = System.Windows.Visibility.Visible;
            Rectangle4.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle5.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle6.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle7.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void ImageIcon4_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            iconSelectionIndex = 4;
            Rectangle0.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle1.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle2.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle3.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle4.Visibility = System.Windows.Visibility.Visible;
            Rectangle5.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle6.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle7.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void ImageIcon5_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            iconSelectionIndex = 5;
            Rectangle0.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle1.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle2.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle3.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle4.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle5.Visibility = System.Windows.Visibility.Visible;
            Rectangle6.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle7.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void ImageIcon6_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            iconSelectionIndex = 6;
            Rectangle0.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle1.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle2.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle3.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle4.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle5.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle6.Visibility = System.Windows.Visibility.Visible;
            Rectangle7.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Design 7 is the highest index that both switches accept. A new design needs a rectangle,
        /// a handler here and a case in each switch, or pinning it silently does nothing.
        /// </summary>
        private void ImageIcon7_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            iconSelectionIndex = 7;
            Rectangle0.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle1.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle2.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle3.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle4.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle5.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle6.Visibility = System.Windows.Visibility.Collapsed;
            Rectangle7.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Highlights the design of the pinned tile. For example, a URI ending "&amp;type=5" splits
        /// on '=' into three parts, and the last part, "5", selects Rectangle5.
        /// </summary>
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Starts at 0, so no secondary tile, or a URI with fewer than three parts, leaves
                // design 0 highlighted.
                int secondaryTileIndex = 0;
                // Uses the same substring test as the pin handler, so both find the same tile when
                // more than one URI matches.
                var pinnedTile = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains("secondary"));
                if (pinnedTile != null)
                {
                    // OriginalString gives the URI text as it was passed when the tile was
                    // created.
                    string[] pinnedTileUriParts = pinnedTile.NavigationUri.OriginalString.Split('=');
                    // The index is read from the third part. Any text after a further '=' would
                    // land in a fourth part and be ignored.
                    if (pinnedTileUriParts.Length >= 3)
                    {
                        // Unparseable or out-of-range values fall back to design 0.
                        if (!Int32.TryParse(pinnedTileUriParts[2], out secondaryTileIndex))
                        {
                            // TryParse already writes 0 when it fails. This line keeps the
                            // fallback visible.
                            secondaryTileIndex = 0;
                        }
                    }
                }

                // Only the matched rectangle is made visible here. The others are not collapsed,
                // so their state comes from the page markup.
                switch (secondaryTileIndex)
                {
                    case 0:
                        Rectangle0.Visibility = System.Windows.Visibility.Visible;
                        break;
                    case 1:
                        Rectangle1.Visibility = System.Windows.Visibility.Visible;
                        break;
                    case 2:
                        Rectangle2.Visibility = System.Windows.Visibility.Visible;
                        break;
                    case 3:
                        Rectangle3.Visibility = System.Windows.Visibility.Visible;
                        break;
                    case 4:
                        Rectangle4.Visibility = System.Windows.Visibility.Visible;
                        break;
                    case 5:
                        Rectangle5.Visibility = System.Windows.Visibility.Visible;
                        break;
                    case 6:
                        Rectangle6.Visibility = System.Windows.Visibility.Visible;
                        break;
                    case 7:
                        Rectangle7.Visibility = System.Windows.Visibility.Visible;
                        break;
                    default:
                        // An out-of-range value such as 9 or -1 is reset to 0, so the stored
                        // selection matches the highlighted Rectangle0.
                        secondaryTileIndex = 0;
                        Rectangle0.Visibility = System.Windows.Visibility.Visible;
                        break;
                }

                // The highlighted design is the selection
                iconSelectionIndex = secondaryTileIndex;
            }
            catch (Exception ex)
            {

            }
        }
    }
}
