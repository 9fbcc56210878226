/*
 * Shows a draggable welcome window with six feature cards, followed by a per-device list for
 * turning automatic backup on or off. The device list mirrors the main window's popover device
 * items and is rebuilt whenever that collection changes. Each row's Enabled flag is written
 * straight into the device's auto-backup config, and its text describes the resulting schedule.
 * AllDevicesEnabled summarizes every row. A flag stops the master toggle from pushing that summary
 * back onto the devices while it is being computed.
 */
using BetterDP;
using NORSANEX;
using CydaTra.Shared;
using ViewKit;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using CydaTra.Popover;

namespace CydaTra.StartWindow
{
    /// <summary>
    /// Logique d'interaction pour StartWindow.xaml
    /// </summary>
    public partial class StartWindow : ViewKit.Window
    {
        [DP] public string NextButtonLabel { get => this.Get<string>(); set => this.Set(value); }
        [DP] public bool AllDevicesEnabled { get => this.Get<bool>(); set => this.Set(value); }
        [DP] public bool ConnectDevice { get => this.Get<bool>(); set => this.Set(value); }
        [DP] public bool ShowDeviceList { get => this.Get<bool>(); set => this.Set(value); }
        [DP] public System.Collections.ObjectModel.ObservableCollection<StartWindowItem> WelcomeItems { get => this.Get<System.Collections.ObjectModel.ObservableCollection<StartWindowItem>>(); set => this.Set(value); }
        [DP] public System.ComponentModel.ICollectionView WelcomeItemsCollection { get => this.Get<System.ComponentModel.ICollectionView>(); set => this.Set(value); }
        [DP] public NORSANEX.ObservableCollection<StartWindowDeviceItem> DeviceItems { get => this.Get<NORSANEX.ObservableCollection<StartWindowDeviceItem>>(); set => this.Set(value); }
        [DP] public System.ComponentModel.ICollectionView DeviceItemsCollection { get => this.Get<System.ComponentModel.ICollectionView>(); set => this.Set(value); }

        /// <summary>
        /// This is null when the running application is not a Shared.Application.
        /// </summary>
        public Shared.Application.StartupItem LoginItem { get; set; } = (System.Windows.Application.Current as Shared.Application)?.LoginItem;

        public StartWindow()
            : base()
        {
            this.InitializeProperties();
            InitializeComponent();
            // Holding the left button anywhere on the window drags it.
            MouseDown += (o, e) => { if (e.ChangedButton == System.Windows.Input.MouseButton.Left) this.DragMove(); };
            NextButtonLabel = "Next(Navigation)_UserAction".Localize();
            Title = "WelcomeScreen_Title".Localize();

            WelcomeItems = new System.Collections.ObjectModel.ObservableCollection<StartWindowItem>();
            DeviceItems = new NORSANEX.ObservableCollection<StartWindowDeviceItem>();
            WelcomeItemsCollection = CollectionViewSource.GetDefaultView(WelcomeItems);
            DeviceItemsCollection = CollectionViewSource.GetDefaultView(DeviceItems);

            WelcomeItems.Add(new StartWindowItem { Title = "WelcomeScreenAutomatic_Title".Localize(), Subtitle = "WelcomeScreenAutomatic_Info".Localize(), Icon = ViewKit.Image.ImageNamed("MainIconAutomatic") });
            WelcomeItems.Add(new StartWindowItem { Title = "WelcomeScreenSafe_Title".Localize(), Subtitle = "WelcomeScreenSafe_Info".Localize(), Icon = ViewKit.Image.ImageNamed("MainIconSafe") });
            WelcomeItems.Add(new StartWindowItem { Title = "WelcomeScreenOptimized_Title".Localize(), Subtitle = "WelcomeScreenOptimized_Info".Localize(), Icon = ViewKit.Image.ImageNamed("MainIconOptimized") });
            WelcomeItems.Add(new StartWindowItem { Title = "WelcomeScreenPrivate_Title".Localize(), Subtitle = "WelcomeScreenPrivate_Info".Localize(), Icon = ViewKit.Image.ImageNamed("MainIconPrivate") });
            WelcomeItems.Add(new StartWindowItem { Title = "WelcomeScreenFree_Title".Localize(), Subtitle = "WelcomeScreenFree_Info".Localize(), Icon = ViewKit.Image.ImageNamed("MainIconFree") });
            WelcomeItems.Add(new StartWindowItem { Title = "WelcomeScreenExtras_Title".Localize(), Subtitle = "WelcomeScreenExtras_Info".Localize(), Icon = ViewKit.Image.ImageNamed("MainIconExtras") });

            if (System.Windows.Application.Current?.MainWindow is MainWindow main)
            {
                // The subscription is removed when the window closes, so a closed window no longer
                // rebuilds its list. The direct call with null arguments fills the list straight
                // away.
                main.PopoverContentViewController.DeviceItemsCollection.CollectionChanged += DeviceItemsCollectionChanged;
                Closed += (o, e) => main.PopoverContentViewController.DeviceItemsCollection.CollectionChanged -= DeviceItemsCollectionChanged;
                DeviceItemsCollectionChanged(null, null);
            }
        }

        protected virtual void DidChangeDependencyProperty(string name, object value)
        {
            if (name == "ShowDeviceList")
                NextButtonLabel = ShowDeviceList ? "Done_UserConfirmation".Localize() : "Next(Navigation)_UserAction".Localize();
        }

        /// <summary>
        /// Rebuilds DeviceItems in the popover's order and skips items that have no Device. An
        /// existing row is reused when it wraps the same MiniDeviceItem reference, so its Enabled
        /// state and handler survive. Rows whose device has left the popover are dropped by the
        /// Reset.
        /// </summary>
        private void DeviceItemsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            List<StartWindowDeviceItem> items = new List<StartWindowDeviceItem>();
            if (!(System.Windows.Application.Current?.MainWindow is MainWindow main))
                return;
            foreach (MiniDeviceItem item in main.PopoverContentViewController.DeviceItems)
            {
                StartWindowDeviceItem deviceItem = null;
                if (item.Device != null)
                {
                    foreach (StartWindowDeviceItem existing in DeviceItems)
                        if (item == existing.DeviceItem)
                        {
                            deviceItem = existing;
                            break;
                        }
                    if (deviceItem != null)
                        items.Add(deviceItem);
                    else
                    { 
                        StartWindowDeviceItem newItem = new StartWindowDeviceItem
                        { 
                            DeviceItem = item,
                            ButtonText = "Options_Label".Localize(),
                            Enabled = (item.Device.getAutoBackupConfig().unsafePointer()?.frequencyInSeconds() ?? 0) != 0
                        };
                        // This runs once before the handler is attached. It writes the config back
                        // and fills the row's text immediately.
                        ItemEnabledChanged(newItem);
                        newItem.EnabledChanged += ItemEnabledChanged;
                        main.PopoverContentViewController.UpdateDeviceItemForDevice(item.Device);
                        items.Add(newItem);
                    }
                }
            }

            DeviceItems.Reset(items);
            _UpdateGlobalStatus();
        }

        private void ItemEnabledChanged(StartWindowDeviceItem item)
        {
            // A missing config reads as all zeros and false.
            TaskInfo taskInfo = item.DeviceItem.Device.getAutoBackupConfig().unsafePointer();
            UInt64 frequency = taskInfo?.frequencyInSeconds() ?? 0;
            UInt16 fromHour24 = taskInfo?.from24Hour() ?? 0;
            UInt16 toHour24 = taskInfo?.to24Hour() ?? 0;
            bool autosync = taskInfo?.launchTaskWhenConnectingViaUSB() ?? false;
            UInt16 minBattery = taskInfo?.minBattery() ?? 0;
            // A stored minimum battery of 0 is replaced with 20 before it is written back.
            if (minBattery == 0) minBattery = 20;

            if (item.Enabled)
            { 
                // Enabling keeps any existing non-zero frequency. Only a frequency of 0 becomes
                // one day (86400 seconds).
                if (frequency == 0)
                    frequency = DaysToSeconds(1);
                item.DeviceItem.Device.setAutoBackupConfig(frequency, fromHour24, toHour24, autosync, minBattery);
            }
            else
                item.DeviceItem.Device.setAutoBackupConfig(0, fromHour24, toHour24, autosync, minBattery);

            item.Text = SchedulingInfoTextForDevice(item.DeviceItem.Device);

            // A single row change can flip the master toggle, so the summary is recomputed here
            // too.
            _UpdateGlobalStatus();
        }

        /// <summary>
        /// Only exact frequencies of 1, 2, 3, 7, 14 or 30 days get a specific text. For example,
        /// 172800 seconds matches 2 days and fills nbdays with "2". Any other value, including 0 or
        /// 5 days, falls back to the none text.
        /// </summary>
        private string SchedulingInfoTextForDevice(iOSDevice device)
        {
            if (device == null)
                return "WizardAutomaticBackupNone_Info".Localize();

            TaskInfo taskInfo = device.getAutoBackupConfig().unsafePointer();
            if (taskInfo == null || taskInfo.frequencyInSeconds() == 0)
                return "WizardAutomaticBackupNone_Info".Localize();

            if (taskInfo.frequencyInSeconds() == DaysToSeconds(1))
                return "WizardAutomaticBackupDaily_Info".Localize();

            if (taskInfo.frequencyInSeconds() == DaysToSeconds(2))
                return "WizardAutomaticBackupEveryNDays_Info".Localize(new Dictionary<string, string>() { { "nbdays", "2" } });

            if (taskInfo.frequencyInSeconds() == DaysToSeconds(3))
                return "WizardAutomaticBackupEveryNDays_Info".Localize(new Dictionary<string, string>() { { "nbdays", "3" } });

            if (taskInfo.frequencyInSeconds() == DaysToSeconds(7))
                return "WizardAutomaticBackupEveryWeekly_Info".Localize();

            if (taskInfo.frequencyInSeconds() == DaysToSeconds(14))
                return "WizardAutomaticBackupEveryTwoWeeks_Info".Localize();

            if (taskInfo.frequencyInSeconds() == DaysToSeconds(30))
                return "WizardAutomaticBackupEveryMonths_Info".Localize();

            return "WizardAutomaticBackupNone_Info".Localize();
        }

        private static UInt64 DaysToSeconds(UInt64 days)
        {
            // For example, 7 days gives 7 * 86400 = 604800 seconds.
            return days * 60 * 60 * 24;
        }

        private void _Close(object sender, RoutedEventArgs e)
            => Close();

        private void _Next(object sender, RoutedEventArgs e)
        {
            // With no devices, the window stays on the welcome step and raises ConnectDevice.
            // Otherwise the first press reveals the device list and the second press closes the
            // window.
            if (DeviceItems.Count == 0)
            {
                ConnectDevice = true;
                return;
            }
            if (ShowDeviceList)
                Close();
            else
                ShowDeviceList = true;
        }

        private void _ShowOptions(object sender, RoutedEventArgs e)
        {
            // Each row's button carries its StartWindowDeviceItem in Tag. Clicks from any other
            // sender, or while the main window is not a MainWindow, are ignored.
            if (!(sender is System.Windows.Controls.Button button))
                return;
            if (!(button.Tag is StartWindowDeviceItem deviceItem))
                return;
            if (!(System.Windows.Application.Current?.MainWindow is MainWindow main))
                return;
            main.ShowOptionsWizard(deviceItem.DeviceItem.Device);
        }

        private void _ToggleAutoBackup(object sender, RoutedEventArgs e)
        {
            // If this handler runs while _UpdateGlobalStatus is writing AllDevicesEnabled, it
            // returns, so the computed summary is not copied onto every row.
            if (_UpdatingGlobalStatus)
                return;
            bool enabled = AllDevicesEnabled;
            foreach (StartWindowDeviceItem deviceItem in DeviceItems)
                deviceItem.Enabled = enabled;
        }

        private bool _UpdatingGlobalStatus { get; set; }

        /// <summary>
        /// AllDevicesEnabled is true only when the list is non-empty and every row is enabled. For
        /// example, two rows with one disabled give false, and an empty list also gives false. The
        /// guard flag is cleared on each of the three exits.
        /// </summary>
        private void _UpdateGlobalStatus()
        {
            _UpdatingGlobalStatus = true;
            if (DeviceItems.Count == 0)
            {
                AllDevicesEnabled = false;
                _UpdatingGlobalStatus = false;
                return;
            }

            foreach (StartWindowDeviceItem deviceItem in DeviceItems)
                if (!deviceItem.Enabled)
                {
                    AllDevicesEnabled = false;
                    _UpdatingGlobalStatus = false;
                    return;
                }

            AllDevicesEnabled = true;
            _UpdatingGlobalStatus = false;
        }
    }
}
