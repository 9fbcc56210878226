// Stand-in for the NORSANEX device toolkit: configuration, texts, analytics hook, trial figures and
// small helpers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace NORSANEX
{
    public delegate long DirectorySizeDelegate(string path);
    public delegate bool ImageResizeDelegate(string sourcePath, string destinationPath, int maxSize);

    public static class NORSANEXToolKit
    {
        // Items a trial copies per data set; the counting is the toolkit's (see Config.getDatasetRemainingItems).
        public const int TRIAL_MODE_MAX_PHOTOS_COPY = 50;
        public const int TRIAL_MODE_MAX_MESSAGES_COPY = 50;
        public const int TRIAL_MODE_MAX_WHATSAPP_COPY = 50;
        public const int TRIAL_MODE_MAX_MEDIA_COPY = 20;
        public const int TRIAL_MODE_MAX_BOOKS_COPY = 5;
        public const int TRIAL_MODE_MAX_VOICEMEMOS_COPY = 10;
        public const int TRIAL_MODE_MAX_CALENDARS_COPY = 50;
        public const int TRIAL_MODE_MAX_CONTACTS_COPY = 50;
        public const int TRIAL_MODE_MAX_SAFARI_COPY = 50;
        public const int TRIAL_MODE_MAX_NOTES_COPY = 50;
        public const int TRIAL_MODE_MAX_CALLHISTORY_COPY = 50;
        public const int TRIAL_MODE_MAX_VOICEMAIL_COPY = 10;
        public const int TRIAL_MODE_MAX_FILES_COPY = 20;
        public const int TRIAL_MODE_MAX_BACKUPFILES_COPY = 20;

        internal static DirectorySizeDelegate DirectorySize;
        internal static ImageResizeDelegate Resize;

        public static void setDirectorySizeCallBack(DirectorySizeDelegate callback) => DirectorySize = callback;

        public static void setResizeCallback(ImageResizeDelegate callback) => Resize = callback;

        public static bool IsLegacyOperationBridge(Operation operation) => operation.S.Bridge != null;

        /// <summary>
        /// 1000-based units, one decimal from kB up: 512 bytes, 1.5 kB, 64.2 GB.
        /// </summary>
        public static string bytesToHumanReadable(this ulong bytes)
        {
            string[] units = { "bytes", "kB", "MB", "GB", "TB", "PB" };
            double value = bytes;
            int unit = 0;
            while (value >= 1000 && unit < units.Length - 1)
            {
                value /= 1000;
                unit++;
            }
            return unit == 0 ? bytes + " " + units[0] : value.ToString("0.#", CultureInfo.CurrentCulture) + " " + units[unit];
        }
    }

    /// <summary>
    /// The toolkit's settings: each value the program sets is kept and read back.
    /// </summary>
    public class Config
    {
        public enum PhotoExportFormat { Original, JPEG, PNG, HEIC }

        public static Config Instance { get; } = new Config();

        readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        internal T Get<T>(string key, T fallback)
        {
            lock (Values)
            {
                return Values.TryGetValue(key, out var value) ? (T)value : fallback;
            }
        }

        void Set(string key, object value)
        {
            lock (Values)
            {
                Values[key] = value;
            }
        }

        public void displayAlliOSApps(bool value) => Set(nameof(displayAlliOSApps), value);
        public void dataExportDelimiter(string value) => Set(nameof(dataExportDelimiter), value);
        public void contactExportAsSingleVCard(bool value) => Set(nameof(contactExportAsSingleVCard), value);
        public void iTunesLibraryMatchingMode(int value) => Set(nameof(iTunesLibraryMatchingMode), value);
        public void photoExportFormat(PhotoExportFormat value) => Set(nameof(photoExportFormat), value);
        public void photoExportQuality(uint value) => Set(nameof(photoExportQuality), value);
        public void videoExportFormat(PhotoExportFormat value) => Set(nameof(videoExportFormat), value);
        public void videoExportQuality(uint value) => Set(nameof(videoExportQuality), value);
        public void seriousMode(bool value) => Set(nameof(seriousMode), value);
        public void maxSimultaneousOperations(long value) => Set(nameof(maxSimultaneousOperations), value);
        public void minComputerBatteryPercent(int value) => Set(nameof(minComputerBatteryPercent), value);
        public void disableSuccessfulNotifications(bool value) => Set(nameof(disableSuccessfulNotifications), value);
        public void clearCacheFolderOnQuit(bool value) => Set(nameof(clearCacheFolderOnQuit), value);
        public void forgetDevicesAndPairingRecordsOnQuit(bool value) => Set(nameof(forgetDevicesAndPairingRecordsOnQuit), value);
        public void iTunesConfFile(string value) => Set(nameof(iTunesConfFile), value);
        public void isAgent(bool value) => Set(nameof(isAgent), value);
        public void lang(string value) => Set(nameof(lang), value);
        public void langForDateTime(string value) => Set(nameof(langForDateTime), value);
        public void cacheFolder(string value) => Set(nameof(cacheFolder), value);
        public void prefFolder(string value) => Set(nameof(prefFolder), value);
        public void resourcesFolder(string value) => Set(nameof(resourcesFolder), value);
        public void appID(string value) => Set(nameof(appID), value);
        public void appName(string value) => Set(nameof(appName), value);
        public void appVersion(string value) => Set(nameof(appVersion), value);
        public void trackingID(string value) => Set(nameof(trackingID), value);
        public void trackingEnabled(bool value) => Set(nameof(trackingEnabled), value);
        public void iTunesVersion(string value) => Set(nameof(iTunesVersion), value);
        public void darkModeEnabled(bool value) => Set(nameof(darkModeEnabled), value);

        public void tempFolder(string value) => Set(nameof(tempFolder), value);
        public string tempFolder() => Get(nameof(tempFolder), Path.Combine(Path.GetTempPath(), "NORSANEX"));
        public void imagesFolder(string value) => Set(nameof(imagesFolder), value);
        public string imagesFolder() => Get(nameof(imagesFolder), Get(nameof(resourcesFolder), AppDomain.CurrentDomain.BaseDirectory));
        public void toolKitResourceFolder(string value) => Set(nameof(toolKitResourceFolder), value);
        public string toolKitResourceFolder() => Get(nameof(toolKitResourceFolder), AppDomain.CurrentDomain.BaseDirectory);
        public string defaultBackupRootPath() => BackupManager.defaultBackupRootPath();

        /// <summary>
        /// This installation's identifier, kept in the preferences folder once that is set.
        /// </summary>
        public string uuid()
        {
            lock (Values)
            {
                if (Values.TryGetValue(nameof(uuid), out var known))
                {
                    return (string)known;
                }
                var folder = Get<string>(nameof(prefFolder), null);
                var file = folder == null ? null : Path.Combine(folder, "uuid");
                string value = null;
                try
                {
                    if (file != null && File.Exists(file))
                    {
                        value = File.ReadAllText(file).Trim();
                    }
                    if (string.IsNullOrEmpty(value))
                    {
                        value = Guid.NewGuid().ToString().ToUpperInvariant();
                        if (file != null)
                        {
                            Directory.CreateDirectory(folder);
                            File.WriteAllText(file, value);
                        }
                    }
                }
                catch (IOException)
                {
                    value = value ?? Guid.NewGuid().ToString().ToUpperInvariant();
                }
                Values[nameof(uuid)] = value;
                return value;
            }
        }

        /// <summary>
        /// Trial mode: of the max items a data set may copy, those left. This stand-in has no
        /// licence and copies no data, so a trial keeps its whole quota and nothing is unlocked.
        /// </summary>
        public ulong getDatasetRemainingItems(string name, ulong max) => max;
    }

    public class AppCenter
    {
        static readonly AppCenter Shared = new AppCenter();

        Action<string, Dictionary<string, string>> Delegate;

        public static AppCenter shared() => Shared;

        public void SetDelegate(Action<string, Dictionary<string, string>> callback) => Delegate = callback;

        internal void Track(string name, Dictionary<string, string> properties)
        {
            if (Config.Instance.Get("trackingEnabled", true))
            {
                Delegate?.Invoke(name, properties);
            }
        }
    }

    /// <summary>
    /// The texts, read from the program's strings table (Resources/Localizable.strings, lines
    /// "key" = "value";). An unknown key gives back the key.
    /// </summary>
    public class LocalizationManager
    {
        static readonly object Lock = new object();
        static LocalizationManager Default;

        readonly Dictionary<string, string> Strings = new Dictionary<string, string>();

        public static LocalizationManager defaultManager()
        {
            lock (Lock)
            {
                if (Default == null)
                {
                    var folder = Config.Instance.Get("resourcesFolder", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources"));
                    Default = new LocalizationManager(Path.Combine(folder, "Localizable.strings"));
                }
                return Default;
            }
        }

        LocalizationManager(string path)
        {
            if (!File.Exists(path))
            {
                return;
            }
            var line = new Regex("^\\s*\"((?:[^\"\\\\]|\\\\.)*)\"\\s*=\\s*\"((?:[^\"\\\\]|\\\\.)*)\"\\s*;");
            foreach (var match in File.ReadLines(path).Select(o => line.Match(o)).Where(o => o.Success))
            {
                Strings[Unescape(match.Groups[1].Value)] = Unescape(match.Groups[2].Value);
            }
        }

        static string Unescape(string text) => text.Replace("\\n", "\n").Replace("\\\"", "\"").Replace("\\\\", "\\");

        public string valueForKey(string key) => Strings.TryGetValue(key, out var value) ? value : key;

        /// <summary>
        /// A text with its {name} variables filled in.
        /// </summary>
        internal static string Text(string key, Dictionary<string, string> variables = null)
        {
            var text = defaultManager().valueForKey(key);
            foreach (var variable in variables ?? new Dictionary<string, string>())
            {
                text = text.Replace("{" + variable.Key + "}", variable.Value);
            }
            return text;
        }
    }

    /// <summary>
    /// The emoji list (one "codepoints;name" entry a line) that the toolkit draws message texts with.
    /// </summary>
    public class EmojiHelper
    {
        string FilePath = "", CachePath = "";

        internal Dictionary<string, string> Emojis { get; } = new Dictionary<string, string>();

        public void setEmojisFilePath(string path) => FilePath = path;

        public void setEmojisCachePath(string path) => CachePath = path;

        public void loadEmojis()
        {
            Emojis.Clear();
            if (!File.Exists(FilePath))
            {
                return;
            }
            foreach (var parts in File.ReadLines(FilePath).Where(o => o.Length > 0 && o[0] != '#').Select(o => o.Split(';')).Where(o => o.Length >= 2))
            {
                Emojis[parts[0].Trim()] = parts[1].Trim();
            }
            Directory.CreateDirectory(CachePath);
        }
    }
}
