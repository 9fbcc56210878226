using System;
using System.IO;

namespace NORSANEX.Helpers
{
    /// <summary>
    /// Backup location paths.
    /// </summary>
    public static class Paths
    {
        /// <summary>
        /// The full path without a trailing separator (a drive root keeps its "\"), so the same
        /// folder always gives the same string.
        /// </summary>
        public static string ValidBackupPathForPath(string path)
        {
            var fullPath = System.IO.Path.GetFullPath(path);
            var root = System.IO.Path.GetPathRoot(fullPath);
            return fullPath.Length > root.Length ? fullPath.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) : fullPath;
        }

        public static bool IsDefaultBackupFolder(string path)
        {
            return string.Equals(ValidBackupPathForPath(path), ValidBackupPathForPath(BackupManager.defaultBackupRootPath()), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A drive root is shown by its volume label (or its name, such as "D:", when it has none);
        /// a folder by its own name followed by the drive's, for example "Backups (Data)".
        /// </summary>
        public static string DisplayNameForBackupPath(string path, DriveInfo info)
        {
            var driveName = info.IsReady && info.VolumeLabel.Length > 0 ? info.VolumeLabel : info.Name.TrimEnd(System.IO.Path.DirectorySeparatorChar);
            var validPath = ValidBackupPathForPath(path);
            if (validPath.Length <= System.IO.Path.GetPathRoot(validPath).Length)
            {
                return driveName;
            }
            return $"{System.IO.Path.GetFileName(validPath)} ({driveName})";
        }
    }
}
