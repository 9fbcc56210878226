using System;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Threading;
using NORSANEX;

namespace CydaTra
{
    /// <summary>
    /// Device pictures: images named after the product type (e.g. "iPhone14,2") or else the
    /// device class (e.g. "iPhone"), else the generic device symbol.
    /// </summary>
    public static class DeviceIcon
    {
        public static ImageSource ModelIcon(Device device) => ModelIcon(device, 0);

        static ImageSource ModelIcon(Device device, int size)
        {
            return ViewKit.Image.ImageNamed(device?.productType(), size)
                ?? ViewKit.Image.ImageNamed((device as iOSDevice)?.deviceClass(), size)
                ?? ViewKit.UISymbols.DeviceIph14_Stroke_Template.Image.Value;
        }

        /// <summary>
        /// The large picture of the device, loaded off the UI thread and handed over on the
        /// dispatcher.
        /// </summary>
        public static void Icon(Device device, Dispatcher dispatcher, Action<ImageSource> completion)
        {
            Task.Run(() =>
            {
                var image = ModelIcon(device, 256);
                dispatcher.BeginInvoke(completion, image);
            });
        }

        /// <summary>
        /// The picture of the device a backup was made from, which may be another model than the
        /// device it now belongs to.
        /// </summary>
        public static void Icon(Device device, VersionedBackupInfo info, Dispatcher dispatcher, Action<ImageSource> completion)
        {
            var source = info.deviceUID() == device.uid() ? device
                : BackupManager.getInstance()?.deviceForVersionedBackupInfo(info).unsafePointer() ?? device;
            Icon(source, dispatcher, completion);
        }
    }

    public static class Labels
    {
        /// <summary>
        /// Size, reason and encryption of a backup, e.g. "2.1 GB – Automatic – Encrypted".
        /// </summary>
        public static string SubtitleForVersionedBackup(VersionedBackupInfo info)
        {
            var text = info.size().bytesToHumanReadable();
            if (info.reason() != VersionedBackupInfo.VersionedBackupReason.Unknown)
                text += " – " + L10N.Localize("BackupReason" + info.reason() + "_Label");
            if (info.isEncrypted())
                text += " – " + L10N.Localize("BackupEncrypted(Status)_Label");
            return text;
        }
    }

    /// <summary>
    /// One line of the device's info panel.
    /// </summary>
    public class DeviceInfoDetailItem
    {
        public string Text { get; set; }
        public ViewKit.UISymbol Icon { get; set; }
        public ImageSource IconImage => Icon?.Image.Value;
        public string Tooltip { get; set; }
    }
}
