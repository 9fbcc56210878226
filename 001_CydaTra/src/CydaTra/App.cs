/*
 * Runs a tray-resident mini window for the app. The constructor sets dialog defaults, tracking
 * consent and agent configuration. DoStartup then builds localization, event forwarding, the
 * notification-area icon with its click and context-menu handlers, and the popover window, and
 * listens on the message and command-line paths that can show that window or shut the app down.
 * OpenMainWindow is the one entry for showing the popover. OnAppDeactivated closes it and sets
 * IgnoreReopen for 500 ms, so a tray request arriving in that span does not reopen it. Update
 * checks start five minutes after startup and then repeat daily, each gated by the autoUpdate
 * setting and by whether the main application is running.
 */
using DevKit.AppCenter;
using DevKit.Updates;
using CydaTra.Helpers;
using static CydaTra.Helpers.IPC;
using CydaTra.Properties;
using CydaTra.Shared;
using CydaTra.UICustom.DialogBox;
using log4net;
using Microsoft.Win32;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Serialization;
using ViewKit;

namespace CydaTra
{
    /// <summary>
    /// A NotifyIcon-based Mini with a status bar icon and its context menu
    /// </summary>
    public class App : Shared.Application
    {
        // See https://social.technet.microsoft.com/Forums/ie/en-US/8c592f89-b3f1-4a59-9295-f359621fcdfe/cannot-activate-form-from-another-userprocess-solved?forum=w7itprogeneral
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr window);

        /// <summary>
        /// Created in DoStartup and null until then, which is why ShowNotification checks it before
        /// use.
        /// </summary>
        private NotifyIcon NotificationIcon
        {
            get; set;
        }

        /// <summary>
        /// The same window object is also assigned to Application.MainWindow in DoStartup, and
        /// ShouldShutDown reaches it through that property.
        /// </summary>
        public MainWindow PopoverWindow
        {
            get; set;
        }

        public App()
        {
            // Dialog boxes keep their last chosen folder under the "lastSavePath" key of the
            // default settings.
            DialogBoxWindow.ApplicationSettings = CydaTra.Properties.Settings.Default;
            DialogBoxWindow.FolderBrowserDialogLastPathSettingsKey = "lastSavePath";

            // When CanUseCoreFoundation returns false the constructor stops here, so neither the
            // tracking state nor the agent configuration below is set.
            if (!CydaTra.Helpers.iTunes.Instance.CanUseCoreFoundation())
            {
                return;
            }

            try
            {
                // IsTrackingEnabled catches its own errors, so the empty catch only absorbs
                // failures from SetTrackingEnabled and lets startup continue.
                AppCenter.Shared.SetTrackingEnabled(IsTrackingEnabled());
            }
            catch { }

            Configuration.SetConfigurationForType(Configuration.Type.Agent);
        }

        protected override void DoStartup()
        {
            // The provider strips square brackets before the lookup, so "[Quit_UserAction]" looks
            // up "Quit_UserAction". When variables are given, they are substituted into the found
            // value by StringTemplate.
            LocalizationManager.Shared.Provider = (key, variables) =>
            {
                var value = NORSANEX.LocalizationManager.defaultManager().valueForKey(key.Replace("[", "").Replace("]", ""));

                if (variables == null)
                    return value;

                return NORSANEX.StringTemplate.Replace(value, variables);
            };

            AppCenter.Shared.Setup(NORSANEX.Config.Instance.uuid(), "<APP_CENTER_APP_SECRET>");

            // Events raised through NORSANEX.AppCenter go to Event.Track, and the property
            // dictionary is passed only when it has at least one entry.
            NORSANEX.AppCenter.shared().SetDelegate((e, p) =>
            {
                if (p.Count == 0)
                    Event.Track(e);
                else
                    Event.Track(e, p);
            });
            FrameworkSettings.GetInstance();
            Devices.iTunesServiceManager.GetInstance().StartiTunesService();

            // Status bar icon
            Icon notifyIconChosen = null;
            // Windows 11 in light mode gets the inverted icon, and every other case, including
            // earlier Windows, gets the standard one. If loading throws, the icon stays null and
            // the NotifyIcon is created without one.
            try
            {
                // Setup status bar icon
                if (NORSANEX.Helpers.SystemUtils.IsWindows11() && !NORSANEX.Helpers.SystemUtils.WindowsDarkModeEnabled())
                    notifyIconChosen = new Icon(ViewKit.Image.PathForImageNamed("StatusIconInvertedTemplate")); // light mode
                else
                    notifyIconChosen = new Icon(ViewKit.Image.PathForImageNamed("StatusIconTemplate")); // dark mode
            }
            catch { }

            ShadowAdornedBorder.Disable = true;
            PopoverWindow = new MainWindow();
            // Registering the popover as Application.MainWindow lets ShouldShutDown find it with a
            // cast.
            MainWindow = PopoverWindow;

            NotificationIcon = new NotifyIcon
            {
                Icon = notifyIconChosen,
                Visible = true
            };

            // Attach status bar icon event handlers
            NotificationIcon.Click += (object sender, EventArgs args) =>
            {
                // Exceptions from opening the window are swallowed so a failing click cannot end
                // the process from the tray handler.
                try
                {
                    OpenMainWindow();
                } catch { }
            };


            PopoverWindow.UpdateLayout();

            // Add context menu for status bar icon
            Messenger messenger;
            var menu = new System.Windows.Forms.ContextMenu();
            var itemQuitCydaTra = new System.Windows.Forms.MenuItem();
            var itemOpenFinder = new System.Windows.Forms.MenuItem();
            var itemOpenPreferences = new System.Windows.Forms.MenuItem();
            itemQuitCydaTra.Text = L10N.Localize("Quit_UserAction");
            itemOpenFinder.Text = L10N.Localize("Open(Finder)_UserAction");
            itemOpenPreferences.Text = L10N.Localize("Preferences(Finder)_UserAction");
            itemQuitCydaTra.Click += (object o, EventArgs e) =>
            {
                // Quit goes through the window's QuitCydaTra with a null argument rather than
                // calling Shutdown here.
                PopoverWindow.QuitCydaTra(null);
            };
            itemOpenFinder.Click += (object o, EventArgs e) =>
            {
                OpenMainWindow();
            };
            itemOpenPreferences.Click += (object o, EventArgs e) =>
            {
                PopoverWindow.ShowPreferences();
            };
            menu.MenuItems.Add(itemOpenFinder); // cydaTra status bar icon right click > Open
            menu.MenuItems.Add(itemOpenPreferences); // cydaTra status bar icon right click > Preferences...
            // In WinForms menus, an item whose text is "-" is drawn as a separator line.
            menu.MenuItems.Add("-"); // cydaTra status bar icon right click > -
            menu.MenuItems.Add(itemQuitCydaTra); // cydaTra status bar icon right click > Quit
            NotificationIcon.ContextMenu = menu;

            // Losing focus to another application closes the popover unless the user has dragged
            // it.
            Deactivated += (o, e) =>
            {
                OnAppDeactivated();
            };

            // Hiding the icon before disposing removes it from the notification area at once,
            // instead of leaving a stale icon until the pointer passes over it. The service
            // started in DoStartup is stopped here as well.
            Exit += new ExitEventHandler((o, e) =>
            {
                NotificationIcon.Visible = false;
                NotificationIcon.Dispose();
                Devices.iTunesServiceManager.GetInstance().StopiTunesService();
            });

            // When MessengerFor returns null, no messages from the main application arrive, and
            // only command-line start options can trigger ApplicationNotification.
            messenger = Messenger.MessengerFor("cydaTra");
            if (messenger != null)
            {
                // Message recieved from cydaTra main application
                messenger.Received += ApplicationNotification;
            }

            Messenger.MessageDictionary startInfo = null;

            // Each "--start-options:" argument carries Base64 text of UTF-8 XML for a
            // MessageDictionary. For example, a dictionary holding a ShowPopover key opens the
            // window at startup.
            var args = Environment.GetCommandLineArgs();
            foreach (var arg in args)
            {
                if (arg.StartsWith("--start-options:"))
                {
                    // Reset for every matching argument so a failed decode is skipped instead of
                    // replaying the previous argument's dictionary.
                    startInfo = null;
                    try
                    {
                        var encoded = arg.Substring("--start-options:".Length);
                        var xml = Encoding.UTF8.GetString(Convert.FromBase64String(encoded));
                        var serializer = new XmlSerializer(typeof(Messenger.MessageDictionary));
                        using (var reader = new StringReader(xml))
                        {
                            startInfo = serializer.Deserialize(reader) as Messenger.MessageDictionary;
                        }
                    }
                    catch { }

                    if (startInfo != null)
                        ApplicationNotification(startInfo);
                }
            }

            // The updater's own schedule is turned off, and the two timers below drive the checks
            // instead.
            Updater.Shared.AutomaticallyCheckForUpdates = false; //Mini Updates Disabled On Purpose
            {
                // The first check runs five minutes after startup. That one-shot timer stops
                // itself before starting the daily timer, so only one daily timer is ever created,
                // and both tick on the UI dispatcher.
                var updaterTimer = new DispatcherTimer();
                updaterTimer.Interval = TimeSpan.FromMinutes(5.0);
                updaterTimer.Tick += (o, a) =>
                {
                    updaterTimer.Stop();
                    CheckForUpdatesInBackground(null, null);

                    var dailyTimer = new DispatcherTimer();
                    dailyTimer.Interval = TimeSpan.FromDays(1);
                    dailyTimer.Tick += CheckForUpdatesInBackground;
                    dailyTimer.Start();
                };

                updaterTimer.Start();
            }
        }


        /// <summary>
        /// Set for 500 ms after OnAppDeactivated closes the popover, and OpenMainWindow returns
        /// without acting while it is true.
        /// </summary>
        bool IgnoreReopen
        {
            get;
            set;
        }

        void OnAppDeactivated()
        {
            try
            {
                // A window the user has dragged stays open when the app loses focus. Only an
                // undragged popover is closed and arms the reopen guard.
                if (PopoverWindow != null && !PopoverWindow.HasBeenDragged)
                {
                    PopoverWindow.Close();
                    IgnoreReopen = true;
                    // The timer stops itself in its first tick, so the flag is cleared exactly
                    // once, about 500 ms after the close.
                    var resetTimer = new DispatcherTimer();
                    resetTimer.Interval = TimeSpan.FromMilliseconds(500);
                    resetTimer.Tick += (o, e) =>
                    {
                        resetTimer.Stop();
                        IgnoreReopen = false;
                    };
                    resetTimer.Start();
                }
            }
            catch { }
        }

        /// <summary>
        /// Show a status bar icon balloon
        /// </summary>
        /// <param name="title">Notification title</param>
        /// <param name="message">Notification text</param>
        /// <param name="timeout">Timeout in milliseconds</param>
        public void ShowNotification(string title, string message, int timeout = 5)
        {
            // Returns quietly if called before DoStartup has created the icon.
            if (NotificationIcon == null)
                return;

            NotificationIcon.BalloonTipTitle = title;
            NotificationIcon.BalloonTipText = message;
            NotificationIcon.ShowBalloonTip(timeout);
        }

        void CheckForUpdatesInBackground(object o, EventArgs a)
        {
            if (!Settings.Default.autoUpdate)
                return;

            // Background checks are skipped while the main application is running, so both never
            // update at once.
            if (IPC.IscydaTraRunning())
                return;

            Updater.Shared.CheckForUpdatesInBackground();
        }

        void ApplicationNotification(Messenger.MessageDictionary info)
        {
            // ShowPopover wins: a dictionary holding both ShowPopover and Exit opens the window
            // and does not shut down. Restart and Exit both only call Shutdown, and nothing here
            // relaunches the app.
            if (info.ContainsKey("ShowPopover"))
            {
                OpenMainWindow();
                return;
            }

            if (info.ContainsKey("Restart") || info.ContainsKey("Exit"))
            {
                Shutdown();
            }
        }

        public override bool ShouldShutDown()
        {
            var mainWindow = MainWindow as MainWindow;

            // The content controller is flagged as exiting before shutdown proceeds. Because the
            // method always returns true, shutdown is never vetoed.
            if (mainWindow != null)
                mainWindow.PopoverContentViewController.Exiting = true;

            return true; // normal termination
        }
        

        /// <summary>
        /// Make the Mini window to show up
        /// </summary>
        public void OpenMainWindow()
        {
            try
            {
                if (PopoverWindow == null)
                    return;

                // Drops requests that arrive within 500 ms after a deactivation close.
                if (IgnoreReopen)
                    return;

                // A window that is already visible is only focused, and its position is left
                // unchanged.
                if (PopoverWindow.IsVisible)
                {
                    PopoverWindow.Focus();
                    return;
                }

                PopoverWindow.Show();
                PopoverWindow.WindowState = WindowState.Normal;
                // EnsureHandle creates the native handle if it does not exist yet, so
                // SetForegroundWindow always gets a valid window to bring to the front.
                SetForegroundWindow(new System.Windows.Interop.WindowInteropHelper(PopoverWindow).EnsureHandle());

                if (!PopoverWindow.HasBeenDragged)
                {
                    // Place window a few pixels away from the bottom right corner, above the notification area
                    Rect workingArea = SystemParameters.WorkArea;
                    // Example: a work area with right edge 1920 and bottom 1040 and a 360×600
                    // window gives Left = 1920 − 360 − 10 = 1550 and Top = 1040 − 600 − 10 = 430.
                    // Only undragged windows are placed this way, so a dragged window reopens
                    // where it was left.
                    double margin = 10;
                    PopoverWindow.Left = workingArea.Right - PopoverWindow.Width;
                    PopoverWindow.Top = workingArea.Bottom - PopoverWindow.Height;
                    PopoverWindow.Left -= margin;
                    PopoverWindow.Top -= margin;
                }
            }
            catch { }
        }

        /// <summary>
        /// Reads the DevKitAllowTracking value from the main application's per-user settings for
        /// the same assembly version. It returns false when the folder is missing, no file matches,
        /// parsing fails or the setting is absent.
        /// </summary>
        private bool IsTrackingEnabled()
        {
            try
            {
                // 1) Get assembly version

                var version = Assembly.GetExecutingAssembly().GetName().Version;

                // If the PrivaZa folder under LocalApplicationData does not exist,
                // EnumerateDirectories throws, and the outer catch makes the result false.
                var allUsersPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "PrivaZa"
                );

                if (version == null)
                    return false;

                // 2) Iterate over subfolders in data root

                foreach (var cydaTraWithHashFolder in Directory.EnumerateDirectories(allUsersPath))
                {
                    // Each folder is tried in its own try block, so one unreadable or malformed
                    // file does not end the search. The first folder, in enumeration order, that
                    // yields the setting decides the result.
                    try
                    {
                        // Only the main application's settings folders, named "cydaTra.exe…", are
                        // searched. Other folders are skipped.
                        if (!Path.GetFileName(cydaTraWithHashFolder).StartsWith("cydaTra.exe"))
                            continue;

                        // 3) Subfolders names are cydaTra.exe_Url_<random url>. In these each version gets its own folders with user.config files

                        var userConfigPath =
                            Path.Combine(
                                Path.Combine(cydaTraWithHashFolder, version.ToString()),
                                "user.config"
                            );

                        if (!File.Exists(userConfigPath))
                            continue;

                        var bytes = File.ReadAllBytes(userConfigPath);
                        var xml = Encoding.UTF8.GetString(bytes);

                        if (xml == null)
                            continue;

                        var settings = new XmlDocument();
                        var readerSettings = new XmlReaderSettings
                        {
                            DtdProcessing = DtdProcessing.Ignore,
                        };
                        // DTDs in the file are ignored rather than processed while the XML is
                        // loaded.
                        var reader = XmlReader.Create(new StringReader(xml), readerSettings);
                        settings.Load(reader);

                        // 4) Navigate deep into parsed xml document

                        foreach (var c0 in settings.ChildNodes)
                        {
                            // The walk matches elements by name along configuration > userSettings
                            // > DevKit.Properties.Settings > setting, skipping every other node at
                            // each level.
                            var n0 = c0 as XmlNode;

                            if (n0 == null || n0.Name != "configuration")
                                continue;

                            foreach (var c1 in n0.ChildNodes)
                            {
                                var n1 = c1 as XmlNode;

                                if (n1 == null || n1.Name != "userSettings")
                                    continue;

                                foreach(var c2 in n1.ChildNodes)
                                {
                                    var n2 = c2 as XmlNode;

                                    if (n2 == null || n2.Name != "DevKit.Properties.Settings")
                                        continue;

                                    foreach (var c3 in n2.ChildNodes)
                                    {
                                        var n3 = c3 as XmlNode;

                                        if (n3 == null || n3.Name != "setting")
                                            continue;

                                        if (n3.Attributes == null)
                                            continue;

                                        foreach (XmlAttribute a in n3.Attributes)
                                        {
                                            if (a.Name != "name")
                                                continue;

                                            if (a.Value != "DevKitAllowTracking")
                                                continue;

                                            // The value element must be the setting's first child,
                                            // or this setting is skipped.
                                            var n4 = n3.FirstChild;

                                            if (n4 == null || n4.Name != "value")
                                                continue;

                                            // The comparison lowercases the text, so "True" and
                                            // "TRUE" mean enabled, and any other text, including
                                            // "1", means disabled.
                                            var str = n4.InnerText;

                                            if (str == null)
                                                continue;

                                            // 5) Extract "DevKitAllowTracking" setting

                                            return str.ToLower() == "true";
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch { }
                }

            }
            catch { }

            // Reached when no folder supplies the setting, or when an error escapes to the outer
            // catch.
            return false;
        }
	}
}
