/*
 * The About page shows the running assembly's version beside a localized label, and three link
 * buttons hand off to feedback email, the developer's other store listings and the store review
 * screen.
 */
using Microsoft.Phone.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;
using Microsoft.Phone.Shell;
using Flashlight.Resources;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Phone.Tasks;

namespace Flashlight
{
    public partial class AboutPage : PhoneApplicationPage
    {
        public AboutPage()
        {
            this.InitializeComponent();
            try
            {
                // If building the text throws, the exception is ignored and the TextBlock keeps
                // whatever text the XAML gave it.
                this.TextBlockVersion.Text = AppResources.AboutVersionText + ": " + GetVersion();
            }
            catch (Exception ex)
            {
            }
        }

        public static string GetVersion()
        {
            Match version_match = Regex.Match(Assembly.GetExecutingAssembly().FullName, @"Version=(?<version>[\d\.]*)");
            return version_match.Groups["version"].Value;
        }

        private void HyperlinkButtonEmailFeedback_Click(object sender, RoutedEventArgs e)
        {
            MainPage.EmailFeedback();
        }

        private void HyperlinkButtonShowOtherApps_Click(object sender, RoutedEventArgs e)
        {
            WindowsStore.ShowMyOtherApps();
        }

        private void HyperlinkButtonRateApp_Click(object sender, RoutedEventArgs e)
        {
            // The review task opens the store's rating page for this app.
            MarketplaceReviewTask marketplaceReviewTask = new MarketplaceReviewTask();
            marketplaceReviewTask.Show();
        }
    }
}
