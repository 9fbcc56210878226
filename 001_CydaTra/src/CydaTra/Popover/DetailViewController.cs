/*
 * Drives a WPF popover that shows one device's info rows and a list of its backup versions, with a
 * second pane for notifications. The constructor builds both collections and runs an initial
 * Refresh. It then subscribes three notification observers and a messenger handler, and
 * DidDisappear removes all of these. ReloadBackups only clears the list and asks the device to
 * refresh its backup versions. The list itself is rebuilt by DidUpdate when the versioning manager
 * posts its update notification. Operation start and end notifications set Loading and, one second
 * later, trigger another refresh. Row item types and a device menu control are declared alongside.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using BetterDP;
using NORSANEX;
using NORSANEX.Notifications;
using NORSANEXToolKitNET;
using CydaTra.Helpers;
using static CydaTra.Helpers.IPC;
using CydaTra.Properties;
using CydaTra.Shared;
using Binding = System.Windows.Data.Binding;
using DateTime = System.DateTime;

namespace CydaTra.Popover
{
    using System.Collections.ObjectModel;
    using Application = System.Windows.Application;

    public partial class DetailViewController : UserControl
    {
        /// <summary>
        /// The device being shown. Every handler compares incoming uids against Item.Device, so it
        /// must be set before any observer fires.
        /// </summary>
        [DP]
        public MiniDeviceItem Item { get => this.Get<MiniDeviceItem>(); set => this.Set(value); }
        
        /// <summary>
        /// Last backupRootPath seen by RefreshInfos. A change in that path is what triggers an
        /// extra ReloadBackups.
        /// </summary>
        [DP]
        public string BackupLocation { get => this.Get<string>(); set => this.Set(value); }

        /// <summary>
        /// Set to the looking-for-disk text whenever a reload starts, and cleared to empty by
        /// DidUpdate once a matching update arrives.
        /// </summary>
        [DP]
        public string BackupErrorMessage { get => this.Get<string>(); set => this.Set(value); }

        [DP]
        public bool Loading { get => this.Get<bool>(); set => this.Set(value); }

        /// <summary>
        /// Pane flag, kept exclusive with ShowNotificationView by DidChangeDependencyProperty.
        /// </summary>
        [DP]
        public bool ShowBackupView { get => this.Get<bool>(); set => this.Set(value); }

        [DP]
        public bool ShowNotificationView { get => this.Get<bool>(); set => this.Set(value); }

        [DP]
        public ObservableCollection<DeviceInfoDetailItem> Infos { get => this.Get<ObservableCollection<DeviceInfoDetailItem>>(); set => this.Set(value); }

        /// <summary>
        /// Default view over Infos, the view that bindings share.
        /// </summary>
        [DP]
        public ICollectionView InfosCollection { get => this.Get<ICollectionView>(); set => this.Set(value); }

        [DP]
        public ObservableCollection<DeviceBackupItem> BackupItems { get => this.Get<ObservableCollection<DeviceBackupItem>>(); set => this.Set(value); }

        /// <summary>
        /// Sorted view over BackupItems, newest Date first (see the constructor).
        /// </summary>
        [DP]
        public ICollectionView BackupItemsCollection { get => this.Get<ICollectionView>(); set => this.Set(value); }

        /// <summary>
        /// True from drag enter until drag leave or drop.
        /// </summary>
        [DP]
        public bool Dragging { get => this.Get<bool>(); set => this.Set(value); }

        /// <summary>
        /// The three observers are kept only so DidDisappear can unsubscribe them.
        /// </summary>
        private GenericObserver BackupObserver { get; set; }

        private GenericObserver DeviceObserver { get; set; }

        private GenericObserver OperationObserver { get; set; }
        
        public DetailViewController(MiniDeviceItem item)
        {
            this.InitializeProperties();
            InitializeComponent();
            
            Item = item;
            Infos = new ObservableCollection<DeviceInfoDetailItem>();
            // GetDefaultView returns the view that bindings use for this collection, so settings
            // made on it reach the display.
            InfosCollection = CollectionViewSource.GetDefaultView(Infos);

            BackupItems = new ObservableCollection<DeviceBackupItem>();
            BackupItemsCollection = CollectionViewSource.GetDefaultView(BackupItems);

            // "Date" must match the DeviceBackupItem.Date property name. The order in which
            // DidUpdate adds rows therefore does not matter.
            BackupItemsCollection.SortDescriptions.Add(new SortDescription("Date", ListSortDirection.Descending));
            
            BackupErrorMessage = LookingForBackupDiskMessage;

            // Runs before the observers exist, so no update notification is handled here during
            // this first pass. With Infos still empty, RefreshInfos only records the path and
            // ReloadBackups runs once.
            Refresh();

            OperationObserver = new GenericObserver(OperationNotification, LegacyOperation.NotificationOperationStarted,
                LegacyOperation.NotificationOperationEnded);

            BackupObserver = new GenericObserver(DidUpdate, BackupVersioningManager.NotificationVersioningManagerDidUpdate);
            
            DeviceObserver = new GenericObserver(DeviceNotification,
                Device.NotificationDeviceInfosRefresh, DeviceManager.NotificationDeviceStatusChanged);
            
            // Start on the backup pane.
            ShowBackupView = true;

            var messenger = Messenger.MessengerFor("cydaTra");
            // With no messenger, UpdateInfoForDeviceWithUDID requests are simply not received.
            if (messenger != null)
            {
                messenger.Received += ApplicationNotification;
            }
        }

        public void DidDisappear()
        {
            // Removes every subscription made in the constructor. After the observers are nulled,
            // a second call is harmless because of the null-conditional calls.
            OperationObserver?.RemoveAllNotifications();
            BackupObserver?.RemoveAllNotifications();
            DeviceObserver?.RemoveAllNotifications();
            
            OperationObserver = null;
            BackupObserver = null;
            DeviceObserver = null;

            var messenger = Messenger.MessengerFor("cydaTra");
            if (messenger != null)
            {
                messenger.Received -= ApplicationNotification;
            }
        }

        private void ApplicationNotification(Messenger.MessageDictionary info)
        {
            // BeginInvoke queues the work on the UI thread without waiting, unlike the
            // Dispatcher.Invoke used by the other handlers.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (info.TryGetValue("UpdateInfoForDeviceWithUDID", out var udid))
                {
                    if (udid is string udidString)
                    {
                        // Acts only when the message carries a string UDID equal to this item's.
                        // It then refreshes the backup info and device infos and restarts the
                        // backup list.
                        if (Item.DeviceUDID == udidString)
                        {
                            Item.Device.getBackup().unsafePointer()?.refreshInfo();
                            Item.Device.refreshDeviceInfosASync();
                            ReloadBackups();
                        }
                    }
                }
            }));
        }
        
        public string LookingForBackupDiskMessage
        {
            get
            {
                // Falls back to an empty volume name when there is no BackupManager instance, and
                // to an empty device name when displayName is null.
                var volumeName = BackupManager.getInstance()?.getBackupLocationVolumeName(Item.Device.backupRootPath()) ?? "";
                var deviceName = Item.Device.displayName() ?? "";
                // The volumename and devicename entries fill the matching placeholders of the
                // localized title.
                return L10N.Localize("LookingForBackupLocation_Title", new Dictionary<string, string>()
                {
                    {"volumename", volumeName},
                    {"devicename", deviceName} 
                });
            }
        }

        public void Refresh()
        {
            // RefreshInfos may already call ReloadBackups when the path changed, so a refresh can
            // reload backups twice.
            RefreshInfos();
            ReloadBackups();
        }

        public void ShowBackups()
        {
            ShowBackupView = true;
        }

        public void ShowNotifications()
        {
            ShowNotificationView = true;
        }

        /// <summary>
        /// Keeps the two pane flags exclusive. Turning one on turns the other off, while turning
        /// one off changes nothing, so both may be false at once.
        /// </summary>
        protected virtual void DidChangeDependencyProperty(string name, object value)
        {
            if (name == "ShowNotificationView" && (bool) value)
            {
                ShowBackupView = false;
            } 
            else if (name == "ShowBackupView" && (bool) value)
            {
                ShowNotificationView = false;
            }
        }

        private void DidUpdate(Notification notification)
        {
            // Updates without a DeviceUID entry are ignored.
            if (!notification.Infos.ContainsKey("DeviceUID"))
            {
                return;
            }

            var uid = (string)(notification.Infos["DeviceUID"] as StringObject);
            
            Dispatcher.Invoke(new Action(() => {
                // Matches either the device's own uid or the uid of its backup, so updates keyed
                // by either one refresh this list.
                if (uid != null && (Item.Device.uid() == uid || Item.Device.getBackup().unsafePointer()?.uid() == uid))
                {
                    // Model icon used as a placeholder until the per-backup icon arrives.
                    var icon = DeviceIcon.ModelIcon(Item.Device);
                    var manager = BackupVersioningManager.versioningManagerForDevice(Item.Device).unsafePointer();
                    
                    // The message and list are cleared before the manager check. With no manager,
                    // the pane is left empty with no message.
                    BackupErrorMessage = "";
                    BackupItems.Clear();
                    Loading = false;
                
                    if (manager == null)
                    {
                        return;
                    }
                    
                    // The main backup gets its own row only when no main archive exists. The
                    // versioned backups are listed in every case.
                    if (manager.mainBackupArchive() == null)
                    {
                        var mainBackup = manager.mainBackup();
                        if (mainBackup != null)
                        {
                            var date = mainBackup.unixTimestamp().FromUnixTimestamp();
                            var item = new DeviceBackupItem()
                            {
                                Title = Item.DateFormatter.Convert(date),
                                Subtitle = Labels.SubtitleForVersionedBackup(mainBackup),
                                Icon = icon,
                                Date = date,
                                Info = new VersionedBackupInfo(mainBackup),
                            };

                            // The callback captures this row and replaces its icon whenever the
                            // image is ready. Because the row is a DependencyObject, a bound view
                            // sees the change.
                            DeviceIcon.Icon(Item.Device, mainBackup, Dispatcher, image =>
                            {
                                item.Icon = image;
                            });
                            BackupItems.Add(item);
                        }
                    }
                    // One row per versioned backup, built the same way as the main backup row.
                    foreach (var info in manager.versionedBackups())
                    {
                        var date = info.unixTimestamp().FromUnixTimestamp();
                        var item = new DeviceBackupItem()
                        {
                            Title = Item.DateFormatter.Convert(date),
                            Subtitle = Labels.SubtitleForVersionedBackup(info),
                            Icon = icon,
                            Date = date,
                            Info = new VersionedBackupInfo(info),
                        };

                        DeviceIcon.Icon(Item.Device, info, Dispatcher, image =>
                        {
                            item.Icon = image;
                        });
                        BackupItems.Add(item);
                    }
                }
            }));
        }

        private void DeviceNotification(Notification notification)
        {
            // Ignores notifications without a device entry, or whose entry is not a Device.
            if (!notification.Infos.ContainsKey(DeviceManager.NotificationInfoKeyDevice))
            {
                return;
            }
            if (!(notification.Infos[DeviceManager.NotificationInfoKeyDevice] is Device device))
            {
                return;
            }
                
            Dispatcher.Invoke(new Action(() => {
                // Only this popover's device matters. Both subscribed notification names lead to
                // the same RefreshInfos.
                if (device.uid() != Item.Device.uid())
                {
                    return;
                }
                if (notification.Name == DeviceManager.NotificationDeviceStatusChanged ||
                    notification.Name == Device.NotificationDeviceInfosRefresh)
                {
                    RefreshInfos();
                }
            }));
        }
        private void OperationNotification(Notification notification)
        {
            // Ignores notifications without an operation entry, or whose entry is not a
            // LegacyOperation.
            if (!notification.Infos.ContainsKey(LegacyOperation.NotificationInfoKeyOperation))
            {
                return;
            }

            if (!(notification.Infos[LegacyOperation.NotificationInfoKeyOperation] is LegacyOperation operation))
            {
                return;
            }
                
            Dispatcher.Invoke(new Action(() => {
                // Both started and ended notifications for this device take this path. Each
                // creates its own timer, so each produces one delayed refresh.
                if (operation.deviceUID() != Item.Device.uid())
                {
                    return;
                }

                Loading = true;
                    
                // Delays the refresh by one second after the operation notification.
                var updateTimer = new System.Windows.Threading.DispatcherTimer()
                {
                    Interval = TimeSpan.FromSeconds(1)
                };
                updateTimer.Tick += (o, a) =>
                {
                    // Stopping on the first tick makes the timer fire once. The handler then
                    // clears Loading and requests fresh backup versions and infos.
                    updateTimer.Stop();
                    Loading = false;
                    
                    BackupErrorMessage = LookingForBackupDiskMessage;
                    Item.Device.refreshBackupVersionsASync();
                    RefreshInfos();
                };
                updateTimer.Start();
            }));
        }
        
        private void RefreshInfos()
        {
            // There are situations where backupRootPath() is not available yet, we add the update method so we don't miss it when
            // it happens
            if (BackupLocation == null || BackupLocation.Length == 0)
            {
                // On the first refresh (no info rows yet) the path is only recorded, because the
                // constructor calls ReloadBackups next. A path that appears later reloads them.
                BackupLocation = Item.Device.backupRootPath();
                if (Infos.Count > 0 && BackupLocation?.Length > 0)
                {
                    ReloadBackups();
                }
            } else if (Item.Device.backupRootPath() != BackupLocation)
            {
                // The path differs from the recorded one, for example after the backup volume
                // changed, so the new path is stored and the backups reload.
                BackupLocation = Item.Device.backupRootPath();
                ReloadBackups();
            }
            
            var desiredInfos = new List<DeviceInfoDetailItem>();

            var device = Item.Device;
            // Converted even when no backup exists. It is only shown when timeLastBackup is above
            // zero.
            var timestamp = device.timeLastBackup().FromUnixTimestamp();
            var description = device.description();
            // A timeLastBackup of 0 shows the NoBackup_Info text instead of a date.
            var backupTime = device.timeLastBackup() > 0 ? Item.DateFormatter.Convert(timestamp) : L10N.Localize("NoBackup_Info");
            // Fills the count placeholder, e.g. "3" for three backups.
            var backupCount = L10N.Localize("BackupCount_Label", "count", device.totalBackups().ToString());
            // Null when the size is zero, which keeps the size row out.
            var backupSize = device.totalBackupSize() > 0 ? device.totalBackupSize().bytesToHumanReadable() : null;
            var backupDriveName = device.backupVolumeName();
            var encrypted = device.backupEncrypted();

            // Model and last-backup rows always appear. Count, encryption and size rows are added
            // only when they apply. For example, three unencrypted backups with a size above zero
            // give four rows.
            desiredInfos.Add(new DeviceInfoDetailItem()
            {
                Text = description,
                Icon = ViewKit.UISymbols.DeviceIph14_Stroke_Template,
                Tooltip = L10N.Localize("DeviceModel_Label")
            });
            desiredInfos.Add(new DeviceInfoDetailItem()
            {
                Text = backupTime,
                Icon = ViewKit.UISymbols.BackupTime_Stroke_Template,
                Tooltip = L10N.Localize("LastBackup_Label")
            });
            if (device.totalBackups() > 0)
            {
                desiredInfos.Add(new DeviceInfoDetailItem()
                {
                    Text = backupCount,
                    Icon = ViewKit.UISymbols.BackupNumber_Stroke_Template,
                    Tooltip = L10N.Localize("NumberOfBackups_Label")
                });
            }
            if (encrypted)
            {
                desiredInfos.Add(new DeviceInfoDetailItem()
                {
                    Text = L10N.Localize("BackupEncrypted(Status)_Label"),
                    Icon = ViewKit.UISymbols.Encryption_Stroke_Template,
                    Tooltip = L10N.Localize("BackupEncryption(Noun)_Title")
                });
            }
            // Shows the backup volume name followed by the human-readable size in parentheses.
            if (device.totalBackupSize() > 0 && backupSize != null)
            {
                desiredInfos.Add(new DeviceInfoDetailItem()
                {
                    Text = L10N.Localize(backupDriveName + " (" + backupSize + ")"),
                    Icon = ViewKit.UISymbols.Folder_Stroke_Template,
                    Tooltip = L10N.Localize("BackupSize_Label")
                });
            }

            // The list is rebuilt in full on each refresh, not diffed.
            Infos.Clear();
            desiredInfos.ForEach(Infos.Add);
        }

        /// <summary>
        /// Empties the list and shows the looking-for-disk message. It then asks the device to
        /// refresh its backup versions and leaves refilling the list to DidUpdate.
        /// </summary>
        private void ReloadBackups()
        {
            Loading = true;
            BackupItems.Clear();
            Loading = false;

            BackupErrorMessage = LookingForBackupDiskMessage;
            Item.Device.refreshBackupVersionsASync();
        }

        /// <summary>
        /// The clicked button's Tag carries its backup row. The device found for that backup is
        /// passed to the restore wizard, even if the lookup gives null.
        /// </summary>
        private void RestoreBackupItem(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button button))
            {
                return;
            }

            if (!(button.Tag is DeviceBackupItem item))
            {
                return;
            }

            var device = BackupManager.getInstance()?.deviceForVersionedBackupInfo(item.Info).unsafePointer()?.ConvertToType<iOSDevice>();
            (Application.Current.MainWindow as MainWindow)?.ShowRestoreWizard(device);
        }

        /// <summary>
        /// Opens the main window on the backup version held in the button's Tag row.
        /// </summary>
        private void ShowBackupItem(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button button))
            {
                return;
            }

            if (!(button.Tag is DeviceBackupItem item))
            {
                return;
            }
            (Application.Current.MainWindow as MainWindow)?.LaunchcydaTraWithVersion(item.Info);
        }

        /// <summary>
        /// Command handler variants of ShowBackups and ShowNotifications.
        /// </summary>
        private void ShowBackups(ExecutedRoutedEventArgs e)
        {
            ShowBackupView = true;
        }
        
        private void ShowNotifications(ExecutedRoutedEventArgs e)
        {
            ShowNotificationView = true;
        }

        /// <summary>
        /// Deletes the device's backup. The list updates only through later notifications.
        /// </summary>
        private void DeleteBackups(object sender, RoutedEventArgs e)
        {
            Item.Device.deleteBackup();
        }

        /// <summary>
        /// Clears the item's notifications for the notification pane.
        /// </summary>
        private void ClearNotifications(object sender, RoutedEventArgs e)
        {
            Item.RemoveAllNotifications();
        }

        private void GridDragEnter(object sender, DragEventArgs e)
        {
            Dragging = true;
            // Marking the event handled stops it from routing further up the tree.
            e.Handled = true;
        }

        private void GridDragLeave(object sender, DragEventArgs e)
        {
            Dragging = false;
            e.Handled = true;
        }

        /// <summary>
        /// Clears the drag flag and hands the dropped file paths, with the device, to the quick
        /// transfer wizard.
        /// </summary>
        private void GridDrop(object sender, DragEventArgs e)
        {
            Dragging = false;
            e.Handled = true;
            (Application.Current.MainWindow as MainWindow)?.ShowQuickTransferWizard(Item.Device, e.GetFilePaths());
        }
    }
    
    /// <summary>
    /// One row in the backup list. Date is the sort key of BackupItemsCollection, and Icon may be
    /// replaced after the row is shown.
    /// </summary>
    public class DeviceBackupItem : DependencyObject
    {
        public DeviceBackupItem()
        {
            this.InitializeProperties();
        }
        
        [DP]
        public string Title { get => this.Get<string>(); set => this.Set(value); }
        
        [DP]
        public string Subtitle { get => this.Get<string>(); set => this.Set(value); }
        
        [DP]
        public ImageSource Icon { get => this.Get<ImageSource>(); set => this.Set(value); }
        
        [DP]
        public DateTime Date { get => this.Get<DateTime>(); set => this.Set(value); }
        
        [DP]
        public VersionedBackupInfo Info { get => this.Get<VersionedBackupInfo>(); set => this.Set(value); }
    }

    public partial class DeviceMenu : UserControl
    {
        /// <summary>
        /// Standard registered properties with defaults of null and false, for the device menu
        /// control.
        /// </summary>
        public static DependencyProperty ItemProperty = DependencyProperty.Register(nameof(Item), typeof(MiniDeviceItem), typeof(DeviceMenu), new PropertyMetadata(null));
    
        public MiniDeviceItem Item
        {
            get { return GetValue(ItemProperty) as MiniDeviceItem; }
            set { SetValue(ItemProperty, value); }
        }

        public static DependencyProperty HasBackupOperationProperty = DependencyProperty.Register(nameof(HasBackupOperation), typeof(bool), typeof(DeviceMenu), new PropertyMetadata(false));

        public bool HasBackupOperation
        {
            get { return (bool) GetValue(HasBackupOperationProperty); }
            set { SetValue(HasBackupOperationProperty, value); }
        }

        public static DependencyProperty HasBatteryInfoProperty = DependencyProperty.Register(nameof(HasBatteryInfo), typeof(bool), typeof(DeviceMenu), new PropertyMetadata(false));

        public bool HasBatteryInfo
        {
            get { return (bool) GetValue(HasBatteryInfoProperty); }
            set { SetValue(HasBatteryInfoProperty, value); }
        }

        public DeviceMenu()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// One row for a device notification, holding its date, text, device name and icon.
    /// </summary>
    public class DeviceNotificationItem : DependencyObject
    {
        public DeviceNotificationItem()
        {
            this.InitializeProperties();
        }

        [DP]
        public DateTime Date { get => this.Get<DateTime>(); set => this.Set(value); }

        [DP]
        public string Text { get => this.Get<string>(); set => this.Set(value); }

        [DP]
        public string DeviceName { get => this.Get<string>(); set => this.Set(value); }
        
        [DP]
        public ImageSource Icon { get => this.Get<ImageSource>(); set => this.Set(value); }
    }
}
