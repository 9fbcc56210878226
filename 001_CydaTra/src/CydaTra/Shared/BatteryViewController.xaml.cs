/*
 * Shows battery state for one device: charge text and bar value, health label, percent and brush,
 * gas-gauge key/value rows, and a charging flag, all held in dependency properties for the XAML to
 * bind. The constructor builds the view, fills it once and subscribes to device-info-refresh and
 * device-status-changed notifications. Each notification is moved to the UI thread, filtered to
 * this control's device by uid, and then triggers the same full refresh. DeviceHasBatteryInfo
 * gates every refresh, and a chosen low-battery item is written to the device's configuration in
 * DidChangeDependencyProperty.
 */
using NORSANEX;
using NORSANEX.Helpers;
using NORSANEX.Notifications;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using CydaTra.UICustom.DialogBox;
using BetterDP;

namespace CydaTra.Shared
{
    public partial class BatteryViewController : UserControl
    {
        public string DeviceBatteryPercent
        {
            get { return (string)GetValue(DeviceBatteryPercentProperty); }
            set { SetValue(DeviceBatteryPercentProperty, value); }
        }
        public static readonly DependencyProperty DeviceBatteryPercentProperty =
            DependencyProperty.Register("DeviceBatteryPercent", typeof(string), typeof(BatteryViewController), new PropertyMetadata(null));

        public double DeviceBatteryCurrentCapacity
        {
            get { return (double)GetValue(DeviceBatteryCurrentCapacityProperty); }
            set { SetValue(DeviceBatteryCurrentCapacityProperty, value); }
        }
        public static readonly DependencyProperty DeviceBatteryCurrentCapacityProperty =
            DependencyProperty.Register("DeviceBatteryCurrentCapacity", typeof(double), typeof(BatteryViewController), new PropertyMetadata(0.0));

        public string DeviceBatteryHealthText
        {
            get { return (string)GetValue(DeviceBatteryHealthTextProperty); }
            set { SetValue(DeviceBatteryHealthTextProperty, value); }
        }
        public static readonly DependencyProperty DeviceBatteryHealthTextProperty =
            DependencyProperty.Register("DeviceBatteryHealthText", typeof(string), typeof(BatteryViewController), new PropertyMetadata(null));

        public string DeviceBatteryHealthPercent
        {
            get { return (string)GetValue(DeviceBatteryHealthPercentProperty); }
            set { SetValue(DeviceBatteryHealthPercentProperty, value); }
        }
        public static readonly DependencyProperty DeviceBatteryHealthPercentProperty =
            DependencyProperty.Register("DeviceBatteryHealthPercent", typeof(string), typeof(BatteryViewController), new PropertyMetadata(null));
    
        public bool BatteryIsCharging
        {
            get { return (bool)GetValue(BatteryIsChargingProperty); }
            set { SetValue(BatteryIsChargingProperty, value); }
        }
        public static readonly DependencyProperty BatteryIsChargingProperty =
            DependencyProperty.Register("BatteryIsCharging", typeof(bool), typeof(BatteryViewController), new PropertyMetadata(false));

        public bool DisplayTitle
        {
            get { return (bool)GetValue(DisplayTitleProperty); }
            set { SetValue(DisplayTitleProperty, value); }
        }
        public static readonly DependencyProperty DisplayTitleProperty =
            DependencyProperty.Register("DisplayTitle", typeof(bool), typeof(BatteryViewController), new PropertyMetadata(true));

        public bool HasBatteryInfo
        {
            get { return (bool)GetValue(HasBatteryInfoProperty); }
            set { SetValue(HasBatteryInfoProperty, value); }
        }
        public static readonly DependencyProperty HasBatteryInfoProperty =
            DependencyProperty.Register("HasBatteryInfo", typeof(bool), typeof(BatteryViewController), new PropertyMetadata(true));
        
        /// <summary>
        /// The default brush uses the same color string as the average-health branch of the
        /// refresh, and the brush keeps it whenever the refresh returns early.
        /// </summary>
        public static readonly DependencyProperty StatusColorProperty =
            DependencyProperty.Register("StatusColor", typeof(SolidColorBrush), typeof(BatteryViewController), new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F0E63C"))));
        
        public SolidColorBrush StatusColor
        {
            get { return (SolidColorBrush)GetValue(StatusColorProperty); }
            set { SetValue(StatusColorProperty, value); }
        }
        
        /// <summary>
        /// The device this control serves for its whole lifetime; notification handling compares
        /// incoming devices to it by uid.
        /// </summary>
        Device _Device;
        /// <summary>
        /// Holds the notification subscription made in the constructor, so the observer stays
        /// referenced as long as the control does.
        /// </summary>
        GenericObserver _Observer;

        [DP]
        public System.Collections.ObjectModel.ObservableCollection<BatteryItem> BatteryItems {
            get { return this.Get<System.Collections.ObjectModel.ObservableCollection<BatteryItem>>("BatteryItems"); }
            set { this.Set(value, "BatteryItems"); }
        }
        [DP]
        public ICollectionView BatteryItemsCollection {
            get { return this.Get<ICollectionView>("BatteryItemsCollection"); }
            set { this.Set(value, "BatteryItemsCollection"); }
        }
        /// <summary>
        /// The chosen low-battery threshold item; it is matched at construction against the
        /// device's stored value and written back to the device in DidChangeDependencyProperty.
        /// </summary>
        [DP]
        public BatteryItem LowBatteryItem {
            get { return this.Get<BatteryItem>("LowBatteryItem"); }
            set { this.Set(value, "LowBatteryItem"); }
        }

        /// <summary>
        /// The single gauge-info collection the list view shows; it is created in the constructor
        /// and only ever cleared and refilled, never replaced.
        /// </summary>
        NORSANEX.ObservableCollection<KeyValuePair<string, string>> _BatteryInfoCollection;
        public NORSANEX.ObservableCollection<KeyValuePair<string, string>> BatteryInfoCollection
        {
            get { return _BatteryInfoCollection; }
            // Copies the entries of the given sequence into the owned collection instead of
            // swapping references; a null value just empties the list.
            set {
                _BatteryInfoCollection.Clear();
                if (value == null) {
                    return;
                }
                foreach(KeyValuePair<string, string> kvp in value) {
                    _BatteryInfoCollection.Add(kvp);
                }
                _BatteryInfoListView.ItemsSource = _BatteryInfoCollection;
            }
        }

        public BatteryViewController(Device device)
        {
            _Device = device;
            _BatteryInfoCollection = new NORSANEX.ObservableCollection<KeyValuePair<string, string>>();
            // Runs for both notification names passed below; Dispatcher.Invoke moves the work to
            // the control's UI thread, where dependency properties must be set, and blocks the
            // posting thread until the refresh ends.
            _Observer = new GenericObserver((Notification o) => {
                Dispatcher.Invoke(() => {
                    _RefreshBatteryInfo(o);
                });
            }, Device.NotificationDeviceInfosRefresh, DeviceManager.NotificationDeviceStatusChanged);

            this.InitializeProperties();
            InitializeComponent();
            // _BatteryInfoListView exists only after InitializeComponent, so its ItemsSource can't
            // be assigned any earlier.
            _BatteryInfoListView.ItemsSource = _BatteryInfoCollection;

            // Fills the view once at construction; later refreshes come only from the observer.
            _RefreshBatteryInfo();
            BatteryItems = new System.Collections.ObjectModel.ObservableCollection<BatteryItem>(BatteryItem.StandardItems());
            BatteryItemsCollection = CollectionViewSource.GetDefaultView(BatteryItems);

            // Preselects the item whose Value equals the device's stored low-battery setting; with
            // no match, or for a device that isn't an iOSDevice, LowBatteryItem is not assigned
            // here.
            iOSDevice iD = _Device as iOSDevice;
            if (iD != null) {
                foreach (BatteryItem bi in BatteryItems) {
                    if (bi.Value == iD.lowBatteryNotification()) {
                        LowBatteryItem = bi;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Finds the device a notification refers to: the device entry in Infos takes precedence,
        /// otherwise the sender is converted. With neither, or when that device's uid differs from
        /// this control's device, the notification is ignored.
        /// </summary>
        private void _RefreshBatteryInfo(Notification notification)
        {
            Device device;
            if (notification.Infos.ContainsKey(DeviceManager.NotificationInfoKeyDevice)) {
                device = notification.Infos[DeviceManager.NotificationInfoKeyDevice].ConvertToType<Device>();
            }
            else if (notification.Sender != null) {
                device = (notification.Sender as CoreObject)?.ConvertToType<Device>();
            }
            else {
                return;
            }
            if (device == null || device.uid() != _Device.uid()) {
                return;
            }
            _RefreshBatteryInfo();
        }

        /// <summary>
        /// Rebuilds every displayed value from the device. When the device fails
        /// DeviceHasBatteryInfo only the two flags are cleared; the texts, gauge rows and brush
        /// keep whatever the last successful refresh set.
        /// </summary>
        private void _RefreshBatteryInfo()
        {
            if (!DeviceHasBatteryInfo(_Device) || !(_Device is iOSDevice device)) {
                HasBatteryInfo = false;
                BatteryIsCharging = false;
                return;
            }
            // Gauge rows are cleared and re-added, not merged, so keys the device no longer
            // reports disappear.
            BatteryInfoCollection.Clear();
            foreach (String_String_Pair kvp in device.gasGaugeInfos()) {
                BatteryInfoCollection.Add(new KeyValuePair<string, string>(kvp.first, kvp.second));
            }

            // Charge is shown only for a positive capacity. The text is not capped but the bar
            // value is: 87 gives "87%" and 87, a reading of 104 gives "104%" but a bar of 100, and
            // 0 gives empty text and 0.
            if (device.batteryCurrentCapacity() > 0) {
                DeviceBatteryPercent = device.batteryCurrentCapacity().ToString() + "%";
                DeviceBatteryCurrentCapacity = Math.Min(100.0, device.batteryCurrentCapacity());
            }
            else {
                DeviceBatteryPercent = "";
                DeviceBatteryCurrentCapacity = 0;
            }

            // The health percent is rounded to a whole number with Math.Round's default to-even
            // midpoint rule: 91.6 gives "92%" and 92.5 also gives "92%". A value of zero or less
            // leaves the text empty.
            if (device.batteryMaxChargePercent() > 0) {
                DeviceBatteryHealthPercent = Math.Round(device.batteryMaxChargePercent(), 0).ToString() + "%";
            }
            else {
                DeviceBatteryHealthPercent = "";
            }

            // Excellent and Good share one color, a raw health value of -1 picks the poor label,
            // and any other value falls to the average label, whose color matches StatusColor's
            // default.
            Color healthColor;
            if (device.batteryHealth() == iOSDevice.BatteryHealth.Excellent) {
                DeviceBatteryHealthText = L10N.Localize("BatteryHealthExcellent_Label");
                healthColor = (Color)ColorConverter.ConvertFromString("#50D23C");
            } 
            else if (device.batteryHealth() == iOSDevice.BatteryHealth.Good) {
                DeviceBatteryHealthText = L10N.Localize("BatteryHealthGood_Label");
                healthColor = (Color)ColorConverter.ConvertFromString("#50D23C");
            } 
            else if ((int)device.batteryHealth() == -1) {
                DeviceBatteryHealthText = L10N.Localize("BatteryHealthPoor_Label");
                healthColor = (Color)ColorConverter.ConvertFromString("#FF4B00");
            }
            else {
                DeviceBatteryHealthText = L10N.Localize("BatteryHealthAverage_Label");
                healthColor = (Color)ColorConverter.ConvertFromString("#F0E63C");
            }
            StatusColor = new SolidColorBrush(healthColor);
            // Capacity is read once more here. A negative reading hides the battery section and
            // clears the charging flag; otherwise the section shows and the charging flag follows
            // the device.
            if (device.batteryCurrentCapacity() < 0) {
                HasBatteryInfo = false;
                BatteryIsCharging = false;
            }
            else {
                HasBatteryInfo = true;
                BatteryIsCharging = device.batteryIsCharging();
            }
        }

        /// <summary>
        /// Checks in order: a non-null iOSDevice, a product type without either excluded marker, a
        /// kind other than Computer, Server or Simulator, reachability, and a non-negative
        /// capacity. A USB-connected device passes even when marked Unreachable, a non-USB device
        /// fails only when Unreachable, and a capacity of 0 passes.
        /// </summary>
        public static bool DeviceHasBatteryInfo(Device device)
        {
            if (device == null) {
                return false;
            }
            if (!(device is iOSDevice)) {
                return false;
            }
            if (device.productType().Contains("AppleTV") || device.productType().Contains("Watch")) {
                return false;
            }
            if (device.kind() == Device.Kind.Computer || device.kind() == Device.Kind.Server || device.kind() == Device.Kind.Simulator) {
                return false;
            }
            if (device.status() != Device.Status.USB && device.reachabilityStatus() == Device.ReachabilityStatus.Unreachable) {
                return false;
            }
            if (((iOSDevice)device).batteryCurrentCapacity() < 0) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns while the control is not visible, so a LowBatteryItem set before the control is
        /// shown, as the constructor does, changes nothing on the device.
        /// </summary>
        protected virtual void DidChangeDependencyProperty(string name, object value)
        {
            if (!IsVisible) {
                return;
            }
            if (name == nameof(LowBatteryItem) && value is BatteryItem item) {
                if (_Device is iOSDevice iD) {
                    // setConfig takes both settings, so the device's current USB-launch value is
                    // passed back unchanged next to the new threshold. A nonzero threshold also
                    // asks the app to enable its login item.
                    iD.setConfig(iD.launchcydaTraWhenConnectingViaUSB(), LowBatteryItem.Value);
                    if (iD.lowBatteryNotification() != 0) {
                        (Application.Current as App)?.EnableLoginItem(null);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the battery help page in the default browser and marks the click handled so it
        /// doesn't route further.
        /// </summary>
        private void _HelpClicked(object sender, RoutedEventArgs e)
        {
            URL.OpenInBrowser("https://docs.example/guides/how-to-check-iphone-ipad-battery-health-and-diagnostics?utm_medium=app");
            e.Handled = true;
        }
    }
}
