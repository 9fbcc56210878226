// Stand-in for the NORSANEX device toolkit: a device backup, run in steps on a timer.
using System;
using System.Collections.Generic;
using System.Threading;

namespace NORSANEX
{
    static class BackupRun
    {
        const int Steps = 20;
        const int StepMilliseconds = 250;
        static readonly HashSet<Timer> Running = new HashSet<Timer>();

        /// <summary>
        /// Two indeterminate "preparing" steps, then progress to 100 %; on success a new backup
        /// version (now, estimated size) is recorded for the device.
        /// </summary>
        public static void Start(Operation operation, iOSDevice device, string path, VersionedBackupInfo.VersionedBackupReason reason)
        {
            var variables = new Dictionary<string, string> { ["devicename"] = device.displayName() };
            if (device.RunningBackup != null || device.Reachability == Device.ReachabilityStatus.Unreachable)
            {
                operation.Finish(LocalizationManager.Text("BackupFailed_Label", variables), false);
                NotificationData.Post(device, NotificationData.Type.TypeSystemError, "BackupFailed_Label");
                return;
            }
            device.RunningBackup = operation;
            int step = 0;
            Timer timer = null;
            timer = new Timer(_ => ToolKitThread.Run(() =>
            {
                if (device.RunningBackup != operation)
                {
                    return;
                }
                step++;
                if (operation.IsCancelled || device.Reachability == Device.ReachabilityStatus.Unreachable)
                {
                    End(timer, device);
                    operation.Finish(LocalizationManager.Text("BackupCancelled_Label", variables), false);
                    return;
                }
                if (step <= 2)
                {
                    operation.Update(LocalizationManager.Text("BackupPreparing_Label", variables), true, 0);
                    return;
                }
                if (step < Steps)
                {
                    operation.Update(LocalizationManager.Text("BackupInProgress_Label", variables), false, (double)(step - 2) / (Steps - 2));
                    return;
                }
                End(timer, device);
                Record(device, path, reason);
                operation.S.Files.Add(path);
                operation.Finish(LocalizationManager.Text("BackupFinished_Label", variables), true);
                BackupVersioningManager.PostDidUpdate(device);
                device.PostInfosRefresh();
                if (!Config.Instance.Get("disableSuccessfulNotifications", false))
                {
                    NotificationData.Post(device, NotificationData.Type.TypeSystemNotice, "BackupFinished_Label");
                }
                AppCenter.shared().Track("Backup Finished", new Dictionary<string, string> { ["reason"] = reason.ToString() });
            }), null, Timeout.Infinite, Timeout.Infinite);
            lock (Running)
            {
                Running.Add(timer);
            }
            timer.Change(StepMilliseconds, StepMilliseconds);
        }

        static void End(Timer timer, iOSDevice device)
        {
            lock (Running)
            {
                Running.Remove(timer);
            }
            timer.Dispose();
            device.RunningBackup = null;
        }

        static void Record(iOSDevice device, string path, VersionedBackupInfo.VersionedBackupReason reason)
        {
            var info = new VersionedBackupInfo(device.Uid, DateTimeOffset.UtcNow.ToUnixTimeSeconds(), device.EstimatedSize, reason, device.backupWillEncrypt());
            lock (device.Backups)
            {
                device.Backups.Add(info);
            }
            device.BackupRootPath = path;
            device.LastBackupEncrypted = info.Encrypted;
            device.BackedUpHere = true;
            device.BackupVersion = Math.Max(device.BackupVersion, 3);
            device.Backup.BackupRootPath = path;
            device.Backup.LastBackupEncrypted = info.Encrypted;
            device.Backup.BackupVersion = device.BackupVersion;
        }
    }
}
