using System.CodeDom;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Linq.Expressions;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Media.Animation;
using System;
using System.Windows;
using System.Windows.Controls;
using BetterDP;
using NORSANEX;
using Lottie;
using DevKit;
using ValueTransformers;
using static CydaTra.Shared.StringConstants;
using static CydaTra.Shared.VTConst;

namespace CydaTra.Popover
{
    using System.Collections.ObjectModel;

    public partial class NotificationViewController : UserControl, IDisposable
    {
        /// <summary>
        /// collectionView must enumerate DeviceNotificationItem objects, since Refresh casts every
        /// element to that type.
        /// </summary>
        public NotificationViewController(ICollectionView collectionView, ObservableCollection<MiniDeviceItem> items)
        {
            this.InitializeProperties();
            InitializeComponent();

            NotificationsCollectionSource = collectionView;
            DeviceItems = items;
            // Subscribed until Dispose; without Dispose the source keeps this control alive.
            NotificationsCollectionSource.CollectionChanged += SourceCollectionChanged;
            Refresh();
        }

        void SourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any change, including a Reset from clearing, rebuilds the whole list instead of
            // applying the single change.
            Refresh();
        }

        void ClearNotifications(object sender, RoutedEventArgs e)
        {
            foreach (var item in DeviceItems)
            {
                // Reset before clearing, since removing notifications does not touch the unread
                // flag.
                item.HasUnreadNotifications = false;
                item.RemoveAllNotifications();
            }
            (Application.Current.MainWindow as MainWindow)?.PopoverContentViewController.HideDetailView();
        }

        void Refresh()
        {
            // A new collection and view each time, so bindings to Notifications and
            // NotificationsCollection are replaced rather than edited.
            Notifications = new ObservableCollection<DeviceNotificationItem>();
            NotificationsCollection = CollectionViewSource.GetDefaultView(Notifications);
            // Newest first: a notification dated today lists above one from yesterday, whatever
            // order the source holds.
            NotificationsCollection.SortDescriptions.Add(new SortDescription("Date", ListSortDirection.Descending));

            foreach (var item in NotificationsCollectionSource)
            {
                Notifications.Add((DeviceNotificationItem)item);
            }
        }

        #region DP
        [DP] public ObservableCollection<MiniDeviceItem> DeviceItems { get => this.Get<ObservableCollection<MiniDeviceItem>>(); set => this.Set(value); }
        [DP] public ICollectionView NotificationsCollectionSource { get => this.Get<ICollectionView>(); set => this.Set(value); }
        [DP] public ObservableCollection<DeviceNotificationItem> Notifications { get => this.Get<ObservableCollection<DeviceNotificationItem>>(); set => this.Set(value); }
        [DP] public ICollectionView NotificationsCollection { get => this.Get<ICollectionView>(); set => this.Set(value); }
        #endregion

        #region IDisposable
        bool Disposed { get; set; }

        protected virtual void Dispose(bool disposing)
        {
            if (Disposed) 
            { 
                return; 
            }

            // Set before unsubscribing so a second Dispose call returns at once and never
            // unsubscribes twice.
            Disposed = true;

            if (disposing)
            {
                NotificationsCollectionSource.CollectionChanged -= SourceCollectionChanged;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
