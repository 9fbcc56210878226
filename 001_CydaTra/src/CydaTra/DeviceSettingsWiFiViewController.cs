/*
 * Shows and toggles the Wi-Fi connection setting of an iOS device and reports its on/off state to
 * the sidebar. The toggle starts an asynchronous enable or disable on the device. The resulting
 * state arrives later as a device-info refresh notification, which is moved onto the UI thread,
 * filtered to this device and copied into WifiIsEnabled and the button. Changes to WifiIsEnabled
 * update the info text and call the registered status callback, except during Reset.
 * BackupKeepDaysItem pairs a day count with its description.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using BetterDP;
using NORSANEX;
using NORSANEX.Notifications;
using DevKit;
using ViewKit;

/**
 * WiFi Connection device setting.
 */
namespace CydaTra
{
    public partial class DeviceSettingsWiFiViewController : ViewController, IDeviceSetting, ISwitchable
    {
        [DP] public DeviceItem Item { get => this.Get<DeviceItem>(); set => this.Set(value); }
        [DP] public string Title { get => this.Get<string>(); set => this.Set(value); }
        [DP] public bool IsUpdatingWifi { get => this.Get<bool>(); set => this.Set(value); }
        [DP] public bool WifiIsEnabled { get => this.Get<bool>(); set => this.Set(value); }
        /// <summary>
        /// Single slot: a later OnStatusChanged call replaces the earlier callback.
        /// </summary>
        private System.Action StatusChangedCallback;
        /// <summary>
        /// True only during Reset, so the property writes made there trigger neither the info-text
        /// update nor the status callback.
        /// </summary>
        private bool ignoreUpdates;
        public bool EnableScrolling => true;

        private readonly NORSANEX.Notifications.GenericObserver Observer;
        static DeviceSettingsWiFiViewController() { DP.InitializeProperties(typeof(DeviceSettingsWiFiViewController)); }

        public DeviceSettingsWiFiViewController(DeviceItem item)
        {
            Item = item;
            
            var page = new System.WeakReference<DeviceSettingsWiFiViewController>(this);
            // The handler captures only the weak reference, so once the page is collected,
            // notifications are dropped.
            Observer = new NORSANEX.Notifications.GenericObserver(notification => { if (page.TryGetTarget(out var target)) { target.DispatchNotification(notification); } });
            InitializeComponent();

            // Subscribed after InitializeComponent because the handler writes to WifiStatusButton,
            // which is created there.
            Observer.Add(Device.NotificationDeviceInfosRefresh);
        }
        
        /// <summary>
        /// The observer holds this page only weakly, so the page can be collected once it is
        /// dropped, and the finalizer then unsubscribes.
        /// </summary>
        ~DeviceSettingsWiFiViewController() { Observer.RemoveAllNotifications(); }
        
        #region ViewController
        
        protected override void ViewDidAppear()
        {
            base.ViewDidAppear();
            // Re-reads the device state on every appearance so the button matches the device.
            Reset();
        }
    
        #endregion
        
        #region UI
        
        public void Reset()
        {
            ignoreUpdates = true;
            // Reads the live device state through GetStatus rather than the last stored value.
            WifiIsEnabled = GetStatus() == DisplayableStatus.On;
            WifiStatusButton.IsChecked = WifiIsEnabled;
            UpdateInfoViewText();
            ignoreUpdates = false;
        }

        public void OnStatusChanged(System.Action callback)
        {
            StatusChangedCallback = callback;
        }

        private void ChangeWifi(object sender, System.EventArgs e)
        {
            // Only iOS devices are switched; for any other device type the click does nothing
            // further.
            switch (Item.Device) {
            case iOSDevice device:
                // Stays true until a refresh notification for this device arrives, unless the
                // enable request is refused below.
                IsUpdatingWifi = true;
                if (WifiStatusButton.IsChecked == true) {
                    // A false return is treated as a failed start: the busy flag is cleared and
                    // the button reverts to the device's actual state.
                    if (!device.activateWiFiASync()) {
                        IsUpdatingWifi = false;
                        WifiIsEnabled = device.wirelessConnectionOn();
                        WifiStatusButton.IsChecked = WifiIsEnabled;
                    }
                }
                else {
                    // Its result is not checked; the new state is picked up from the next refresh
                    // notification.
                    device.disableWiFiASync();
                }
                break;
            }
        }

        private void ShowHelp() { DevKit.URL.Open("https://help.example/guides/connect-your-device?utm_medium=app"); }
        
        #endregion

        private void DispatchNotification(Notification notification)
        {
            // Invoke runs the handler synchronously on the UI thread, which the dependency
            // properties and controls require.
            Application.Current.Dispatcher.Invoke(() => DeviceNotification(notification));
        }
        
        private void DeviceNotification(Notification notification)
        {
            // Ignores notifications not sent by an iOS device and those for a different device by
            // uid, so each page reacts only to its own device.
            if (!(notification.Sender is iOSDevice pushed_device)) return;
            if (!(Item.Device is iOSDevice current_device)) return;
            if (pushed_device.uid() != current_device.uid()) return;
            
            // Any refresh for this device ends the busy state, whatever the Wi-Fi state turns out
            // to be.
            IsUpdatingWifi = false;
            WifiIsEnabled = current_device.wirelessConnectionOn();
            WifiStatusButton.IsChecked = WifiIsEnabled;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // WifiIsEnabled changes made inside Reset are skipped here, because Reset updates the
            // text itself.
            if (ignoreUpdates) { return; }
            switch (e.Property.Name)
            {
                // Raised only when the value actually changes, so setting the same state again
                // does not call the callback.
                case nameof(WifiIsEnabled):
                    UpdateInfoViewText();
                    StatusChangedCallback?.Invoke();
                    break;
            }
        }
    
        private void UpdateInfoViewText()
        {
            // The disabled text fills the devicename placeholder with the device's display name.
            InfoViewController.Info = WifiIsEnabled ? L10N.Localize("WizardBackupWiFiConnectionEnabled_Info") : L10N.Localize("WizardBackupWiFiConnectionDisabled_Info", new System.Collections.Generic.Dictionary<string, string> { { "devicename", Item.Device.displayName() } });
        }
    
        /// <summary>
        /// A null or non-iOS device counts as Off, so this never returns null.
        /// </summary>
        public DisplayableStatus? GetStatus() => (Item.Device as iOSDevice)?.wirelessConnectionOn() ?? false ? DisplayableStatus.On : DisplayableStatus.Off;
    }
    
    /// <summary>
    /// Pairs a day count (0 to 65535, as a ushort) with its display text.
    /// </summary>
    public class BackupKeepDaysItem : DependencyObject
    {
        [DP] public ushort Days { get => this.Get<ushort>(); set => this.Set(value); }
        [DP] public string Description { get => this.Get<string>(); set => this.Set(value); }
        
        static BackupKeepDaysItem() { DP.InitializeProperties(typeof(BackupKeepDaysItem)); }

        public BackupKeepDaysItem(string description, ushort days)
        {
            Description = description;
            Days = days;
        }
    }
}
