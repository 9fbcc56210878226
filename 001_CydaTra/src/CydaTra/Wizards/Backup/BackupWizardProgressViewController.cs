/*
 * Runs the progress step of the backup wizard. When the page becomes active, it starts one
 * asynchronous backup of the wizard's device with the reason given at construction, and stores the
 * running operation in the inherited Operation. Later activations find Operation set and start
 * nothing. A flag lets disposal reach the base class only once, whether it comes from the
 * finalizer or from an explicit Dispose.
 */
using NORSANEX;
using CydaTra.Helpers;

namespace CydaTra.Wizards.Backup
{
    public class BackupWizardProgressViewController : WizardWindowProgressViewController
    {
        public BackupWizardProgressViewController(VersionedBackupInfo.VersionedBackupReason backupReason = VersionedBackupInfo.VersionedBackupReason.Manual) {
            _BackupReason = backupReason;
            InitializeComponent();
		}

        VersionedBackupInfo.VersionedBackupReason _BackupReason { get; set; }

		public override void WillBecomeActive() { }

		public override void DidBecomeActive() {
            base.DidBecomeActive();

            // Already has an operation (means we've already backed up)
            if (Operation != null)
                return;

            // Should not happen
            if (Wizard?.iOSDevice == null)
                return;

            var backupOperation = Wizard?.iOSDevice?.backup(512u, "", false, _BackupReason).unsafePointer();
            if (backupOperation != null) {
                Operation = backupOperation;
                backupOperation.runASync();
            }
		}

		public override bool ShouldBeSkipped() { return false; }

		bool Disposed { get; set; }
		~BackupWizardProgressViewController() {
			Dispose(false);
		}

		protected override void Dispose(bool disposing) {
			if (Disposed)
				return;

			Disposed = true;

			base.Dispose(disposing);
		}
	}
}
