/*
 * Shows whether backups of the device will be encrypted and lets the user turn encryption on, off
 * or change its password. Switching or changing starts an asynchronous password operation on the
 * device and sets IsUpdatingEncryption. The outcome is read back when a device-info refresh
 * notification for the same device arrives. That notification is marshalled onto the UI
 * dispatcher, where it clears the flag and re-reads the encryption state. Changes to
 * BackupEncryptionIsEnabled refresh the info text and call the registered status callback, except
 * while Reset is running.
 */
using System.Windows;
using NORSANEX;
using NORSANEX.Notifications;
using BetterDP;
using DevKit;
using ViewKit;

namespace CydaTra
{
    public partial class DeviceSettingsBackupEncryptionViewController : ViewController, IDeviceSetting, ISwitchable
    {
        [DP] public DeviceItem Item { get => Get<DeviceItem>(); set => Set(value); }
        [DP] public string Title { get => Get<string>(); set => Set(value); }
        [DP] public bool IsUpdatingEncryption { get => Get<bool>(); set => Set(value); }
        [DP] public bool BackupEncryptionIsEnabled { get => Get<bool>(); set => Set(value); }

        static DeviceSettingsBackupEncryptionViewController() => DP.InitializeProperties(typeof(DeviceSettingsBackupEncryptionViewController));
        public bool EnableScrolling => true;

        /// <summary>
        /// Set through OnStatusChanged; invoked whenever BackupEncryptionIsEnabled changes outside
        /// Reset.
        /// </summary>
        System.Action StatusChangedCallback;
        GenericObserver Observer;
        bool IgnoreUpdates;

        public DeviceSettingsBackupEncryptionViewController(DeviceItem item)
        {
            Item = item;

            Observer = new GenericObserver(DispatchNotification);

            InitializeComponent();

            Observer.Add(Device.NotificationDeviceInfosRefresh);
        }

        /// <summary>
        /// Unregisters the observer's notifications when the controller is finalized.
        /// </summary>
        ~DeviceSettingsBackupEncryptionViewController() => Observer.RemoveAllNotifications();

        protected override void ViewDidAppear()
        {
            base.ViewDidAppear();
            Reset();
        }

        public void Reset()
        {
            IgnoreUpdates = true;

            // Reads the state straight from the device through GetStatus; IgnoreUpdates keeps this
            // from firing the status callback.
            BackupEncryptionIsEnabled = GetStatus() == DisplayableStatus.On;
            EncryptionStatusButton.IsChecked = BackupEncryptionIsEnabled;

            UpdateInfoViewText();

            IgnoreUpdates = false;
        }

        public void OnStatusChanged(System.Action callback)
        {
            StatusChangedCallback = callback;
        }

        void ChangeEncyption(object sender, System.EventArgs e)
        {
            var device = Item.Device as iOSDevice;
            if (device == null)
            {
                return;
            }

            IsUpdatingEncryption = true;

            // The checkbox has already changed when this runs: checked asks for a password to turn
            // encryption on, unchecked removes it.
            if (EncryptionStatusButton.IsChecked == true)
            {
                device.changeBackupPasswordASync();
            }
            else
            {
                device.removeBackupPasswordASync();
            }
        }

        void ChangeBackupPassword(object sender, System.EventArgs e)
        {
            var device = Item.Device as iOSDevice;
            if (device == null)
            {
                return;
            }

            IsUpdatingEncryption = true;

            device.changeBackupPasswordASync();
        }

        void ShowHelp()
        {
            URL.Open("https://help.example/guides/backup-encryption?utm_medium=app");
        }

        void DispatchNotification(Notification notification)
        {
            // Notifications may arrive off the UI thread, so handling is invoked on the
            // application dispatcher before the dependency properties and button are touched.
            Application.Current.Dispatcher.Invoke(() => DeviceNotification(notification));
        }

        void DeviceNotification(Notification notification)
        {
            // Ignores notifications from other devices; any refresh of this device clears
            // IsUpdatingEncryption, whether or not it came from the operation started here.
            if (notification.Sender is iOSDevice sender && Item.Device is iOSDevice device && sender.uid() == device.uid())
            {
                IsUpdatingEncryption = false;

                BackupEncryptionIsEnabled = device.backupWillEncrypt();
                EncryptionStatusButton.IsChecked = BackupEncryptionIsEnabled;
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (IgnoreUpdates)
            {
                return;
            }

            if (e.Property.Name == nameof(BackupEncryptionIsEnabled))
            {
                UpdateInfoViewText();
                StatusChangedCallback?.Invoke();
            }
        }

        void UpdateInfoViewText()
        {
            InfoViewController.Info = BackupEncryptionIsEnabled ? L10N.Localize("WizardBackupEncryptionEnabled_Info") : L10N.Localize("WizardBackupEncryptionDisabled_Info");
            InfoViewController.DisplayStyle = BackupEncryptionIsEnabled ? InfoViewController.DisplayStyles.Information : InfoViewController.DisplayStyles.Disabled;
        }

        /// <summary>
        /// Off when the device is not an iOSDevice or will not encrypt its backups.
        /// </summary>
        public DisplayableStatus? GetStatus() => (Item.Device as iOSDevice)?.backupWillEncrypt() == true ? DisplayableStatus.On : DisplayableStatus.Off;
    }
}
