// Stand-in for the analytics service: events are appended to a local file while tracking is
// enabled; nothing is sent anywhere.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DevKit.AppCenter
{
    public class AppCenter
    {
        public enum TrackingOptions
        {
            Disabled,
            Enabled
        }

        public static AppCenter Shared { get; } = new AppCenter();

        public TrackingOptions TrackingMode { get; private set; } = TrackingOptions.Disabled;

        /// <summary>The installation id given to Setup; null before it.</summary>
        public string InstallationID { get; private set; }

        /// <summary>The local record of the events.</summary>
        public string LogFile { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PrivaZa", "cydaTra", "analytics.log");

        public void SetTrackingEnabled(bool enabled)
        {
            TrackingMode = enabled ? TrackingOptions.Enabled : TrackingOptions.Disabled;
        }

        public void Setup(string installationID, string appSecret)
        {
            InstallationID = installationID;
        }

        internal void Record(string name, IDictionary<string, string> properties)
        {
            if (TrackingMode != TrackingOptions.Enabled || InstallationID == null)
                return;
            var line = DateTime.UtcNow.ToString("o") + "\t" + InstallationID + "\t" + name;
            if (properties != null)
                line += "\t" + string.Join(";", properties.Select(p => p.Key + "=" + p.Value));
            lock (this)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
                File.AppendAllText(LogFile, line + Environment.NewLine);
            }
        }
    }

    public static class Event
    {
        public static void Track(string name) => AppCenter.Shared.Record(name, null);

        public static void Track(string name, IDictionary<string, string> properties) => AppCenter.Shared.Record(name, properties);
    }
}
