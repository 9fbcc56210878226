/*
 * Declares the app's shared commands as static CommandInfo fields, each identified by a name
 * string. Exactly two commands carry key gestures: QuitCydaTra on Alt+F4 and ShowHelp on F1. The
 * fields are created once, when the class is first used, and every reference shares the same
 * instances.
 */
using System.Windows.Input;
using CydaTra.Helpers;

namespace CydaTra
{
    public static class Commands
    {
        // Basic actions
        public static readonly CommandInfo ShowAboutWindow            = new CommandInfo("ShowAboutWindow");
        /// <summary>
        /// The tray menu's Preferences item calls the window's ShowPreferences method directly
        /// instead of going through this command.
        /// </summary>
        public static readonly CommandInfo ShowPreferences            = new CommandInfo("ShowPreferences");
        /// <summary>
        /// Alt+F4 is bound to QuitCydaTra, so the standard close gesture quits instead of only
        /// closing the window.
        /// </summary>
        public static readonly CommandInfo QuitCydaTra                = new CommandInfo("QuitCydaTra", Key.F4, ModifierKeys.Alt);
        /// <summary>
        /// F1 with no modifier keys opens help.
        /// </summary>
        public static readonly CommandInfo ShowHelp                   = new CommandInfo("ShowHelp", Key.F1);
        public static readonly CommandInfo CheckForUpdate             = new CommandInfo("CheckForUpdate");
        public static readonly CommandInfo ShowFeedbackWindow         = new CommandInfo("ShowFeedbackWindow");
        /// <summary>
        /// BackupDevice, StopBackup, RestoreDevice and ShowBackupOptions are separate commands, so
        /// starting and stopping a backup can be bound and enabled independently.
        /// </summary>
        public static readonly CommandInfo BackupDevice               = new CommandInfo("BackupDevice");
        public static readonly CommandInfo ShowQuickTransfer          = new CommandInfo("ShowQuickTransfer");
        public static readonly CommandInfo StopBackup                 = new CommandInfo("StopBackup");
        public static readonly CommandInfo RestoreDevice              = new CommandInfo("RestoreDevice");
        public static readonly CommandInfo ShowBackupOptions          = new CommandInfo("ShowBackupOptions");
        public static readonly CommandInfo ChangeDeviceName           = new CommandInfo("ChangeDeviceName");
        /// <summary>
        /// OpenCydaTra is a command of its own, separate from the tray menu's Open item, which
        /// shows the popover directly through OpenMainWindow.
        /// </summary>
        public static readonly CommandInfo OpenCydaTra                = new CommandInfo("OpenCydaTra");
        public static readonly CommandInfo ShowBackups                = new CommandInfo("ShowBackups");
        public static readonly CommandInfo ShowNotifications          = new CommandInfo("ShowNotifications");
        public static readonly CommandInfo ShowBatteryInfo            = new CommandInfo("ShowBatteryInfo");
        public static readonly CommandInfo ShowDeviceConsole          = new CommandInfo("ShowDeviceConsole");
        public static readonly CommandInfo AppleSupportCoverage       = new CommandInfo("AppleSupportCoverage");
        /// <summary>
        /// ForgetDevice and the power commands below carry only their names and no key gestures.
        /// </summary>
        public static readonly CommandInfo ForgetDevice               = new CommandInfo("ForgetDevice");
        public static readonly CommandInfo SleepDevice                = new CommandInfo("SleepDevice");
        public static readonly CommandInfo RestartDevice              = new CommandInfo("RestartDevice");
        public static readonly CommandInfo ShutDownDevice             = new CommandInfo("ShutDownDevice");
        public static readonly CommandInfo ReviewAllDevices           = new CommandInfo("ReviewAllDevices");
    }
}
