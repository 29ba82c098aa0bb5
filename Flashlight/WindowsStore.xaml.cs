/*
 * Shows the app's in-app products from the store, lets the user buy the ones not yet owned, and
 * offers a marketplace search for other apps. When the page loads, or the retry button is pressed,
 * LoadProductListing fetches the listing, builds one ProductsControl per product and wires unowned
 * ones to BuyButton_Click. That handler takes the product ID from the button's Tag and passes it
 * to PurchaseItem, which awaits the store purchase dialog and then calls DoFulfillment to re-check
 * licenses for every listed control. Errors at each stage are written to the shared
 * TextBoxStoreErrorDetails box. A query string value can preselect a pivot tab on navigation.
 */
using System;
using System.Collections.Generic;
using Windows.ApplicationModel.Store;
using Microsoft.Phone.Tasks;
using Microsoft.Phone.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Flashlight.Resources;

namespace Flashlight
{
    public partial class WindowsStore : PhoneApplicationPage
    {
        public WindowsStore()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Static so it can be called without this page; any exception from creating or showing the
        /// search task is swallowed, so a failure to open the marketplace is silent.
        /// </summary>
        public static void ShowMyOtherApps()
        {
            try
            {
                var task = new MarketplaceSearchTask();
                task.SearchTerms = "Alex Marlowe";
                task.Show();
            }
            catch { }
        }

        private void PhoneApplicationPage_Loaded_1(object sender, RoutedEventArgs e)
        {
            LoadProductListing();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // The pivot index changes only when SelectedIndex is present and parses as an integer
            // other than -1; for example "SelectedIndex=1" selects the second tab, while "abc" or
            // "-1" leaves the current tab.
            if (NavigationContext.QueryString.ContainsKey("SelectedIndex"))
            {
                int selectedIndex = -1;
                if (Int32.TryParse(NavigationContext.QueryString["SelectedIndex"], out selectedIndex))
                {
                    if (selectedIndex != -1)
                    {
                        PivotMain.SelectedIndex = selectedIndex;
                    }
                }
            }
        }

        private void ButtonTryAgain_Click_1(object sender, RoutedEventArgs e)
        {
            LoadProductListing();
        }

        /// <summary>
        /// Declared async void so event handlers can call it; exceptions from the awaited store
        /// call reach the catch below rather than the caller.
        /// </summary>
        async private void LoadProductListing()
        {
            try
            {
                #region Get the list of products and put them into the GUI

                // Show a loading message and hide the retry button while the request runs; the
                // catch block reverses both.
                TextBoxStoreErrorDetails.Text = AppResources.StoreLoading +  "...";
                TextBoxStoreErrorDetails.Visibility = System.Windows.Visibility.Visible;
                ButtonTryAgain.Visibility = System.Windows.Visibility.Collapsed;

                //Load the listing information.
                ListingInformation listingInformation = await CurrentApp.LoadListingInformationAsync();

                foreach (var p in listingInformation.ProductListings.Keys)
                {
                    //Check if the item was already purchased
                    bool itemAlreadyPurchased = false;
                    ProductLicense productLicense;
                    // A product counts as purchased when the license dictionary has an entry for
                    // its ID.
                    if (CurrentApp.LicenseInformation.ProductLicenses.TryGetValue(p, out productLicense))
                        itemAlreadyPurchased = true;

                    ProductsControl prod = new ProductsControl();

                    //add the product information to control
                    System.Windows.Media.Imaging.BitmapImage _image = new System.Windows.Media.Imaging.BitmapImage();
                    _image.UriSource = listingInformation.ProductListings[p].ImageUri;
                    prod.ProductImage.Source = _image;
                    prod.ProductName.Text = listingInformation.ProductListings[p].Name;
                    prod.ProductDescription.Text = listingInformation.ProductListings[p].Description;
                    prod.ProductPrice.Text = AppResources.StorePrice + ": " + listingInformation.ProductListings[p].FormattedPrice;

                    //Set the BuyButton.Tag to the productID. We will use that tag later
                    // when we actually try an purchase that item
                    prod.BuyButton.Tag = p;

                    if (itemAlreadyPurchased)
                    {
                        prod.BuyButton.IsEnabled = false;
                        prod.CurrentOwenership.Text = AppResources.StoreOwnItem;
                    }
                    else
                    {
                        prod.BuyButton.IsEnabled = true;
                        // Only unowned products get a click handler; owned ones keep a disabled
                        // button with no handler.
                        prod.BuyButton.Click += new RoutedEventHandler(BuyButton_Click);
                        prod.CurrentOwenership.Text = "";
                    }

                    //add the item to the store
                    StoreProductsListBox.Items.Add(prod);
                    // Cleared inside the loop, so the loading message disappears only once a
                    // product has been added; with an empty listing it stays visible.
                    TextBoxStoreErrorDetails.Text = "";
                    TextBoxStoreErrorDetails.Visibility = System.Windows.Visibility.Collapsed;
                }

                #endregion Get the list of products and put them into the GUI

                // Reached only when every product was added without an exception.
                TextBlockTokenOfAppreciation.Visibility = System.Windows.Visibility.Visible;
            }
            catch (Exception x)
            {
                TextBoxStoreErrorDetails.Text = x.Message + "\n" + AppResources.StoreErrorGettingItems;
                TextBoxStoreErrorDetails.Visibility = System.Windows.Visibility.Visible;
                ButtonTryAgain.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void BuyButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btn = (Button)sender;
                // The Tag holds the product ID set during loading; a sender that is not a Button,
                // or has no Tag, throws and lands in the catch. PurchaseItem is async void, so its
                // own failures are handled there, not here.
                string productID = btn.Tag.ToString();
                PurchaseItem(productID);
            }
            catch (Exception)
            {
                TextBoxStoreErrorDetails.Text = AppResources.StorePleaseTryAgain;
                TextBoxStoreErrorDetails.Visibility = System.Windows.Visibility.Visible;
            }
        }

        async private void PurchaseItem(string productId)
        {
            try
            {
                //First, confirm that the customer really wants to buy the item
                var result = await CurrentApp.RequestProductPurchaseAsync(productId, false);

                // Runs after the purchase dialog returns, whatever its outcome; DoFulfillment
                // works out from the current license state what is now owned.
                DoFulfillment(productId);
            }
            catch (Exception)
            {
                TextBoxStoreErrorDetails.Text = AppResources.StorePleaseTryAgain;
                TextBoxStoreErrorDetails.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void DoFulfillment(string productId)
        {
            try
            {
                //// Get information about what the customer purchased.
                IReadOnlyDictionary<string, ProductLicense> licenses = CurrentApp.LicenseInformation.ProductLicenses;

                // Every listed control is compared with every license, so the work grows as
                // controls times licenses; each control whose product has an active license is
                // marked as owned.
                foreach (ProductsControl item in StoreProductsListBox.Items)
                {
                    foreach (ProductLicense l in licenses.Values)
                    {
                        if (item.BuyButton.Tag.ToString() == l.ProductId)
                        {
                            if (l.IsActive == true)
                            {
                                item.BuyButton.IsEnabled = false;
                                item.CurrentOwenership.Text = AppResources.StoreOwnItem;

                                // The thank-you box appears only for the product just requested,
                                // not for other owned products found during this refresh.
                                if (l.ProductId == productId)
                                    MessageBox.Show(AppResources.StoreThankYou + " \"" + item.ProductName.Text + "\".", AppResources.StoreThanks, MessageBoxButton.OK);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                TextBoxStoreErrorDetails.Text = AppResources.StorePleaseTryAgain;
                TextBoxStoreErrorDetails.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Opens the marketplace search for other apps.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            ShowMyOtherApps();
        }
    }
}
