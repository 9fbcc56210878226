using System;
using System.Collections.Generic;

namespace CydaTra.Shared
{
    /// <summary>
    /// A backup location as the chooser lists it; the constructors throw for a path DriveInfo
    /// rejects. Mounted is whether the volume was ready at the last UpdateInfo.
    /// </summary>
    public class LegacyBackupLocationItem : BackupLocationItem
    {
        public LegacyBackupLocationItem(KeyValuePair<string, string> location) : base(location, out bool isValid)
        {
            if (!isValid) { throw new ArgumentException("Invalid backup location", location.Key); }
            Mounted = Info.IsReady;
        }

        public LegacyBackupLocationItem(string path) : base(path, out bool isValid)
        {
            if (!isValid) { throw new ArgumentException("Invalid backup location", path); }
            Mounted = Info.IsReady;
        }

        public string Title => Name;

        public int Priority => DefaultSortOrder;

        public bool Mounted { get; private set; }

        public new void UpdateInfo()
        {
            base.UpdateInfo();
            Mounted = Info.IsReady;
        }
    }
}
