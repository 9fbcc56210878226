using System;
using System.Reflection;
using System.Windows;
using Microsoft.Win32;

namespace CydaTra.Shared
{
    /// <summary>
    /// The program's WPF application: it lives in the notification area, so it ends only through
    /// SafeShutdown (or an explicit Shutdown), never because a window closed.
    /// </summary>
    public abstract class Application : System.Windows.Application
    {
        protected Application()
        {
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
        }

        /// <summary>
        /// This program as an entry of the user's startup programs.
        /// </summary>
        public StartupItem LoginItem { get; } = new StartupItem(Assembly.GetEntryAssembly().GetName().Name, Assembly.GetEntryAssembly().Location);

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            DoStartup();
        }

        /// <summary>
        /// Builds the program's user interface once the application runs.
        /// </summary>
        protected abstract void DoStartup();

        /// <summary>
        /// Asked by SafeShutdown before quitting; false keeps the program running.
        /// </summary>
        public virtual bool ShouldShutDown()
        {
            return true;
        }

        public void SafeShutdown()
        {
            if (ShouldShutDown())
            {
                Shutdown();
            }
        }

        /// <summary>
        /// The answer comes later on the UI thread, as from the system's own login-item services.
        /// </summary>
        public void IsLoginItemEnabled(Action<bool> completion)
        {
            var enabled = LoginItem.IsEnabled;
            Dispatcher.BeginInvoke(new Action(() => completion(enabled)));
        }

        /// <summary>
        /// Makes the program start when the user logs in; completion (may be null) gets whether it
        /// now does.
        /// </summary>
        public void EnableLoginItem(Action<bool> completion)
        {
            LoginItem.Enable();
            var enabled = LoginItem.IsEnabled;
            if (completion != null)
            {
                Dispatcher.BeginInvoke(new Action(() => completion(enabled)));
            }
        }

        /// <summary>
        /// A program that Windows starts when the user logs in: a value of the user's
        /// Software\Microsoft\Windows\CurrentVersion\Run key.
        /// </summary>
        public class StartupItem
        {
            private const string RunKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";

            public StartupItem(string name, string executablePath)
            {
                Name = name;
                Command = "\"" + executablePath + "\"";
            }

            public string Name { get; }

            public string Command { get; }

            /// <summary>
            /// True when the entry exists and starts this program (not a copy elsewhere).
            /// </summary>
            public bool IsEnabled
            {
                get
                {
                    using (var key = Registry.CurrentUser.OpenSubKey(RunKeyPath))
                    {
                        return string.Equals(key?.GetValue(Name) as string, Command, StringComparison.OrdinalIgnoreCase);
                    }
                }
            }

            public void Enable()
            {
                using (var key = Registry.CurrentUser.CreateSubKey(RunKeyPath))
                {
                    key.SetValue(Name, Command);
                }
            }
        }
    }
}
