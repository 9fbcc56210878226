/*
 * Lets the user choose where an iOS device's backups are stored and apply that choice. Each
 * appearance builds a fresh BackupLocationViewController for the device and subscribes to its
 * list's selection changes. A "BackupLocationsRefreshed" notification rebuilds it again, and
 * disappearing unsubscribes and drops it. Selecting a location may show a one-time space warning,
 * updates the info text, and enables Save/Discard when the selection differs from the device's
 * current backup root. Save changes the root on a background task and refreshes state on the UI
 * thread, while GetStatus judges the location the device currently uses.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using BetterDP;
using NORSANEX;
using DevKit;
using CydaTra.UICustom.DialogBox;
using ViewKit;

namespace CydaTra
{
    public partial class DeviceSettingsBackupLocationViewController : ViewController, IDeviceSetting, ISavable, ISwitchable
    {
        [DP]
        public BackupLocationViewController BackupLocationViewController { get => this.Get<BackupLocationViewController>(); set => this.Set(value); }
        /// <summary>
        /// The location the device currently uses, rebuilt by UpdateCurrentBackupLocation. It is
        /// null when the device is not an iOSDevice or its volume is not mounted, and GetStatus
        /// reports either case as Error.
        /// </summary>
        private BackupLocationItem CurrentBackupLocation = null;

        [DP]
        public DeviceItem Item { get => this.Get<DeviceItem>(); set => this.Set(value); }

        [DP]
        public string Title { get => this.Get<string>(); set => this.Set(value); }

        [DP]
        public bool Saving { get => this.Get<bool>(); set => this.Set(value); }

        [DP]
        public bool EnableSaveAndDiscard { get => this.Get<bool>(); set => this.Set(value); }

        [DP(DefaultValue = true)]
        public bool ShowPreferencesButton { get => this.Get<bool>(); set => this.Set(value); }

        /// <summary>
        /// Holds a single listener; each OnStatusChanged call replaces the previous one.
        /// </summary>
        private Action StatusChangedCallback = null;
        public bool EnableScrolling => false;

        private readonly DeviceSettingsViewController.Kind Kind;

        static DeviceSettingsBackupLocationViewController()
        {
            DP.InitializeProperties(typeof(DeviceSettingsBackupLocationViewController));
        }

        public DeviceSettingsBackupLocationViewController(DeviceItem item, DeviceSettingsViewController.Kind kind = DeviceSettingsViewController.Kind.Normal)
        {
            ShowPreferencesButton = false;
            Item = item;
            Kind = kind;
            InitializeComponent();

            // Computed here so GetStatus has a value before the view appears; no listener is
            // attached yet, so nothing is notified.
            UpdateCurrentBackupLocation();
        }

        protected override void ViewDidAppear()
        {
            base.ViewDidAppear();

            // The delegate ignores the deviceItem argument, so every refresh notification rebuilds
            // this view; Reset is queued with BeginInvoke rather than run inside the notification
            // call.
            UINotifications.Register("BackupLocationsRefreshed", this, Dispatcher, delegate (UINotification notif, DeviceItem deviceItem)
            {
                Dispatcher.BeginInvoke(delegate ()
                {
                    Reset();
                });
            });

            Reset();
        }

        protected override void ViewDidDisappear()
        {
            base.ViewDidDisappear();

            // Detaching before the controller is dropped stops the old list from calling back into
            // this object.
            if (BackupLocationViewController?.ListView is { } listView)
            {
                listView.SelectionChanged -= ListView_SelectionChanged;
            }

            BackupLocationViewController = null;

            UINotifications.Unregister("BackupLocationsRefreshed", this);
        }

        private void ShowPreferencesWindow(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }

        private void ShowHelp()
        {
            URL.Open("https://docs.example/guides/backup-options?utm_medium=app#backup-location");
        }

        #region IDeviceSetting

        public void OnStatusChanged(Action callback)
        {
            StatusChangedCallback = callback;
        }

        #endregion

        #region ISavable

        public void Save()
        {
            Save(null);
        }

        /// <summary>
        /// The callback runs on every path: immediately when there is no iOSDevice or no selected
        /// path (null or empty), otherwise on the UI thread after the background change ends,
        /// whether it succeeded or threw.
        /// </summary>
        public void Save(Action callback = null)
        {
            var device = Item.Device as iOSDevice;

            if (device == null)
            {
                callback?.Invoke();
                return;
            }
            var selectedPath = BackupLocationViewController?.SelectedItem?.Path;
            if (selectedPath == null || selectedPath.Length <= 0)
            {
                callback?.Invoke();
                return;
            }

            // While this is true, UpdateSaveDiscardButtons keeps Save/Discard enabled, so CanLeave
            // refuses to leave mid-save.
            Saving = true;
            var task = new System.Threading.Tasks.Task(delegate ()
            {
                try
                {
                    // Runs off the UI thread; an exception here stays in the task, but the finally
                    // block still restores the UI state.
                    device.changeBackupRootPath(selectedPath);
                }
                finally
                {
                    // Invoke marshals back to the dispatcher because the DP properties and the
                    // callback belong to the UI thread; rereading the root path makes the button
                    // comparison use the new path.
                    Dispatcher.Invoke(delegate ()
                    {
                        Saving = false;
                        UpdateSaveDiscardButtons();
                        UpdateCurrentBackupLocation();

                        callback?.Invoke();
                    });
                }
            });
            task.Start();
        }

        /// <summary>
        /// Replaces the list controller, which discards any pending selection. For a non-iOSDevice
        /// the old controller is kept and its handler is detached and then attached again, so
        /// exactly one subscription remains.
        /// </summary>
        public void Reset()
        {
            var device = Item.Device as iOSDevice;

            if (BackupLocationViewController?.ListView is { } oldListView)
            {
                oldListView.SelectionChanged -= ListView_SelectionChanged;
            }

            if (device != null)
            {
                BackupLocationViewController = new BackupLocationViewController(device);
            }

            if (BackupLocationViewController?.ListView is { } listView)
            {
                listView.SelectionChanged += ListView_SelectionChanged;
            }

            UpdateCurrentBackupLocation();
            UpdateSaveDiscardButtons();
            UpdateInfoViewText();
        }

        private void UpdateCurrentBackupLocation()
        {
            var device = Item.Device as iOSDevice;

            if (device == null)
            {
                CurrentBackupLocation = null;
                return;
            }

            // A location whose volume is not mounted is discarded, so GetStatus treats it like no
            // location.
            CurrentBackupLocation = new BackupLocationItem(device.backupRootPath(), out bool isVolumeMounted);
            if (!isVolumeMounted)
            {
                CurrentBackupLocation = null;
            }

            // Reached only for an iOSDevice; the early return above skips the notification.
            StatusChangedCallback?.Invoke();
        }

        public DisplayableStatus? GetStatus()
        {
            var loc = CurrentBackupLocation;
            if (loc == null ||
                Item.Device is not iOSDevice device)
            {
                return DisplayableStatus.Error;
            }

            if (!loc.IsAvailable)
                return DisplayableStatus.Error;

            // The space check is skipped when the total size is unknown (zero or less) or the
            // estimate is zero. A missing AvailableBytes counts as 0. Example: an estimate of 40
            // GB against 30 GB free gives Error, and so does an estimate exactly equal to the free
            // space, because the test is >=.
            if (!(loc.TotalBytes <= 0) &&
                device.estimatedBackupSize() > 0 &&
                device.estimatedBackupSize() >= (ulong)loc.AvailableBytes.GetValueOrDefault())
            {
                return DisplayableStatus.Error;
            }

            return DisplayableStatus.Success;
        }

        #endregion

        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;

            var item = BackupLocationViewController?.SelectedItem;
            if (item != null)
            {
                CheckAvailableSpaceFor(item);
            }

            UpdateSaveDiscardButtons();
            
            UpdateInfoViewText();
        }

        /// <summary>
        /// Uses the item's Info sizes rather than TotalBytes/AvailableBytes, and warns at most once
        /// per item through the DidShowSpaceWarning flag kept on the item itself.
        /// </summary>
        private void CheckAvailableSpaceFor(BackupLocationItem backupLocationItem)
        {
            if (Item.Device is not iOSDevice device)
            {
                return;
            }

            if (backupLocationItem.IsAvailable &&
                !backupLocationItem.DidShowSpaceWarning &&
                backupLocationItem.Info.TotalSize > 0 &&
                device.estimatedBackupSize() > 0 &&
                device.estimatedBackupSize() >= (ulong)backupLocationItem.Info.AvailableFreeSpace)
            {
                var title = L10N.Localize("BackupLocationNotEnoughSpace_Title",
                    "volumename", backupLocationItem.Name);
                var message = L10N.Localize("BackupLocationNotEnoughSpace_Info", new Dictionary<string, string>
                {
                    { "volumename", backupLocationItem.Name },
                    { "devicename", device.name() },
                    { "backupsize", NORSANEXToolKit.bytesToHumanReadable(device.estimatedBackupSize()) },
                    { "freespace", NORSANEXToolKit.bytesToHumanReadable((ulong)backupLocationItem.Info.AvailableFreeSpace) }
                });

                DialogBoxWindow.ShowDialogBoxWarning(title, message);
                // Setting the flag after the dialog keeps a later reselect of the same item from
                // warning again.
                backupLocationItem.DidShowSpaceWarning = true;
            }
        }

        /// <summary>
        /// With no selection or no iOSDevice the method returns early, so the previous text stays.
        /// The three branches mirror GetStatus's unavailable, too-small and OK cases for the
        /// selected item.
        /// </summary>
        private void UpdateInfoViewText()
        {
            var item = BackupLocationViewController?.SelectedItem;
            if (item == null ||
                Item.Device is not iOSDevice device)
            {
                return;
            }

            if (!item.IsAvailable)
            {
                InfoViewController.Info = L10N.Localize("BackupLocationNotAvailable_Info");
                InfoViewController.DisplayStyle = InfoViewController.DisplayStyles.Error;
            }
            else if (item.TotalBytes > 0 &&
                device.estimatedBackupSize() > 0 &&
                device.estimatedBackupSize() >= (ulong)item.AvailableBytes.GetValueOrDefault())
            {
                InfoViewController.Info = L10N.Localize("BackupLocationNotEnoughSpace2_Info");
                InfoViewController.DisplayStyle = InfoViewController.DisplayStyles.Error;
            }
            else
            {
                InfoViewController.Info = L10N.Localize("WizardBackupLocation_Info", new Dictionary<string, string>
                {
                    { "volumename", item.Name }
                });
                InfoViewController.DisplayStyle = InfoViewController.DisplayStyles.Information;
            }

            // Info2 is written only for the Spyware kind; other kinds leave it as it was.
            if (Kind == DeviceSettingsViewController.Kind.Spyware)
            {
                InfoViewController.Info2 = L10N.Localize("BackupLocationSpywareExtraText_Info");
            }
        }

        /// <summary>
        /// A null selection compares unequal to any non-null root path, so it also enables the
        /// buttons; a non-iOSDevice leaves the flag unchanged.
        /// </summary>
        private void UpdateSaveDiscardButtons()
        {
            if (Saving)
            {
                EnableSaveAndDiscard = true;
                return;
            }

            var device = Item.Device as iOSDevice;

            if (device == null)
                return;

            EnableSaveAndDiscard = BackupLocationViewController?.SelectedItem?.Path != device.backupRootPath();
        }

        #region ISwitchable

        /// <summary>
        /// Leaving is refused while changes are unsaved or a save is running, since both keep
        /// EnableSaveAndDiscard true.
        /// </summary>
        public bool CanLeave()
        {
            return !EnableSaveAndDiscard;
        }

        #endregion
    }
}
