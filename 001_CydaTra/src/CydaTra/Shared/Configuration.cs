/*
 * Fills the process-wide NORSANEX.Config singleton at startup for an app, agent or command-line
 * process: language, folders, app identity, settings-backed options and the Helpers.iTunes
 * version. It also registers the directory-size and image-resize callbacks and loads emojis from
 * the toolkit resource folder. It subscribes to appearance changes so the dark-mode flag follows
 * the system. Later steps read folders set earlier, such as the .NET temp folder and the emoji
 * paths, so the order of assignments matters.
 */
using System;
using System.Globalization;
using System.Windows;
using BetterDP;

namespace CydaTra.Shared
{
    public static class Configuration
    {
        public enum Type
        {
            App,
            Agent,
            CLI
        }

        /// <summary>
        /// Sets the interface language, folders and app settings in NORSANEX.Config for this process
        /// type. The three types differ only in the agent flag, the temp folder name, and the CLI
        /// skipping the resource folders.
        /// </summary>
        public static void SetConfigurationForType(Configuration.Type type)
        {
            // An empty saved language falls back to the two-letter UI culture code, for example
            // "fr" for fr-CA.
            string lang = Properties.Settings.Default.interfaceLanguage;
            if (lang == "") {
                lang = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            }
            ViewKit.Bundle.Main.PreferredLanguage = lang;
            
            // Date formatting uses the full current culture name, for example "en-GB", apart from
            // the interface language.
            string langForDateTime = CultureInfo.CurrentCulture.Name;
            // With no entry assembly the location falls back to an empty string before taking its
            // directory.
            string appPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly()?.Location ?? "") ?? "";
            string appSupportPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "cydaTra");

            NORSANEX.NORSANEXToolKit.setDirectorySizeCallBack(directorySizeDelegate);
            // The config file path is only passed on when the file exists.
            if (System.IO.File.Exists(Helpers.iTunes.ConfigFile())) {
                NORSANEX.Config.Instance.iTunesConfFile(Helpers.iTunes.ConfigFile());
            }
            NORSANEX.Config.Instance.isAgent(type == Configuration.Type.Agent);
            NORSANEX.Config.Instance.lang(lang);
            NORSANEX.Config.Instance.langForDateTime(langForDateTime);
            NORSANEX.Config.Instance.cacheFolder(System.IO.Path.Combine(appSupportPath, "Caches"));
            // Each process type gets its own temp folder under the same app support folder,
            // keeping the three types' temp files apart.
            switch (type) {
                case Type.Agent: NORSANEX.Config.Instance.tempFolder(System.IO.Path.Combine(appSupportPath, "Temp.mini")); break;
                case Type.CLI: NORSANEX.Config.Instance.tempFolder(System.IO.Path.Combine(appSupportPath, "Temp.cli")); break;
                case Type.App: NORSANEX.Config.Instance.tempFolder(System.IO.Path.Combine(appSupportPath, "Temp")); break;
            }

            // We replace TMP and TEMP with our tempFolder in this process and in all child processes.
            try {
                // Reads the tempFolder set above, so it must follow that switch. TMP and TEMP are
                // replaced only when the DotNet subfolder exists, and any failure leaves them
                // unchanged.
                string dotNetTempPath = System.IO.Path.Combine(NORSANEX.Config.Instance.tempFolder(), "DotNet");
                System.IO.Directory.CreateDirectory(dotNetTempPath);
                if (System.IO.Directory.Exists(dotNetTempPath)) {
                    Environment.SetEnvironmentVariable("TMP", dotNetTempPath);
                    Environment.SetEnvironmentVariable("TEMP", dotNetTempPath);
                }
            }
            catch {/*ignore*/ }
            
            NORSANEX.Config.Instance.prefFolder(System.IO.Path.Combine(appSupportPath, "Prefs"));
            // The CLI, and installs without a Resources folder, don't set the resources and images
            // folders here, yet the emoji cache path below is built from imagesFolder().
            if (type != Type.CLI && System.IO.Directory.Exists(System.IO.Path.Combine(appPath, "Resources"))) {
                NORSANEX.Config.Instance.resourcesFolder(System.IO.Path.Combine(appPath, "Resources"));
                NORSANEX.Config.Instance.imagesFolder(System.IO.Path.Combine(appPath, "Resources"));
            }
            NORSANEX.Config.Instance.toolKitResourceFolder(System.IO.Path.Combine(appPath, @"Resources\NORSANEXToolKit"));
            NORSANEX.Config.Instance.appID("com.PrivaZa.cydaTra");
            NORSANEX.Config.Instance.appName("cydaTra");
            NORSANEX.Config.Instance.appVersion(NORSANEX.CSharp.Windows.Application.ApplicationVersionString());
            NORSANEX.Config.Instance.trackingID("UA-00000000-0");
            NORSANEX.Config.Instance.trackingEnabled(DevKit.AppCenter.AppCenter.Shared.TrackingMode == DevKit.AppCenter.AppCenter.TrackingOptions.Enabled);
            NORSANEX.Config.Instance.seriousMode(Properties.Settings.Default.seriousMode);
            NORSANEX.Config.Instance.disableSuccessfulNotifications(Properties.Settings.Default.disableSuccessfulNotifications);
            NORSANEX.Config.Instance.minComputerBatteryPercent(Properties.Settings.Default.minComputerBatteryPercent);
            NORSANEX.Config.Instance.maxSimultaneousOperations(Properties.Settings.Default.maxSimultaneousOperations);
            if (Helpers.iTunes.Instance.IsInstalled() && Helpers.iTunes.Instance.iTunesVersion() is Version version) {
                NORSANEX.Config.Instance.iTunesVersion(version.Major.ToString() + "." + version.Minor.ToString() + "." + version.Build.ToString());
            }
            else {
                NORSANEX.Config.Instance.iTunesVersion("n/a");
            }

            NORSANEX.NORSANEXToolKit.setResizeCallback(imageResizeDelegate);

            // The emoji paths read toolKitResourceFolder and imagesFolder, so this step comes
            // after both are configured.
            NORSANEX.EmojiHelper emojiHelper = new NORSANEX.EmojiHelper();
            emojiHelper.setEmojisFilePath(System.IO.Path.Combine(NORSANEX.Config.Instance.toolKitResourceFolder(), "emojis.txt"));
            emojiHelper.setEmojisCachePath(System.IO.Path.Combine(NORSANEX.Config.Instance.imagesFolder(), "emojis"));
            emojiHelper.loadEmojis();
            
            // Subscribes for later changes, then applies the current appearance once.
            ViewKit.Appearance.Shared.CurrentVisualAppearanceChanged += UpdateAppearance;
            UpdateAppearance();
        }

        private static void UpdateAppearance()
        {
            // Only the DarkAqua appearance counts as dark; any other value sets false.
            NORSANEX.Config.Instance.darkModeEnabled(ViewKit.Appearance.Shared.CurrentVisualAppearance == ViewKit.VisualAppearance.DarkAqua);
        }
        
        /// <summary>
        /// The callbacks are held in static readonly fields, so the same delegate instances stay
        /// referenced for the whole process.
        /// </summary>
        static readonly NORSANEX.DirectorySizeDelegate directorySizeDelegate = NORSANEX.Helpers.FS.GetDirectorySize;
        static readonly NORSANEX.ImageResizeDelegate imageResizeDelegate = NORSANEX.ImageHelper.GenerateThumbnail;
    }
}
