// Stand-in for the NORSANEX device toolkit: restoring a backup onto a device and copying files to
// a device. Both are paid features and this stand-in holds no licence, so the trial refuses them.
using System.Collections.Generic;

namespace NORSANEX
{
    public static class DeviceTransfers
    {
        /// <summary>
        /// Restoring a backup is a paid feature: the trial refuses it at once and asks the program
        /// to show its buy screen.
        /// </summary>
        public static SafePointer<Operation> restore(this iOSDevice device, VersionedBackupInfo backup)
            => Refused(device, "Restore", LegacyOperation.Type.Restore, "RestoreABackup_UserAction");

        /// <summary>
        /// Copying files to the device is a paid feature: refused in the trial like a restore.
        /// </summary>
        public static SafePointer<Operation> transferFiles(this iOSDevice device, List<string> paths)
            => Refused(device, "Transfer", LegacyOperation.Type.Transfer, "TransferToDevice_UserAction");

        static SafePointer<Operation> Refused(iOSDevice device, string kind, LegacyOperation.Type type, string titleKey)
        {
            var operation = Operation.Create(device.uid(), o =>
            {
                ToolKitThread.Post(ScreenData.NotificationUserInteraction, new ScreenData(device, "buyScreen", kind, true));
                o.Finish(LocalizationManager.Text(kind + "Failed_Label", new Dictionary<string, string> { ["devicename"] = device.displayName() }), false);
            });
            operation.S.Bridge = new LegacyOperation(device.uid(), type) { Title = LocalizationManager.Text(titleKey) };
            return new SafePointer<Operation>(operation);
        }
    }
}
