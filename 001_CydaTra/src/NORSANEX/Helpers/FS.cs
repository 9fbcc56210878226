using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace NORSANEX.Helpers
{
    /// <summary>
    /// File system helpers: the icons Explorer shows for files and folders, and folder sizes.
    /// </summary>
    public static class FS
    {
        /// <summary>
        /// The shell image list an icon is taken from (the SHIL_ values).
        /// </summary>
        public enum ShellIconSize
        {
            Jumbo = 4,
        }

        /// <summary>
        /// The icon of an existing file or folder, drawn at pixelSize x pixelSize; null when the
        /// shell has none.
        /// </summary>
        public static ImageSource ImageSourceForPath(string path, ShellIconSize size, int pixelSize)
        {
            return _ImageSource(path, 0, 0, size, pixelSize);
        }

        /// <summary>
        /// The icon of the files with this extension (".zip"), whether or not such a file exists.
        /// </summary>
        public static ImageSource ImageSourceForFileExtension(string extension, ShellIconSize size, int pixelSize)
        {
            return _ImageSource(extension, FILE_ATTRIBUTE_NORMAL, SHGFI_USEFILEATTRIBUTES, size, pixelSize);
        }

        /// <summary>
        /// The icon of a folder or drive, at the image list's own size.
        /// </summary>
        public static ImageSource ImageSourceForDirectory(string path, ShellIconSize size)
        {
            return _ImageSource(path, 0, 0, size, 0);
        }

        /// <summary>
        /// The bytes of all files in the folder and its subfolders.
        /// </summary>
        public static long GetDirectorySize(string path)
        {
            return new DirectoryInfo(path).EnumerateFiles("*", SearchOption.AllDirectories).Sum(o => o.Length);
        }

        private static ImageSource _ImageSource(string path, uint attributes, uint flags, ShellIconSize size, int pixelSize)
        {
            var info = new SHFILEINFO();
            if (SHGetFileInfo(path, attributes, ref info, (uint)Marshal.SizeOf(info), SHGFI_SYSICONINDEX | flags) == IntPtr.Zero)
            {
                return null;
            }
            var imageListId = IID_IImageList;
            if (SHGetImageList((int)size, ref imageListId, out var imageList) != 0)
            {
                return null;
            }
            try
            {
                // The IImageList the shell returns doubles as an HIMAGELIST handle.
                var icon = ImageList_GetIcon(imageList, info.iIcon, ILD_TRANSPARENT);
                if (icon == IntPtr.Zero)
                {
                    return null;
                }
                try
                {
                    var options = pixelSize > 0 ? BitmapSizeOptions.FromWidthAndHeight(pixelSize, pixelSize) : BitmapSizeOptions.FromEmptyOptions();
                    var source = Imaging.CreateBitmapSourceFromHIcon(icon, Int32Rect.Empty, options);
                    source.Freeze();
                    return source;
                }
                finally
                {
                    DestroyIcon(icon);
                }
            }
            finally
            {
                Marshal.Release(imageList);
            }
        }

        private const uint SHGFI_SYSICONINDEX = 0x4000;
        private const uint SHGFI_USEFILEATTRIBUTES = 0x10;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x80;
        private const int ILD_TRANSPARENT = 0x1;
        private static readonly Guid IID_IImageList = new Guid("46EB5926-582E-4017-9FDF-E8998DAA0950");

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        internal static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("shell32.dll", EntryPoint = "#727")]
        private static extern int SHGetImageList(int iImageList, ref Guid riid, out IntPtr ppv);

        [DllImport("comctl32.dll")]
        private static extern IntPtr ImageList_GetIcon(IntPtr himl, int i, int flags);

        [DllImport("user32.dll")]
        internal static extern bool DestroyIcon(IntPtr hIcon);
    }
}
