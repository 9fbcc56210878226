using System;
using System.Collections.Generic;
using System.Windows.Threading;
using NORSANEX;
using NORSANEX.Notifications;

namespace CydaTra
{
    /// <summary>
    /// A notification for views: its name, the device item it is about and who posted it.
    /// </summary>
    public class UINotification
    {
        public string Name { get; }
        public DeviceItem Item { get; }
        public object Sender { get; }

        public UINotification(string name, DeviceItem item, object sender)
        {
            Name = name;
            Item = item;
            Sender = sender;
        }
    }

    /// <summary>
    /// Notifications between views, each delivered on the dispatcher its receiver registered
    /// with. StartObserving turns toolkit notifications into such notifications.
    /// </summary>
    public static class UINotifications
    {
        public const string BackupLocationsRefreshed = "BackupLocationsRefreshed";

        class Registration
        {
            public string Name;
            public WeakReference Owner;
            public Dispatcher Dispatcher;
            public Action<UINotification, DeviceItem> Handler;
        }

        static readonly List<Registration> Registrations = new List<Registration>();
        static GenericObserver Observer;
        static readonly Dictionary<string, string> BackupRootPaths = new Dictionary<string, string>();

        /// <summary>
        /// A device's refreshed infos include its backup location: when that location changed,
        /// views listing backup locations are told to reload.
        /// </summary>
        public static void StartObserving()
        {
            if (Observer != null)
                return;
            Observer = new GenericObserver(n =>
            {
                if (n.Infos.TryGetValue(DeviceManager.NotificationInfoKeyDevice, out var value) && value.ConvertToType<Device>() is Device device && BackupRootPathChanged(device))
                    Post(BackupLocationsRefreshed, DeviceItemProvider.Shared.ItemForDevice(device), n.Sender);
            }, Device.NotificationDeviceInfosRefresh);
        }

        static bool BackupRootPathChanged(Device device)
        {
            var path = device.ConvertToType<iOSDevice>()?.backupRootPath();
            lock (BackupRootPaths)
            {
                var known = BackupRootPaths.TryGetValue(device.uid(), out var last);
                BackupRootPaths[device.uid()] = path;
                return known && last != path;
            }
        }

        public static void Register(string name, object owner, Dispatcher dispatcher, Action<UINotification, DeviceItem> handler)
        {
            lock (Registrations)
                Registrations.Add(new Registration { Name = name, Owner = new WeakReference(owner), Dispatcher = dispatcher, Handler = handler });
        }

        public static void Unregister(string name, object owner)
        {
            lock (Registrations)
                Registrations.RemoveAll(r => r.Name == name && (r.Owner.Target == owner || !r.Owner.IsAlive));
        }

        public static void Post(string name, DeviceItem item, object sender = null)
        {
            var notification = new UINotification(name, item, sender);
            List<Registration> receivers;
            lock (Registrations)
            {
                Registrations.RemoveAll(r => !r.Owner.IsAlive);
                receivers = Registrations.FindAll(r => r.Name == name);
            }
            foreach (var r in receivers)
            {
                if (r.Dispatcher == null || r.Dispatcher.CheckAccess())
                    r.Handler(notification, item);
                else
                    r.Dispatcher.BeginInvoke(r.Handler, notification, item);
            }
        }
    }
}
