/*
 * Tests the store page, the about page and the application bar through the phone host. Each test
 * sets up a catalogue, a listing error or granted licenses with PhoneHost, launches, clicks
 * controls, and then reads named controls or the Shown record of tasks and message boxes. Task
 * checks split Shown into lines, so the click order fixes which line each task must appear on.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using PhoneStandIn;
using Windows.ApplicationModel.Store;
using Xunit;

namespace Flashlight.Tests
{
    public class StoreAndTasksTests : PhoneTest
    {
        /// <summary>
        /// Expected start of the feedback task line; it is compared with StartsWith, so the body is
        /// not checked.
        /// </summary>
        const string Feedback = "EmailComposeTask: To=feedback@mail.example; Subject=Flashlight - Feedback (Version: 1.0.0.0); Body=";

        /// <summary>
        /// Name and description are built from the id, so "light" gives "light name" and "light
        /// text", which the row assertions expect.
        /// </summary>
        static ProductListing Product(string id) =>
            new ProductListing { ProductId = id, Name = id + " name", Description = id + " text", FormattedPrice = "$0.99", ImageUri = new Uri("/Assets/" + id + ".png", UriKind.Relative) };

        /// <summary>
        /// Evaluated on every access, so reads made after a click query the list box again.
        /// </summary>
        static ProductsControl[] Rows => Named<ListBox>("StoreProductsListBox").Items.Cast<ProductsControl>().ToArray();

        static string Field(ProductsControl row, string name) => ((TextBlock)row.FindName(name)).Text;

        static Button BuyButton(ProductsControl row) => (Button)row.FindName("BuyButton");

        /// <summary>
        /// The third application bar button opens the store; the other buttons and menu items are
        /// used by the later tests.
        /// </summary>
        static void OpenStore() => PhoneHost.Click(((MainPage)PhoneHost.Page).ApplicationBar.Buttons[2]);

        [Fact]
        public void StoreListsTheCatalogueAndAnUnpaidPurchaseChangesNothing()
        {
            // A null error with two products; only "owned" is licensed, before launch, so it
            // already shows as owned when the store first loads.
            PhoneHost.SetStore(null, Product("light"), Product("owned"));
            PhoneHost.GrantLicense("owned");
            Launch();
            OpenStore();

            var rows = Rows;
            Assert.Equal(new[] { "light name", "light text", "Price: $0.99", "" },
                new[] { "ProductName", "ProductDescription", "ProductPrice", "CurrentOwenership" }.Select(f => Field(rows[0], f)));
            Assert.True(BuyButton(rows[0]).IsEnabled);
            Assert.Equal("You own this item", Field(rows[1], "CurrentOwenership"));
            Assert.False(BuyButton(rows[1]).IsEnabled);
            Assert.Equal(Visibility.Collapsed, Named<TextBlock>("TextBoxStoreErrorDetails").Visibility);

            // Buying the unlicensed item changes nothing, and the owned item's disabled button is
            // clicked as well; neither click may show a message box.
            PhoneHost.Click(BuyButton(rows[0]));
            PhoneHost.Click(BuyButton(rows[1]));
            Assert.True(BuyButton(rows[0]).IsEnabled);
            Assert.Equal("", Field(rows[0], "CurrentOwenership"));
            Assert.DoesNotContain("MessageBox", Shown.ToString());
        }

        [Fact]
        public void PurchaseWithAGrantedLicenseOwnsTheItemAndThanks()
        {
            PhoneHost.SetStore(null, Product("light"));
            Launch();
            OpenStore();
            // The license is granted after the store has loaded, so the ownership checked below
            // has to come from the purchase click.
            PhoneHost.GrantLicense("light");
            PhoneHost.Click(BuyButton(Rows[0]));

            Assert.False(BuyButton(Rows[0]).IsEnabled);
            Assert.Equal("You own this item", Field(Rows[0], "CurrentOwenership"));
            Assert.Contains("MessageBox: Thanks: Thank you for buying \"light name\".", Shown.ToString());
        }

        [Fact]
        public void FailedListingOffersTryAgainWhichLoads()
        {
            // A non-null first argument makes the listing fail; the page shows this text and then
            // its own line beneath it.
            PhoneHost.SetStore("The store can't be reached.");
            Launch();
            OpenStore();
            Assert.Equal("The store can't be reached.\nThe store's items could not be loaded.", Text("TextBoxStoreErrorDetails"));
            Assert.Equal(Visibility.Visible, Named<Button>("ButtonTryAgain").Visibility);

            // The store is set up again before Try again, which must reload the rows and hide both
            // the error text and the button.
            PhoneHost.SetStore(null, Product("light"));
            PhoneHost.Click(Named<Button>("ButtonTryAgain"));
            Assert.Equal("light name", Field(Rows.Single(), "ProductName"));
            Assert.Equal(Visibility.Collapsed, Named<Button>("ButtonTryAgain").Visibility);
            Assert.Equal(Visibility.Collapsed, Named<TextBlock>("TextBoxStoreErrorDetails").Visibility);
        }

        [Fact]
        public void SelectedIndexOpensMoreAppsAndAnEmptyListingKeepsLoading()
        {
            Launch();
            // SelectedIndex=1 selects the second pivot item; SetStore is not called in this test,
            // and the status text is expected to stay at Loading....
            PhoneHost.Frame.Navigate(new Uri("/WindowsStore.xaml?SelectedIndex=1", UriKind.Relative));
            Assert.Equal(1, Named<Pivot>("PivotMain").SelectedIndex);
            Assert.Equal("Loading...", Text("TextBoxStoreErrorDetails"));
            ClickLabelled<Button>("my other apps");
            Assert.Contains("MarketplaceSearchTask: SearchTerms=Alex Marlowe", Shown.ToString());
        }

        [Fact]
        public void AboutShowsTheVersionAndItsLinksShowTheTasks()
        {
            var page = Launch();
            PhoneHost.Click(page.ApplicationBar.MenuItems[2]);
            Assert.Equal("Version: 1.0.0.0", Text("TextBlockVersion"));
            foreach (var link in new[] { "email feedback", "other apps", "rate this app" })
                ClickLabelled<HyperlinkButton>(link);

            // The feedback line is checked untrimmed with StartsWith, and the other lines after
            // Trim.
            var lines = Shown.ToString().Split('\n');
            Assert.StartsWith(Feedback, lines[0]);
            Assert.Equal("MarketplaceSearchTask: SearchTerms=Alex Marlowe", lines[1].Trim());
            Assert.Equal("MarketplaceReviewTask", lines[2].Trim());
        }

        [Fact]
        public void AppBarShowsReviewSearchAndFeedback()
        {
            var page = Launch();
            PhoneHost.Click(page.ApplicationBar.Buttons[1]);
            PhoneHost.Click(page.ApplicationBar.MenuItems[0]);
            PhoneHost.Click(page.ApplicationBar.MenuItems[1]);

            var lines = Shown.ToString().Split('\n');
            Assert.Equal("MarketplaceReviewTask", lines[0].Trim());
            Assert.Equal("MarketplaceSearchTask: SearchTerms=Alex Marlowe", lines[1].Trim());
            Assert.StartsWith(Feedback, lines[2]);
        }
    }
}
