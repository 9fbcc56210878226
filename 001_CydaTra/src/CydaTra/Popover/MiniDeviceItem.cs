using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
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
using DevKit.Functional;
using CydaTra.Shared;
using static CydaTra.Shared.StringConstants;
using static CydaTra.Shared.VTConst;
using ValueTransformers;

namespace CydaTra.Popover
{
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
            InitializeProperties();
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
        [DP] public DeviceItem Item { get; set; }
        [DP] public string Title { get; set; }
        [DP] public string Subtitle { get; set; }
        [DP] public string OperationMessage { get; set; }
        [DP] public DateTimeToString DateFormatter { get; set; }
        [DP] public ObservableCollection<DeviceNotificationItem> Notifications { get; set; }
        [DP] public ICollectionView NotificationsCollection { get; set; }
        [DP] public bool HasUnreadNotifications { get; set; }
        [DP] public bool Loading { get; set; }
        [DP] public Operation Operation { get; set; }
        [DP] public bool OperationIsIndeterminate { get; set; }
        [DP] public double Progress { get; set; }
        [DP] public double ProgressMax { get; set; }
        [DP] public double ProgressMin { get; set; }
        [DP] public long SortIndex { get; set; }
        [DP] public BatteryViewController BatteryViewController { get; set; }
        [DP] public bool Dragging { get; set; }
        #endregion
    }
}
