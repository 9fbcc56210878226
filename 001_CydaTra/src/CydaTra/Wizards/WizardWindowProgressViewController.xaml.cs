using System;
using System.Windows;
using System.Windows.Threading;
using NORSANEX;

namespace CydaTra.Wizards
{
    /// <summary>
    /// The last page of a wizard: shows the progress of the toolkit operation a subclass hands it
    /// as Operation. While it runs, the left button cancels it; once it ends, the right button
    /// closes the wizard.
    /// </summary>
    public partial class WizardWindowProgressViewController : WizardWindowDelegate, IDisposable
    {
        readonly DispatcherTimer _Timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
        Operation _Operation;

        public WizardWindowProgressViewController()
        {
            InitializeComponent();
            _Timer.Tick += (o, e) => Refresh();
        }

        public Operation Operation
        {
            get => _Operation;
            set
            {
                _Operation = value;
                if (value != null)
                {
                    OperationDevice ??= Wizard?.Device;
                    _Timer.Start();
                }
                Refresh();
            }
        }

        /// <summary>
        /// The device the operation works on; the wizard's device unless a subclass says otherwise.
        /// </summary>
        public Device OperationDevice { get; protected set; }

        public override void DidBecomeActive()
        {
            base.DidBecomeActive();
            Refresh();
        }

        void Refresh()
        {
            var operation = Operation;
            if (operation == null)
                return;
            var progress = operation.progress();
            _Message.Text = progress.message();
            _ProgressBar.IsIndeterminate = !operation.finished() && progress.indeterminate();
            _ProgressBar.Value = progress.fractionCompleted();
            if (operation.finished())
                _Timer.Stop();

            var wizard = Wizard;
            if (wizard == null || wizard.CurrentController != this)
                return;
            if (operation.finished())
            {
                wizard.LeftButtonVisible = false;
                wizard.LeftButtonCustomAction = null;
                wizard.RightButtonEnabled = true;
            }
            else
            {
                wizard.LeftButtonText = L10N.Localize("Cancel_UserAction");
                wizard.LeftButtonCustomAction = operation.cancel;
                wizard.RightButtonEnabled = false;
            }
        }

        bool Disposed { get; set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (Disposed)
                return;
            Disposed = true;
            if (disposing)
            {
                _Timer.Stop();
                _Operation = null;
            }
        }
    }
}
