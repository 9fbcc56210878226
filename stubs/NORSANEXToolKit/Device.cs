// Stand-in for the NORSANEX device toolkit: devices, with the values read from StandInDevices.xml.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NORSANEX.Notifications;

namespace NORSANEX
{
    public class OSVersion : CoreObject
    {
        readonly string Value;

        public OSVersion(string value) { Value = value; }

        public string getString() => Value;
    }

    public class Device : CoreObject
    {
        public enum Type { Undefined, iOS, TypeIOS = iOS, iOSBackup }
        public enum Kind { Unknown, Device_Unknown, MobileBackup, Computer, Server, Simulator }
        public enum State { Device_Unpaired, Device_Paired }
        public enum Status { Disconnected, Connected, USB }
        public enum ReachabilityStatus { ReachabilityStatusInitialising, Unreachable, VPN, Remote }

        public static string NotificationDeviceInfosRefresh = "NORSANEXNotificationDeviceInfosRefresh";

        internal string Uid = "", Udid = "", Name = "", Description = "", ProductType = "", OSVersionString = "";
        internal Type DeviceType = Type.Undefined;
        internal Kind DeviceKind = Kind.Unknown;
        internal State DeviceState = State.Device_Paired;
        internal Status DeviceStatus = Status.Connected;
        internal ReachabilityStatus Reachability = ReachabilityStatus.ReachabilityStatusInitialising;

        public string uid() => Uid;
        public string udid() => Udid;
        public string name() => Name;
        public string displayName() => Name;
        public string description() => Description;
        public string productType() => ProductType;
        public OSVersion osVersion() => OSVersionString.Length > 0 ? new OSVersion(OSVersionString) : null;
        public Type type() => DeviceType;
        public Kind kind() => DeviceKind;
        public State state() => DeviceState;
        public Status status() => DeviceStatus;
        public ReachabilityStatus reachabilityStatus() => Reachability;

        public void remove() => DeviceManager.getInstance().Remove(this);

        internal NotificationInfos DeviceInfos() => new NotificationInfos { [DeviceManager.NotificationInfoKeyDevice] = this };

        internal void PostInfosRefresh() => ToolKitThread.Post(NotificationDeviceInfosRefresh, this, DeviceInfos());

        internal void PostStatusChanged() => ToolKitThread.Post(DeviceManager.NotificationDeviceStatusChanged, this, DeviceInfos());
    }

    public class TaskInfo : CoreObject
    {
        internal ulong Frequency;
        internal ushort From, To, MinimumBattery;
        internal bool LaunchWhenUSB;

        public ulong frequencyInSeconds() => Frequency;
        public ushort from24Hour() => From;
        public ushort to24Hour() => To;
        public bool launchTaskWhenConnectingViaUSB() => LaunchWhenUSB;
        public ushort minBattery() => MinimumBattery;
    }

    public class iOSDevice : Device
    {
        public enum BatteryHealth { Poor = -1, Unknown = 0, Excellent = 1, Good = 2, Average = 3 }

        public static string NotificationSyslogNewMessageAvailable = "NORSANEXNotificationSyslogNewMessageAvailable";
        public static string NotificationInfoKeySyslogMessage = "NORSANEXInfoKeySyslogMessage";

        internal string DeviceClass = "", GroupName = "", SerialNumber = "", BackupRootPath = "", BackupPassword = "";
        internal int BatteryCapacity = -1, BackupVersion;
        internal double BatteryMaxCharge;
        internal BatteryHealth Health = BatteryHealth.Unknown;
        internal bool Charging, WiFi, OpenAtLaunch, LaunchWhenUSB, BackedUpHere, LastBackupEncrypted;
        internal ushort LowBattery;
        internal ulong EstimatedSize;
        internal TaskInfo AutoBackup;
        internal List<String_String_Pair> GasGauge = new List<String_String_Pair>();
        internal List<string> SyslogSample = new List<string>();
        internal List<VersionedBackupInfo> Backups = new List<VersionedBackupInfo>();
        internal iOSBackupDevice Backup;
        internal Operation RunningBackup;
        Timer SyslogTimer, ObservingTimer;
        int SyslogLine;

        public string deviceClass() => DeviceClass;
        public string groupName() => GroupName;
        public string serialNumber() => SerialNumber;
        public bool isPaired() => DeviceState == State.Device_Paired;

        // Battery
        public int batteryCurrentCapacity() => BatteryCapacity;
        public double batteryMaxChargePercent() => BatteryMaxCharge;
        public BatteryHealth batteryHealth() => Health;
        public bool batteryIsCharging() => Charging;
        public IEnumerable<String_String_Pair> gasGaugeInfos() => GasGauge.ToList();

        // Backups
        public long timeLastBackup() { lock (Backups) { return Backups.Count == 0 ? 0 : Backups.Max(o => o.Timestamp); } }
        public int totalBackups() { lock (Backups) { return Backups.Count; } }
        public ulong totalBackupSize() { lock (Backups) { return (ulong)Backups.Sum(o => (decimal)o.Size); } }
        public ulong estimatedBackupSize() => EstimatedSize;
        public string backupRootPath() => BackupRootPath;
        public string backupVolumeName() => BackupManager.getInstance().getBackupLocationVolumeName(BackupRootPath) ?? "";
        public bool backupEncrypted() => LastBackupEncrypted;
        public bool backupWillEncrypt() => BackupPassword.Length > 0;
        public bool backedUpOnThisComputer() => BackedUpHere;
        public SafePointer<iOSBackupDevice> getBackup() => new SafePointer<iOSBackupDevice>(totalBackups() > 0 ? Backup : null);

        public SafePointer<Operation> backup(uint options, string path, bool force, VersionedBackupInfo.VersionedBackupReason reason, bool interactive = true)
        {
            return new SafePointer<Operation>(Operation.Backup(this, path.Length > 0 ? path : BackupRootPath, reason));
        }

        /// <summary>
        /// Answers a moment later, once the backup location is scanned.
        /// </summary>
        public void refreshBackupVersionsASync() => ToolKitThread.After(500, () => BackupVersioningManager.PostDidUpdate(this));

        public void deleteBackup()
        {
            lock (Backups)
            {
                Backups.Clear();
            }
            LastBackupEncrypted = false;
            BackupVersioningManager.PostDidUpdate(this);
            PostInfosRefresh();
        }

        public void changeBackupRootPath(string path)
        {
            BackupRootPath = path;
            PostInfosRefresh();
        }

        // Settings
        public ushort lowBatteryNotification() => LowBattery;
        public bool launchcydaTraWhenConnectingViaUSB() => LaunchWhenUSB;
        public bool isOpenAtLaunchEnabled() => OpenAtLaunch;
        public bool wirelessConnectionOn() => WiFi;

        public void setConfig(bool launchWhenConnectingViaUSB, ushort lowBattery)
        {
            LaunchWhenUSB = launchWhenConnectingViaUSB;
            LowBattery = lowBattery;
            PostInfosRefresh();
        }

        public void enableOpenAtLaunch() { OpenAtLaunch = true; PostInfosRefresh(); }
        public void disableOpenAtLaunch() { OpenAtLaunch = false; PostInfosRefresh(); }

        public SafePointer<TaskInfo> getAutoBackupConfig() => new SafePointer<TaskInfo>(AutoBackup);

        public void setAutoBackupConfig(ulong frequencyInSeconds, ushort from24Hour, ushort to24Hour, bool launchTaskWhenConnectingViaUSB, ushort minBattery)
        {
            AutoBackup = new TaskInfo { Frequency = frequencyInSeconds, From = from24Hour, To = to24Hour, LaunchWhenUSB = launchTaskWhenConnectingViaUSB, MinimumBattery = minBattery };
            PostInfosRefresh();
        }

        public bool activateWiFiASync()
        {
            if (Reachability == ReachabilityStatus.Unreachable)
            {
                return false;
            }
            ToolKitThread.After(1000, () => { WiFi = true; PostInfosRefresh(); });
            return true;
        }

        public bool disableWiFiASync()
        {
            ToolKitThread.After(1000, () => { WiFi = false; PostInfosRefresh(); });
            return true;
        }

        public void changeNameASync()
        {
            var dialog = DialogBoxData.Post(this, DialogBoxData.Kind.PromptTextStringKind, "RenameDevice_Title", "RenameDevice_Info", "Rename_UserAction", data =>
            {
                var newName = data.promptTextValue()?.Trim() ?? "";
                if (newName.Length > 0)
                {
                    Name = newName;
                    PostInfosRefresh();
                }
            });
            dialog.promptTextValue(Name);
        }

        public void changeBackupPasswordASync()
        {
            var kind = backupWillEncrypt() ? DialogBoxData.Kind.PromptChangePasswordKind : DialogBoxData.Kind.PromptNewPasswordKind;
            DialogBoxData.Post(this, kind, "BackupPassword_Title", "BackupPassword_Info", "OK_UserAction", data =>
            {
                // Change: old, new, confirmation. New: new and confirmation in the second and third values.
                if (kind == DialogBoxData.Kind.PromptChangePasswordKind && data.promptTextValue() != BackupPassword)
                {
                    NotificationData.Post(this, NotificationData.Type.TypeSystemError, "WrongBackupPassword_Info");
                    return;
                }
                var password = data.promptTextSecondValue() ?? "";
                if (password.Length == 0 || password != data.promptTextThirdValue())
                {
                    NotificationData.Post(this, NotificationData.Type.TypeSystemError, "PasswordsDoNotMatch_Info");
                    return;
                }
                BackupPassword = password;
            }, PostInfosRefresh);
        }

        public void removeBackupPasswordASync()
        {
            DialogBoxData.Post(this, DialogBoxData.Kind.PromptTextPasswordKind, "BackupPassword_Title", "RemoveBackupPassword_Info", "OK_UserAction", data =>
            {
                if (data.promptTextValue() != BackupPassword)
                {
                    NotificationData.Post(this, NotificationData.Type.TypeSystemError, "WrongBackupPassword_Info");
                    return;
                }
                BackupPassword = "";
            }, PostInfosRefresh);
        }

        // Device state
        public void refreshDeviceInfosASync(bool full = true, bool notify = true)
        {
            if (notify)
            {
                PostInfosRefresh();
            }
        }

        /// <summary>
        /// Reads the device again every 10 seconds: the battery charges or drains by one percent,
        /// and falling to the low-battery level set for the device raises an alert.
        /// </summary>
        public void startObservingDeviceInfoASync()
        {
            lock (SyslogSample)
            {
                ObservingTimer?.Dispose();
                ObservingTimer = new Timer(_ => ToolKitThread.Run(ObserveBattery), null, 10000, 10000);
            }
            PostInfosRefresh();
        }

        void ObserveBattery()
        {
            if (BatteryCapacity >= 0 && Reachability != ReachabilityStatus.Unreachable)
            {
                var before = BatteryCapacity;
                BatteryCapacity = Charging ? Math.Min(100, BatteryCapacity + 1) : Math.Max(1, BatteryCapacity - 1);
                if (LowBattery > 0 && before > LowBattery && BatteryCapacity <= LowBattery)
                {
                    DialogBoxData.Post(this, DialogBoxData.Kind.AlertKind, "LowBattery_Title", "LowBattery_Info", "OK_UserAction", null);
                }
            }
            PostInfosRefresh();
        }

        public void stopObservingDeviceInfo()
        {
            lock (SyslogSample)
            {
                ObservingTimer?.Dispose();
                ObservingTimer = null;
            }
        }

        public void forgetASync() => ToolKitThread.Run(remove);

        public void sleepASync() => BecomeUnreachable(0);

        public void shutdownASync() => BecomeUnreachable(0);

        public void restartASync() => BecomeUnreachable(8000);

        /// <summary>
        /// The device stops answering and the toolkit asks for the system to install on it.
        /// </summary>
        public void enterInRecoveryModeASync()
        {
            BecomeUnreachable(0);
            ScreenData.Post(this, "installScreen", "InstallIPSW", true);
        }

        /// <summary>
        /// The device stops answering; a restart brings it back after the given delay.
        /// </summary>
        void BecomeUnreachable(int backAfterMilliseconds)
        {
            ToolKitThread.Run(() =>
            {
                var reachable = Reachability;
                Reachability = ReachabilityStatus.Unreachable;
                DeviceStatus = Status.Disconnected;
                PostStatusChanged();
                if (backAfterMilliseconds > 0)
                {
                    ToolKitThread.After(backAfterMilliseconds, () =>
                    {
                        Reachability = reachable;
                        DeviceStatus = Status.Connected;
                        PostStatusChanged();
                    });
                }
            });
        }

        // Syslog
        public void startListeningSyslogASync()
        {
            lock (SyslogSample)
            {
                if (SyslogTimer != null || SyslogSample.Count == 0)
                {
                    return;
                }
                SyslogTimer = new Timer(_ => ToolKitThread.Run(PostSyslogLine), null, 200, 700);
            }
        }

        public void stopListeningSyslogASync()
        {
            lock (SyslogSample)
            {
                SyslogTimer?.Dispose();
                SyslogTimer = null;
            }
        }

        void PostSyslogLine()
        {
            string line;
            lock (SyslogSample)
            {
                if (SyslogTimer == null)
                {
                    return;
                }
                line = SyslogSample[SyslogLine++ % SyslogSample.Count];
            }
            var message = DateTime.Now.ToString("MMM dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + " " + Name + " " + line + "\n";
            ToolKitThread.Post(NotificationSyslogNewMessageAvailable, this, new NotificationInfos { [NotificationInfoKeySyslogMessage] = new StringObject(message) });
        }
    }

    /// <summary>
    /// A backup on this computer: of a connected device (its getBackup()), or a backup-only entry.
    /// </summary>
    public class iOSBackupDevice : iOSDevice
    {
        internal iOSDevice Owner;

        public void refreshInfo()
        {
            if (Owner != null)
            {
                BackupRootPath = Owner.BackupRootPath;
                LastBackupEncrypted = Owner.LastBackupEncrypted;
                BackedUpHere = Owner.BackedUpHere;
                BackupVersion = Owner.BackupVersion;
            }
            PostInfosRefresh();
        }

        public int cydaTraBackupVersion() => BackupVersion;
    }

    public static class TypeHelper
    {
        public static bool isiOSPairingDevice(Device device) => device is iOSDevice && device.state() == Device.State.Device_Unpaired;
    }
}
