// Stand-in for Apple's Windows components: it answers what an installation would report, so the
// program's checks and the service restart run without Apple's software.
using System;
using System.Collections.Generic;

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
    /// What an installed component reports: its version.
    /// </summary>
    public class ComponentInfo
    {
        public Version Version { get; }

        public ComponentInfo(Version version)
        {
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
            return Installed.TryGetValue(component, out var version) ? new ComponentInfo(version) : null;
        }
    }

    /// <summary>
    /// The mobile device service that the device toolkit talks through.
    /// </summary>
    public static class MobileDeviceService
    {
        public static void Restart()
        {
            if (Installation.Find(Component.MobileDeviceSupport) == null)
                throw new InvalidOperationException("The mobile device service is not installed.");
        }
    }
}
