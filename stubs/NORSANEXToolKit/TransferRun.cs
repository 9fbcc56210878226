// Stand-in for the NORSANEX device toolkit: restoring a backup onto a device and installing a system
// on it (paid features, refused in the trial), and copying files to a device (free), run in steps
// on a timer like a backup.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace NORSANEX
{
    public static class DeviceTransfers
    {
        /// <summary>
        /// Restoring a backup is a paid feature, refused in the trial.
        /// </summary>
        public static SafePointer<Operation> restore(this iOSDevice device, VersionedBackupInfo backup)
        {
            var operation = Refused(device, "Restore", "RestoreFailed_Label");
            operation.S.Bridge = new LegacyOperation(device.uid(), LegacyOperation.Type.Restore) { Title = LocalizationManager.Text("RestoreABackup_UserAction") };
            return new SafePointer<Operation>(operation);
        }

        /// <summary>
        /// Installing a system file (.ipsw) on a device is a paid feature, refused in the trial.
        /// </summary>
        public static SafePointer<Operation> installSystem(this iOSDevice device, string ipswPath)
            => new SafePointer<Operation>(Refused(device, "InstallIPSW", "InstallFailed_Label"));

        /// <summary>
        /// This stand-in holds no licence: the operation of a paid feature is refused at once and
        /// asks the program to show its buy screen.
        /// </summary>
        static Operation Refused(iOSDevice device, string feature, string failedLabel) => Operation.Create(device.uid(), o =>
        {
            ScreenData.Post(device, "buyScreen", feature, true);
            o.Finish(LocalizationManager.Text(failedLabel, new Dictionary<string, string> { ["devicename"] = device.displayName() }), false);
        });

        /// <summary>
        /// Copies the files to the device (quick transfer is free in the trial); it fails when one
        /// of them cannot be read.
        /// </summary>
        public static SafePointer<Operation> transferFiles(this iOSDevice device, List<string> paths)
        {
            var files = paths?.ToList() ?? new List<string>();
            var operation = Operation.Create(device.uid(), null);
            operation.S.Work = o => TransferRun.Start(o, device, "Transfer", () => files.Count > 0 && files.All(File.Exists),
                () => files.ForEach(f => o.S.Files.Add(Path.GetFileName(f))));
            operation.S.Bridge = new LegacyOperation(device.uid(), LegacyOperation.Type.Transfer) { Title = LocalizationManager.Text("QuickTransfer_UserAction") };
            return new SafePointer<Operation>(operation);
        }
    }

    static class TransferRun
    {
        const int Steps = 12;
        const int StepMilliseconds = 250;
        static readonly HashSet<Timer> Running = new HashSet<Timer>();

        /// <summary>
        /// Progress in steps to 100 %, then success() decides between "kindFinished_Label" and
        /// "kindFailed_Label"; an unreachable device or a cancel ends it early.
        /// </summary>
        public static void Start(Operation operation, iOSDevice device, string kind, Func<bool> success, Action done)
        {
            var variables = new Dictionary<string, string> { ["devicename"] = device.displayName() };
            int step = 0;
            Timer timer = null;
            timer = new Timer(_ => ToolKitThread.Run(() =>
            {
                step++;
                bool cancelled = operation.IsCancelled || device.Reachability == Device.ReachabilityStatus.Unreachable;
                if (!cancelled && step < Steps)
                {
                    operation.Update(LocalizationManager.Text(kind + "InProgress_Label", variables), false, (double)step / Steps);
                    return;
                }
                lock (Running)
                {
                    Running.Remove(timer);
                }
                timer.Dispose();
                bool succeeded = !cancelled && success();
                if (succeeded)
                {
                    done();
                }
                operation.Finish(LocalizationManager.Text(kind + (succeeded ? "Finished_Label" : "Failed_Label"), variables), succeeded);
            }), null, Timeout.Infinite, Timeout.Infinite);
            lock (Running)
            {
                Running.Add(timer);
            }
            timer.Change(StepMilliseconds, StepMilliseconds);
        }
    }
}
