/*
 * The seven user options are held in static fields and mirrored to the application's isolated
 * storage settings under keys that match the field names. SaveSettings writes every field and then
 * calls Save. LoadSettings reads each key back and falls back to the same defaults as the field
 * initializers. Both methods first bind the shared settings object, which the two helper methods
 * need to be set before they are called.
 */
using System;
using System.IO.IsolatedStorage;
using System.Linq;

namespace Flashlight
{
    public static class AppSettings
    {
        public static bool EnableLiveTiles = true;
        public static bool RunUnderLockscreen = true;
        public static bool AutoStartFlash = true;
        public static bool DisableLockscreen = true;

        public static bool RememberTapAndHoldSetting = false;
        public static bool TapAndHoldSetting = false;
        public static bool StrobeDomainFrequency = false;

        /// <summary>
        /// This field stays null until the first SaveSettings or LoadSettings call assigns it the
        /// application settings store.
        /// </summary>
        public static IsolatedStorageSettings isolatedStorageSettings;

        public static void SaveSettings()
        {
            try
            {
                if (isolatedStorageSettings == null)
                {
                    isolatedStorageSettings = IsolatedStorageSettings.ApplicationSettings;
                }

                AddOrUpdateValue("EnableLiveTiles", EnableLiveTiles);
                AddOrUpdateValue("RunUnderLockscreen", RunUnderLockscreen);
                AddOrUpdateValue("AutoStartFlash", AutoStartFlash);
                AddOrUpdateValue("DisableLockscreen", DisableLockscreen);
                AddOrUpdateValue("RememberTapAndHoldSetting", RememberTapAndHoldSetting);
                AddOrUpdateValue("TapAndHoldSetting", TapAndHoldSetting);
                AddOrUpdateValue("StrobeDomainFrequency", StrobeDomainFrequency);
                
                // The values written above are persisted only by this call. Any exception from the
                // writes or from Save is swallowed.
                isolatedStorageSettings.Save();
            }
            catch (Exception ex)
            {

            }
        }

        public static void LoadSettings()
        {
            try
            {
                if (isolatedStorageSettings == null)
                {
                    isolatedStorageSettings = IsolatedStorageSettings.ApplicationSettings;
                }

                // Fields are read in this order. If a cast throws partway through, the fields
                // before it are updated, and those after it keep their current values.
                EnableLiveTiles = GetValueOrDefault<bool>("EnableLiveTiles", true);
                RunUnderLockscreen = GetValueOrDefault<bool>("RunUnderLockscreen", true);
                AutoStartFlash = GetValueOrDefault<bool>("AutoStartFlash", true);
                DisableLockscreen = GetValueOrDefault<bool>("DisableLockscreen", true);
                RememberTapAndHoldSetting = GetValueOrDefault<bool>("RememberTapAndHoldSetting", false);
                TapAndHoldSetting = GetValueOrDefault<bool>("TapAndHoldSetting", false);
                StrobeDomainFrequency = GetValueOrDefault<bool>("StrobeDomainFrequency", false);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// This needs isolatedStorageSettings to be assigned first; calling it before Save or Load
        /// would throw a NullReferenceException.
        /// </summary>
        public static void AddOrUpdateValue(string Key, Object value)
        {
            if (isolatedStorageSettings.Contains(Key))
            {
                isolatedStorageSettings[Key] = value;
            }
            else
            {
                isolatedStorageSettings.Add(Key, value);
            }
        }

        public static T GetValueOrDefault<T>(string Key, T defaultValue)
        {
            T value;
            if (isolatedStorageSettings.Contains(Key))
            {
                // The cast unboxes the stored object, so a value stored under another type throws
                // InvalidCastException, which LoadSettings catches.
                value = (T)isolatedStorageSettings[Key];
            }
            else
            {
                value = defaultValue;
            }
            return value;
        }

    }
}
