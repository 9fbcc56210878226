/*
 * Device settings page listing archived versions of the device's backup. Each time the view
 * appears, it asks the device's versioning manager for its versioned backups and shows them newest
 * first as "date – size" strings. GetStatus reports On when at least one archive exists.
 */
using System.Linq;
using System.Windows.Controls;
using BetterDP;
using NORSANEX;
using ViewKit;

namespace CydaTra
{
    /// <summary>
    /// Lists the archived versions kept of the device's backup, newest first, each with its date
    /// and size.
    /// </summary>
    public class DeviceSettingsArchivingViewController : ViewController, IDeviceSetting
    {
        [DP] public DeviceItem Item { get => this.Get<DeviceItem>(); set => this.Set(value); }
        [DP] public string Title { get => this.Get<string>(); set => this.Set(value); }

        public bool EnableScrolling => true;

        private readonly ListBox ListBox = new ListBox();

        /// <summary>
        /// Registers Item and Title as dependency properties before any instance sets them; without
        /// it, their Get and Set throw InvalidOperationException.
        /// </summary>
        static DeviceSettingsArchivingViewController() { DP.InitializeProperties(typeof(DeviceSettingsArchivingViewController)); }

        public DeviceSettingsArchivingViewController(DeviceItem item)
        {
            Item = item;
            Content = ListBox;
        }

        protected override void ViewDidAppear()
        {
            base.ViewDidAppear();
            // Rebuilt on every appearance, so archives made in the meantime show up.
            ListBox.ItemsSource = ArchivedBackups()
                .OrderByDescending(o => o.unixTimestamp())
                .Select(o => o.unixTimestamp().FromUnixTimestamp().ToString("g") + " \u2013 " + NORSANEXToolKit.bytesToHumanReadable(o.size()))
                .ToList();
        }

        private VersionedBackupInfo[] ArchivedBackups()
        {
            // A device that is not an iOSDevice, or one with no versioning manager, gives an empty
            // array, so GetStatus reports Off.
            if (!(Item.Device is iOSDevice device)) { return new VersionedBackupInfo[0]; }
            return BackupVersioningManager.versioningManagerForDevice(device).unsafePointer()?.versionedBackups().ToArray() ?? new VersionedBackupInfo[0];
        }

        public DisplayableStatus? GetStatus() => ArchivedBackups().Length > 0 ? DisplayableStatus.On : DisplayableStatus.Off;
    }
}
