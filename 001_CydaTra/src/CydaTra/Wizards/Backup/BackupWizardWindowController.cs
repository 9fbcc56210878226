/*
 * Builds the backup wizard for a device, or skips it. With Behavior.Auto and no need for a wizard,
 * the constructor starts a manual backup in the background and then throws. CreateController turns
 * any exception into null, so callers get null in that case as well as on failure. Otherwise the
 * wizard gets an options page when NeedsToRunAsWizard says so, followed by the progress page that
 * runs the backup.
 */
using System;
using NORSANEX;
using CydaTra.Helpers;

namespace CydaTra.Wizards.Backup
{
    public class BackupWizardWindowController : WizardWindowController
    {
        public enum Behavior
        {
            Auto,
            ForceWizard
        }

        public static BackupWizardWindowController CreateController(NORSANEX.Device device, Behavior behavior = Behavior.Auto)
        {
            try
            {
                return new BackupWizardWindowController(device, behavior);
            }
            catch
            {
                return null;
            }
        }

        private BackupWizardWindowController(NORSANEX.Device device, Behavior behavior)
                : base(L10N.Localize("Backup_UserAction"), device, false)
        {
            var needsToRunAsWizard = NeedsToRunAsWizard();

            if (!needsToRunAsWizard && behavior == Behavior.Auto)
            {
                var operation = iOSDevice?.backup(512u, "", false, VersionedBackupInfo.VersionedBackupReason.Manual, false).unsafePointer();
                operation?.runASync();
                throw new Exception();
            }

            // With ForceWizard on a device that needs no wizard, only the progress page is added.
            if (needsToRunAsWizard)
                AddController(new OptionsWizardViewController(L10N.Localize("Backup_UserAction"), DeviceSettingsViewController.Kind.Backup));

			AddController(new BackupWizardProgressViewController(VersionedBackupInfo.VersionedBackupReason.Manual));
		}

        /// <summary>
        /// The wizard is needed when the device was never backed up on this computer, or when no
        /// backup exists or its cydaTraBackupVersion is below 3.
        /// </summary>
        public bool NeedsToRunAsWizard()
        {
            var backup = iOSDevice?.getBackup().unsafePointer();

            // A null iOSDevice skips this test and also leaves backup null, so the method returns
            // true.
            if (iOSDevice != null && !iOSDevice.backedUpOnThisComputer())
                return true;

            if (backup == null || backup.cydaTraBackupVersion() < 3)
                return true;

            return false;
        }
    }
}
