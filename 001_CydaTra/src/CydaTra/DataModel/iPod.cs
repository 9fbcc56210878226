using System;
using System.IO;
using System.Runtime.InteropServices;
using static NORSANEX.Helpers.FS;

namespace CydaTra.DataModel
{
    /// <summary>
    /// An iPod (or a device in disk mode) known to Apple's iPod service by its handle, with the
    /// drive it is mounted on.
    /// </summary>
    public class iPod
    {
        public iPod(int handle)
        {
            Handle = handle;
        }

        public int Handle { get; }

        /// <summary>The drive's root, e.g. "E:\".</summary>
        public string MountPoint { get; set; }

        public string SerialNumber { get; set; }

        public string Name { get; set; }

        /// <summary>The drive shows in the file system.</summary>
        public bool IsAlreadyMounted => !string.IsNullOrEmpty(MountPoint) && Directory.Exists(MountPoint);

        /// <summary>The drive's icon as the shell shows it, or null when it is not mounted.</summary>
        public System.Drawing.Icon Icon
        {
            get
            {
                if (!IsAlreadyMounted)
                    return null;
                var info = new SHFILEINFO();
                if (SHGetFileInfo(MountPoint, 0, ref info, (uint)Marshal.SizeOf(info), SHGFI_ICON | SHGFI_LARGEICON) == IntPtr.Zero || info.hIcon == IntPtr.Zero)
                    return null;
                var icon = (System.Drawing.Icon)System.Drawing.Icon.FromHandle(info.hIcon).Clone();
                DestroyIcon(info.hIcon);
                return icon;
            }
        }

        const uint SHGFI_ICON = 0x100;
        const uint SHGFI_LARGEICON = 0x0;
    }
}
