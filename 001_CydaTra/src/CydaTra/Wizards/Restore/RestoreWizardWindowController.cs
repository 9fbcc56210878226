using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NORSANEX;

namespace CydaTra.Wizards.Restore
{
    /// <summary>
    /// Restores a device from one of its own backups: choose the backup, then the restore runs.
    /// The device must be connected.
    /// </summary>
    public class RestoreWizardWindowController : WizardWindowController
    {
        public RestoreWizardWindowController(iOSDevice device)
            : base(L10N.Localize("RestoreABackup_UserAction"), device, true)
        {
            var backups = RestoreWizardChooseViewController.ForBackupsOf(device);
            AddController(backups);
            AddController(new RestoreWizardProgressViewController(() => device, () => backups.Selected as VersionedBackupInfo));
        }
    }

    /// <summary>
    /// Restores a backup-only entry onto a connected device: choose the backup, then the device,
    /// then the restore runs on that device.
    /// </summary>
    public class RestoreBackupWizardWindowController : WizardWindowController
    {
        public RestoreBackupWizardWindowController(iOSDevice backupDevice)
            : base(L10N.Localize("RestoreABackup_UserAction"), backupDevice, false)
        {
            var backups = RestoreWizardChooseViewController.ForBackupsOf(backupDevice);
            var devices = new RestoreWizardChooseViewController(L10N.Localize("TransferToDevice_UserAction"), L10N.Localize("RestoreABackup_UserAction"), () =>
                (Application.Current?.MainWindow as MainWindow)?.PopoverContentViewController.DeviceItems
                    .Select(o => o.Device)
                    .Where(o => o != null && o.type() == Device.Type.iOS && o.kind() != Device.Kind.MobileBackup && o.reachabilityStatus() != Device.ReachabilityStatus.Unreachable)
                    .Select(o => new KeyValuePair<string, object>(o.displayName(), o)).ToList()
                ?? new List<KeyValuePair<string, object>>());
            AddController(backups);
            AddController(devices);
            AddController(new RestoreWizardProgressViewController(() => devices.Selected as iOSDevice, () => backups.Selected as VersionedBackupInfo));
        }
    }

    /// <summary>
    /// A page with a list to choose one entry from; Next stays off until one is chosen. The list
    /// is read each time the page becomes active.
    /// </summary>
    public class RestoreWizardChooseViewController : WizardWindowDelegate
    {
        readonly string _ActionTitle;
        readonly Func<List<KeyValuePair<string, object>>> _Items;
        readonly ListBox _List = new ListBox { DisplayMemberPath = "Key", Margin = new Thickness(24, 12, 24, 24) };

        public RestoreWizardChooseViewController(string title, string actionTitle, Func<List<KeyValuePair<string, object>>> items)
        {
            Title = title;
            _ActionTitle = actionTitle;
            _Items = items;
            var header = new TextBlock { Text = title, FontSize = 18, Margin = new Thickness(24, 24, 24, 0) };
            var panel = new DockPanel();
            DockPanel.SetDock(header, Dock.Top);
            panel.Children.Add(header);
            panel.Children.Add(_List);
            Content = panel;
            _List.SelectionChanged += (o, e) => UpdateButtons();
        }

        /// <summary>
        /// The device's backups, newest first, by date, size and reason.
        /// </summary>
        public static RestoreWizardChooseViewController ForBackupsOf(iOSDevice device)
            => new RestoreWizardChooseViewController(L10N.Localize("RestoreABackup_UserAction"), L10N.Localize("RestoreABackup_UserAction"), () =>
            {
                var manager = BackupVersioningManager.versioningManagerForDevice(device).unsafePointer();
                var backups = new List<VersionedBackupInfo>();
                if (manager?.mainBackup() is VersionedBackupInfo main)
                    backups.Add(main);
                backups.AddRange(manager?.versionedBackups() ?? new List<VersionedBackupInfo>());
                return backups.Select(o => new KeyValuePair<string, object>(o.unixTimestamp().FromUnixTimestamp().ToString("g") + " – " + Labels.SubtitleForVersionedBackup(o), o)).ToList();
            });

        public object Selected => _List.SelectedItem is KeyValuePair<string, object> item ? item.Value : null;

        public override void WillBecomeActive()
        {
            base.WillBecomeActive();
            _List.ItemsSource = _Items();
            _List.SelectedIndex = _List.Items.Count > 0 ? 0 : -1;
        }

        public override void DidBecomeActive()
        {
            base.DidBecomeActive();
            UpdateButtons();
        }

        void UpdateButtons()
        {
            if (Wizard is not { } wizard || wizard.CurrentController != this)
                return;
            wizard.RightButtonText = wizard.NextButtonTitleWithPossibleAction(_ActionTitle);
            wizard.RightButtonEnabled = Selected != null;
        }
    }

    /// <summary>
    /// Runs the restore of the chosen backup onto the chosen device when it first becomes active.
    /// </summary>
    public class RestoreWizardProgressViewController : WizardWindowProgressViewController
    {
        readonly Func<iOSDevice> _Target;
        readonly Func<VersionedBackupInfo> _Backup;

        public RestoreWizardProgressViewController(Func<iOSDevice> target, Func<VersionedBackupInfo> backup)
        {
            _Target = target;
            _Backup = backup;
        }

        public override void DidBecomeActive()
        {
            base.DidBecomeActive();
            if (Operation != null || _Target() is not iOSDevice target)
                return;
            OperationDevice = target;
            var operation = target.restore(_Backup()).unsafePointer();
            Operation = operation;
            operation.runASync();
        }
    }
}
