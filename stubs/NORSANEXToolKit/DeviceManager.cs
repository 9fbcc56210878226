// Stand-in for the NORSANEX device toolkit: the device list (read from StandInDevices.xml) and the
// backups on this computer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using NORSANEX.Notifications;

namespace NORSANEX
{
    public class DeviceManager
    {
        public static string NotificationDeviceAvailable = "NORSANEXNotificationDeviceAvailable";
        public static string NotificationDeviceRemoved = "NORSANEXNotificationDeviceRemoved";
        public static string NotificationDeviceStatusChanged = "NORSANEXNotificationDeviceStatusChanged";
        public static string NotificationDeviceConnectionFailed = "NORSANEXNotificationDeviceConnectionFailed";
        public static string NotificationSelectDevice = "NORSANEXNotificationSelectDevice";
        public static string NotificationInfoKeyDevice = "NORSANEXInfoKeyDevice";

        static readonly object InstanceLock = new object();
        static DeviceManager Instance;

        internal readonly List<Device> Devices = new List<Device>();

        public static DeviceManager getInstance()
        {
            lock (InstanceLock)
            {
                if (Instance == null)
                {
                    Instance = new DeviceManager();
                    Instance.Load(Path.Combine(Path.GetDirectoryName(typeof(DeviceManager).Assembly.Location), "StandInDevices.xml"));
                }
                return Instance;
            }
        }

        /// <summary>
        /// The devices of the data file are discovered a moment after the manager starts, one
        /// NotificationDeviceAvailable each.
        /// </summary>
        void Load(string path)
        {
            var document = new XmlDocument();
            document.Load(path);
            foreach (XmlElement element in document.DocumentElement.SelectNodes("device"))
            {
                var device = DeviceFromElement(element);
                lock (Devices)
                {
                    Devices.Add(device);
                }
                ToolKitThread.After(800, () =>
                {
                    if (device.Reachability == Device.ReachabilityStatus.ReachabilityStatusInitialising)
                    {
                        device.Reachability = Enum.TryParse(element.GetAttribute("reachability"), out Device.ReachabilityStatus reachability) ? reachability : Device.ReachabilityStatus.VPN;
                    }
                    ToolKitThread.Post(NotificationDeviceAvailable, device, device.DeviceInfos());
                    // An unpaired device asks the user to trust this computer on it.
                    if (TypeHelper.isiOSPairingDevice(device))
                    {
                        ScreenData.Post(device, "genericScreen", "TrustComputer", true);
                    }
                });
            }
        }

        static iOSDevice DeviceFromElement(XmlElement e)
        {
            string text(string name) => e.GetAttribute(name);
            bool flag(string name) => text(name) == "true";
            ulong number(string name) => ulong.TryParse(text(name), out var value) ? value : 0;

            var isBackup = text("type") == "iOSBackup";
            var device = isBackup ? new iOSBackupDevice() : new iOSDevice();
            device.Uid = text("uid");
            device.Udid = text("udid");
            device.Name = text("name");
            device.Description = text("description");
            device.ProductType = text("productType");
            device.DeviceClass = text("deviceClass");
            device.OSVersionString = text("osVersion");
            device.SerialNumber = text("serialNumber");
            device.GroupName = text("group");
            device.DeviceType = isBackup ? Device.Type.iOSBackup : Device.Type.iOS;
            device.DeviceKind = isBackup ? Device.Kind.MobileBackup : Device.Kind.Device_Unknown;
            device.DeviceState = text("paired") == "false" ? Device.State.Device_Unpaired : Device.State.Device_Paired;
            device.DeviceStatus = isBackup ? Device.Status.Disconnected : Device.Status.Connected;
            device.Reachability = isBackup ? Device.ReachabilityStatus.Unreachable : Device.ReachabilityStatus.ReachabilityStatusInitialising;
            device.BatteryCapacity = int.TryParse(text("battery"), out var battery) ? battery : -1;
            device.BatteryMaxCharge = double.TryParse(text("maxCharge"), NumberStyles.Float, CultureInfo.InvariantCulture, out var maxCharge) ? maxCharge : 0;
            device.Health = Enum.TryParse(text("health"), out iOSDevice.BatteryHealth health) ? health : iOSDevice.BatteryHealth.Unknown;
            device.Charging = flag("charging");
            device.WiFi = flag("wifi");
            device.OpenAtLaunch = flag("openAtLaunch");
            device.LaunchWhenUSB = flag("launchWhenUSB");
            device.LowBattery = (ushort)number("lowBattery");
            device.BackupRootPath = text("backupRoot").Length > 0 ? Environment.ExpandEnvironmentVariables(text("backupRoot")) : BackupManager.defaultBackupRootPath();
            device.BackupPassword = text("password");
            device.LastBackupEncrypted = flag("encrypted");
            device.EstimatedSize = number("estimatedSize");
            device.BackedUpHere = flag("backedUpHere");
            device.BackupVersion = (int)number("backupVersion");

            if (e.SelectSingleNode("autoBackup") is XmlElement auto)
            {
                device.AutoBackup = new TaskInfo
                {
                    Frequency = ulong.Parse(auto.GetAttribute("frequency")),
                    From = ushort.Parse(auto.GetAttribute("from")),
                    To = ushort.Parse(auto.GetAttribute("to")),
                    LaunchWhenUSB = auto.GetAttribute("launchWhenUSB") == "true",
                    MinimumBattery = ushort.Parse(auto.GetAttribute("minBattery")),
                };
            }
            foreach (XmlElement gauge in e.SelectNodes("gauge"))
            {
                device.GasGauge.Add(new String_String_Pair(gauge.GetAttribute("key"), gauge.GetAttribute("value")));
            }
            foreach (XmlElement line in e.SelectNodes("syslog"))
            {
                device.SyslogSample.Add(line.InnerText.Trim());
            }
            foreach (XmlElement backup in e.SelectNodes("backup"))
            {
                var time = DateTimeOffset.Parse(backup.GetAttribute("time"), CultureInfo.InvariantCulture).ToUnixTimeSeconds();
                var reason = Enum.TryParse(backup.GetAttribute("reason"), out VersionedBackupInfo.VersionedBackupReason r) ? r : VersionedBackupInfo.VersionedBackupReason.Manual;
                device.Backups.Add(new VersionedBackupInfo(device.Uid, time, ulong.Parse(backup.GetAttribute("size")), reason, device.LastBackupEncrypted));
            }
            device.Backup = isBackup ? (iOSBackupDevice)device : new iOSBackupDevice
            {
                Backups = device.Backups,
                Owner = device,
                Uid = device.Uid + "-backup",
                Udid = device.Udid,
                Name = device.Name,
                Description = device.Description,
                ProductType = device.ProductType,
                DeviceType = Device.Type.iOSBackup,
                DeviceKind = Device.Kind.MobileBackup,
                DeviceStatus = Device.Status.Disconnected,
                Reachability = Device.ReachabilityStatus.Unreachable,
                BackupRootPath = device.BackupRootPath,
                BackupVersion = device.BackupVersion,
                LastBackupEncrypted = device.LastBackupEncrypted,
                BackedUpHere = device.BackedUpHere,
            };
            device.Backup.Backup = device.Backup;
            return device;
        }

        internal iOSDevice DeviceForUID(string uid)
        {
            lock (Devices)
            {
                return Devices.OfType<iOSDevice>().FirstOrDefault(o => o.Uid == uid || o.Backup?.Uid == uid);
            }
        }

        internal void Remove(Device device)
        {
            lock (Devices)
            {
                if (!Devices.Remove(device))
                {
                    return;
                }
            }
            (device as iOSDevice)?.stopListeningSyslogASync();
            (device as iOSDevice)?.stopObservingDeviceInfo();
            device.DeviceStatus = Device.Status.Disconnected;
            ToolKitThread.Post(NotificationDeviceRemoved, device, device.DeviceInfos());
        }

        public void refreshAllConnectedDevicesInfo()
        {
            lock (Devices)
            {
                foreach (var device in Devices.Where(o => o.DeviceStatus != Device.Status.Disconnected))
                {
                    device.PostInfosRefresh();
                }
            }
        }

        /// <summary>
        /// A disk-mode iPod mounted at mountPoint joins the device list until it is unregistered.
        /// </summary>
        public void registeriPodDevice(string serial, string name, string mountPoint)
        {
            var device = new Device
            {
                Uid = serial,
                Udid = serial,
                Name = name,
                Description = mountPoint,
                ProductType = "iPod",
                DeviceType = Device.Type.Undefined,
                DeviceStatus = Device.Status.USB,
                Reachability = Device.ReachabilityStatus.VPN,
            };
            lock (Devices)
            {
                Devices.Add(device);
            }
            ToolKitThread.Post(NotificationDeviceAvailable, device, device.DeviceInfos());
        }

        public void unregisteriPodDevice(string serial)
        {
            Device device;
            lock (Devices)
            {
                device = Devices.FirstOrDefault(o => o.Uid == serial && !(o is iOSDevice));
            }
            if (device != null)
            {
                Remove(device);
            }
        }
    }

    public class BackupManager
    {
        static readonly BackupManager Instance = new BackupManager();

        public static BackupManager getInstance() => Instance;

        public static string iTunesBackupRootPath() => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Apple Computer", "MobileSync", "Backup");

        public static string defaultBackupRootPath() => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "cydaTra", "Backups");

        /// <summary>
        /// The label of the volume holding path, or null when the path is on no ready volume.
        /// </summary>
        public string getBackupLocationVolumeName(string path)
        {
            try
            {
                var root = Path.GetPathRoot(path);
                var drive = DriveInfo.GetDrives().FirstOrDefault(o => string.Equals(o.Name, root, StringComparison.OrdinalIgnoreCase));
                if (drive == null || !drive.IsReady)
                {
                    return null;
                }
                return drive.VolumeLabel.Length > 0 ? drive.VolumeLabel : drive.Name;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Every backup location known here (path to display name): the default ones, the given
        /// one and those the devices use.
        /// </summary>
        public String_String_Map getBackupLocationsForDevice(string defaultPath)
        {
            var map = new String_String_Map();
            var paths = new List<string> { iTunesBackupRootPath(), defaultBackupRootPath(), defaultPath };
            lock (DeviceManager.getInstance().Devices)
            {
                paths.AddRange(DeviceManager.getInstance().Devices.OfType<iOSDevice>().Select(o => o.BackupRootPath));
            }
            foreach (var path in paths.Where(o => !string.IsNullOrEmpty(o)))
            {
                map[path] = getBackupLocationVolumeName(path) ?? Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar));
            }
            return map;
        }

        public static bool checkWritePermissionsAtPath(string path, bool createIfNeeded)
        {
            try
            {
                if (!Directory.Exists(path))
                {
                    if (!createIfNeeded)
                    {
                        return false;
                    }
                    Directory.CreateDirectory(path);
                }
                var probe = Path.Combine(path, ".write-" + Guid.NewGuid().ToString("N"));
                File.WriteAllText(probe, "");
                File.Delete(probe);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public SafePointer<Device> deviceForVersionedBackupInfo(VersionedBackupInfo info)
        {
            var device = info == null ? null : DeviceManager.getInstance().DeviceForUID(info.deviceUID());
            return new SafePointer<Device>(device?.Backup ?? device);
        }
    }

    public class VersionedBackupInfo : CoreObject
    {
        public enum VersionedBackupReason { Unknown, Manual, Automatic, BeforeUpdate, BeforeRestore }

        internal readonly string DeviceUID;
        internal readonly long Timestamp;
        internal readonly ulong Size;
        internal readonly VersionedBackupReason Reason;
        internal readonly bool Encrypted;

        internal VersionedBackupInfo(string deviceUID, long timestamp, ulong size, VersionedBackupReason reason, bool encrypted)
        {
            DeviceUID = deviceUID;
            Timestamp = timestamp;
            Size = size;
            Reason = reason;
            Encrypted = encrypted;
        }

        public VersionedBackupInfo(VersionedBackupInfo other) : this(other.DeviceUID, other.Timestamp, other.Size, other.Reason, other.Encrypted) { }

        public string deviceUID() => DeviceUID;
        public long unixTimestamp() => Timestamp;
        public ulong size() => Size;
        public VersionedBackupReason reason() => Reason;
        public bool isEncrypted() => Encrypted;
    }

    /// <summary>
    /// The backups of one device: the latest is the main backup, the earlier ones are its versions.
    /// </summary>
    public class BackupVersioningManager : CoreObject
    {
        public static string NotificationVersioningManagerDidUpdate = "NORSANEXNotificationVersioningManagerDidUpdate";

        readonly List<VersionedBackupInfo> Backups;

        BackupVersioningManager(iOSDevice device)
        {
            lock (device.Backups)
            {
                Backups = device.Backups.OrderByDescending(o => o.Timestamp).ToList();
            }
        }

        public static SafePointer<BackupVersioningManager> versioningManagerForDevice(iOSDevice device)
        {
            var owner = (device as iOSBackupDevice)?.Owner ?? device;
            return new SafePointer<BackupVersioningManager>(owner == null ? null : new BackupVersioningManager(owner));
        }

        public VersionedBackupInfo mainBackup() => Backups.FirstOrDefault();

        /// <summary>
        /// An archived copy of the main backup, listed among the versions (null when there is none).
        /// </summary>
        public VersionedBackupInfo mainBackupArchive() => Backups.Skip(1).FirstOrDefault(o => o.Timestamp == mainBackup()?.Timestamp);

        public IEnumerable<VersionedBackupInfo> versionedBackups() => Backups.Skip(1).ToList();

        internal static void PostDidUpdate(iOSDevice device)
        {
            ToolKitThread.Post(NotificationVersioningManagerDidUpdate, device, new NotificationInfos { ["DeviceUID"] = new StringObject(device.Uid) });
        }
    }
}
