using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Data;
using NORSANEX;
using Lottie;
using CydaTra;
using BetterDP;
using DevKit;
using CydaTra.Shared;
using static CydaTra.Shared.StringConstants;
using static CydaTra.Shared.VTConst;
using ValueTransformers;

namespace CydaTra.Popover
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// Holds one phone's state for the panel; each phone has its own notification list, progress
    /// and battery view.
    /// </summary>
    public class MiniDeviceItem : DependencyObject
    {
        public MiniDeviceItem(iOSDevice device)
        {
            // Runs before any property is assigned, since every [DP] property below is backed by a
            // dependency property.
            this.InitializeProperties();
            DeviceUDID = device.udid();
            this.Device = device;

            Notifications = new ObservableCollection<DeviceNotificationItem>();
            // The default view is shared per collection, so other views built from Notifications
            // see the same sort and filter.
            NotificationsCollection = CollectionViewSource.GetDefaultView(Notifications);
        }

        public void AddNotification(DeviceNotificationItem notification)
        {
            Notifications.Add(notification);
            // Only adding sets the unread flag; removing or clearing never resets it, so callers
            // clear it themselves.
            HasUnreadNotifications = true;
        }

        public void RemoveNotification(DeviceNotificationItem notification)
        {
            Notifications.Remove(notification);
        }

        public void RemoveAllNotifications()
        {
            // Clear raises a single Reset change rather than one removal per item.
            Notifications.Clear();
        }

        public string DeviceUDID { get; private set; }

        public iOSDevice Device { get; private set; }

        #region DP
        [DP] public DeviceItem Item { get => this.Get<DeviceItem>(); set => this.Set(value); }
        [DP] public string Title { get => this.Get<string>(); set => this.Set(value); }
        [DP] public string Subtitle { get => this.Get<string>(); set => this.Set(value); }
        [DP] public string OperationMessage { get => this.Get<string>(); set => this.Set(value); }
        [DP] public DateTimeToString DateFormatter { get => this.Get<DateTimeToString>(); set => this.Set(value); }
        [DP] public ObservableCollection<DeviceNotificationItem> Notifications { get => this.Get<ObservableCollection<DeviceNotificationItem>>(); set => this.Set(value); }
        [DP] public ICollectionView NotificationsCollection { get => this.Get<ICollectionView>(); set => this.Set(value); }
        [DP] public bool HasUnreadNotifications { get => this.Get<bool>(); set => this.Set(value); }
        [DP] public bool Loading { get => this.Get<bool>(); set => this.Set(value); }
        [DP] public Operation Operation { get => this.Get<Operation>(); set => this.Set(value); }
        [DP] public bool OperationIsIndeterminate { get => this.Get<bool>(); set => this.Set(value); }
        [DP] public double Progress { get => this.Get<double>(); set => this.Set(value); }
        [DP] public double ProgressMax { get => this.Get<double>(); set => this.Set(value); }
        [DP] public double ProgressMin { get => this.Get<double>(); set => this.Set(value); }
        [DP] public long SortIndex { get => this.Get<long>(); set => this.Set(value); }
        [DP] public BatteryViewController BatteryViewController { get => this.Get<BatteryViewController>(); set => this.Set(value); }
        [DP] public bool Dragging { get => this.Get<bool>(); set => this.Set(value); }
        #endregion
    }
}
