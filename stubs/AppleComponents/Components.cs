// Stand-in for Apple's Windows components: it answers what an installation would report, so the
// program's checks and the service restart run without Apple's software.
using System;
using System.Collections.Generic;
using System.IO;

namespace AppleComponents
{
    public enum Component
    {
        ApplicationSupport,
        MobileDeviceSupport,
        iPodService,
        iTunes
    }

    /// <summary>
    /// What an installed component reports: its folder and version.
    /// </summary>
    public class ComponentInfo
    {
        public string InstallDirectory { get; }
        public Version Version { get; }

        public ComponentInfo(string installDirectory, Version version)
        {
            InstallDirectory = installDirectory;
            Version = version;
        }
    }

    public static class Installation
    {
        static readonly Dictionary<Component, Version> Installed = new Dictionary<Component, Version>
        {
            { Component.ApplicationSupport, new Version(8, 7, 0, 12) },
            { Component.MobileDeviceSupport, new Version(17, 0, 0, 22) },
            { Component.iPodService, new Version(12, 13, 2, 3) },
            { Component.iTunes, new Version(12, 13, 2, 3) },
        };

        /// <summary>
        /// The installed component, or null when it is not installed.
        /// </summary>
        public static ComponentInfo Find(Component component)
        {
            if (!Installed.TryGetValue(component, out var version))
                return null;
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), "Apple", component.ToString());
            return new ComponentInfo(folder, version);
        }
    }

    /// <summary>
    /// The mobile device service that the device toolkit talks through.
    /// </summary>
    public static class MobileDeviceService
    {
        public static bool Running { get; private set; } = true;

        public static DateTime LastStart { get; private set; } = DateTime.Now;

        public static void Restart()
        {
            if (Installation.Find(Component.MobileDeviceSupport) == null)
                throw new InvalidOperationException("The mobile device service is not installed.");
            Running = false;
            LastStart = DateTime.Now;
            Running = true;
        }
    }
}
