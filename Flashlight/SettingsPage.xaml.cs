/*
 * Lets the user change the app's stored options: each check box starts from its AppSettings field,
 * and its Click handler copies the new state back. Only the live-tile box acts at once, adding the
 * named periodic task and updating the tile when turned on, or removing that task and resetting
 * the tile when turned off. StartBackgroundTask is public and static, so it runs without a page
 * instance.
 */
using Microsoft.Phone.Controls;
using Microsoft.Phone.Scheduler;
using ScheduledTaskAgentWp8;
using System;
using System.Windows;

namespace Flashlight
{
    public partial class SettingsPage : PhoneApplicationPage
    {
        /// <summary>
        /// Each check box shows its field of AppSettings; a click writes the field, and the App
        /// saves the settings on deactivation and closing.
        /// </summary>
        public SettingsPage()
        {
            InitializeComponent();

            // Each box starts at the stored value; a click flips IsChecked before Click fires, so
            // the handlers below read the new state directly.
            CheckBoxEnableLiveTiles.IsChecked = AppSettings.EnableLiveTiles;
            CheckBoxRunUnderLockscreen.IsChecked = AppSettings.RunUnderLockscreen;
            CheckBoxAutoStartFlash.IsChecked = AppSettings.AutoStartFlash;
            CheckBoxDisableLockscreen.IsChecked = AppSettings.DisableLockscreen;
            CheckBoxRememberTapAndHoldSetting.IsChecked = AppSettings.RememberTapAndHoldSetting;
            CheckBoxStrobeDomainFrequency.IsChecked = AppSettings.StrobeDomainFrequency;
        }

        /// <summary>
        /// Registers the periodic task that keeps the live tiles' battery count, replacing one
        /// already there. The user is told only when asked for, if the phone refuses it.
        /// </summary>
        public static void StartBackgroundTask(bool showMessage)
        {
            // The same name, MainPage.BackgroundTaskName, is used to find, remove and add, so at
            // most one task of that name stays registered.
            PeriodicTask periodicTask = new PeriodicTask(MainPage.BackgroundTaskName);
            periodicTask.Description = "Shows the battery level on the Flashlight tiles.";

            // Add throws when a task of that name is already scheduled, so an earlier one is
            // removed first and the new object replaces it.
            if (ScheduledActionService.Find(MainPage.BackgroundTaskName) != null)
                ScheduledActionService.Remove(MainPage.BackgroundTaskName);

            try
            {
                ScheduledActionService.Add(periodicTask);
            }
            catch (InvalidOperationException ex)
            {
                // With showMessage false a refusal passes silently, and no task stays registered,
                // because any old one was already removed above.
                if (showMessage)
                    MessageBox.Show("The live tiles can't be kept up to date: " + ex.Message);
            }
        }

        private void CheckBoxEnableLiveTiles_Click(object sender, RoutedEventArgs e)
        {
            AppSettings.EnableLiveTiles = CheckBoxEnableLiveTiles.IsChecked.Value;
            // The setting is written before the task is started, so it stays on even when the
            // phone refuses the task.
            if (AppSettings.EnableLiveTiles)
            {
                StartBackgroundTask(true);
                ScheduledAgent.UpdateAppTile();
            }
            else
            {
                // Remove is reached only when Find returns a task, so turning the option off with
                // no task registered still resets the tile.
                if (ScheduledActionService.Find(MainPage.BackgroundTaskName) != null)
                    ScheduledActionService.Remove(MainPage.BackgroundTaskName);
                ScheduledAgent.ResetAppTile();
            }
        }

        private void CheckBoxRunUnderLockscreen_Click(object sender, RoutedEventArgs e)
        {
            AppSettings.RunUnderLockscreen = CheckBoxRunUnderLockscreen.IsChecked.Value;
        }

        private void CheckBoxAutoStartFlash_Click(object sender, RoutedEventArgs e)
        {
            AppSettings.AutoStartFlash = CheckBoxAutoStartFlash.IsChecked.Value;
        }

        private void CheckBoxDisableLockscreen_Click(object sender, RoutedEventArgs e)
        {
            AppSettings.DisableLockscreen = CheckBoxDisableLockscreen.IsChecked.Value;
        }

        private void CheckBoxRememberTapAndHoldSetting_Click(object sender, RoutedEventArgs e)
        {
            AppSettings.RememberTapAndHoldSetting = CheckBoxRememberTapAndHoldSetting.IsChecked.Value;
        }

        private void CheckBoxStrobeDomainFrequency_Click(object sender, RoutedEventArgs e)
        {
            AppSettings.StrobeDomainFrequency = CheckBoxStrobeDomainFrequency.IsChecked.Value;
        }

        private void ButtonIcons_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/IconsPage.xaml", UriKind.RelativeOrAbsolute));
        }
    }
}
