// Stand-in for the update service: the feed is a local file
// (%LOCALAPPDATA%\PrivaZa\cydaTra\updates.xml: <feed><version>1.2.3</version><notes>…</notes></feed>);
// the result is reported to the user, nothing is downloaded.
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Xml.Linq;

namespace DevKit.Updates
{
    public class Updater
    {
        public static Updater Shared { get; } = new Updater();

        public string FeedFile { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PrivaZa", "cydaTra", "updates.xml");

        /// <summary>
        /// Whether the updater checks by itself; this stand-in never does.
        /// </summary>
        public bool AutomaticallyCheckForUpdates { get; set; }

        /// <summary>Reports only when a newer version is in the feed.</summary>
        public void CheckForUpdatesInBackground() => Check(false);

        /// <summary>Reports the result whatever it is.</summary>
        public void CheckForUpdates() => Check(true);

        void Check(bool userInitiated)
        {
            var current = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName();
            string message;
            try
            {
                var feed = XDocument.Load(FeedFile).Root;
                var latest = new Version((string)feed.Element("version"));
                if (latest > current.Version)
                    message = current.Name + " " + latest + " is available (you have " + current.Version + ").\n\n" + (string)feed.Element("notes");
                else if (userInitiated)
                    message = current.Name + " " + current.Version + " is up to date.";
                else
                    return;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is System.Xml.XmlException || e is ArgumentException || e is FormatException)
            {
                if (!userInitiated)
                    return;
                message = "The update feed could not be read: " + e.Message;
            }
            MessageBox.Show(message, current.Name);
        }
    }
}
