using System.Collections.Generic;
using NORSANEX;
using NORSANEX.Notifications;

namespace CydaTra
{
    /// <summary>
    /// One device as the settings pages, menus and wizards see it; there is one item per device
    /// uid (see DeviceItemProvider).
    /// </summary>
    public partial class DeviceItem
    {
        public Device Device { get; internal set; }

        internal DeviceItem(Device device)
        {
            Device = device;
        }
    }

    /// <summary>
    /// Keeps the DeviceItem of every device the toolkit reports, so all views share one item per
    /// device.
    /// </summary>
    public class DeviceItemProvider
    {
        public static DeviceItemProvider Shared { get; } = new DeviceItemProvider();

        readonly Dictionary<string, DeviceItem> Items = new Dictionary<string, DeviceItem>();
        GenericObserver Observer;

        /// <summary>
        /// Starts the toolkit's device discovery and follows devices appearing and going away.
        /// </summary>
        public void Start()
        {
            lock (Items)
            {
                if (Observer != null)
                    return;
                Observer = new GenericObserver(DeviceNotification, DeviceManager.NotificationDeviceAvailable, DeviceManager.NotificationDeviceRemoved);
            }
            DeviceManager.getInstance();
        }

        void DeviceNotification(Notification notification)
        {
            if (!notification.Infos.TryGetValue(DeviceManager.NotificationInfoKeyDevice, out var value))
                return;
            var device = value.ConvertToType<Device>();
            if (device == null)
                return;
            if (notification.Name == DeviceManager.NotificationDeviceRemoved)
            {
                lock (Items)
                    Items.Remove(device.uid());
            }
            else
            {
                ItemForDevice(device);
            }
        }

        /// <summary>
        /// The item for the device, made on first request; a newer device object of the same uid
        /// replaces the one the item holds.
        /// </summary>
        public DeviceItem ItemForDevice(Device device)
        {
            if (device == null)
                return null;
            lock (Items)
            {
                if (Items.TryGetValue(device.uid(), out var item))
                {
                    item.Device = device;
                    return item;
                }
                item = new DeviceItem(device);
                Items[device.uid()] = item;
                return item;
            }
        }

        /// <summary>
        /// The item of a known device by its uid or UDID, or null.
        /// </summary>
        public DeviceItem ItemForDeviceUDID(string udid)
        {
            lock (Items)
            {
                if (Items.TryGetValue(udid, out var item))
                    return item;
                foreach (var each in Items.Values)
                {
                    if ((each.Device as iOSDevice)?.udid() == udid)
                        return each;
                }
                return null;
            }
        }
    }
}
