using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using CydaTra.UICustom;
using NORSANEX;

namespace CydaTra.Wizards.QuickTransfer
{
    /// <summary>
    /// Copies files to a connected device. Files dropped on the device go straight to the copy;
    /// otherwise a drop page collects them first.
    /// </summary>
    public class QuickTransferWizardWindowController : WizardWindowController
    {
        public QuickTransferWizardWindowController(iOSDevice device, List<string> paths)
            : base(L10N.Localize("QuickTransfer_UserAction"), device, true)
        {
            var files = new List<string>(paths ?? new List<string>());
            AddController(new QuickTransferWizardDropViewController(files, files.Count > 0));
            AddController(new QuickTransferWizardProgressViewController(files));
        }
    }

    /// <summary>
    /// Files dropped on the page join the list to copy; Next stays off while it is empty.
    /// </summary>
    public class QuickTransferWizardDropViewController : WizardWindowDelegate
    {
        readonly List<string> _Files;
        readonly bool _Skip;
        readonly ListBox _List = new ListBox { Margin = new Thickness(24), IsHitTestVisible = false, Background = null, BorderThickness = new Thickness(0) };

        public QuickTransferWizardDropViewController(List<string> files, bool skip)
        {
            _Files = files;
            _Skip = skip;
            Title = L10N.Localize("QuickTransfer_UserAction");
            var drop = new DropView
            {
                OnFilesDropped = dropped =>
                {
                    _Files.AddRange(dropped);
                    Update();
                }
            };
            var grid = new Grid();
            grid.Children.Add(new QuickTransferDropZoneView());
            grid.Children.Add(_List);
            grid.Children.Add(drop);
            Content = grid;
        }

        public override bool ShouldBeSkipped() { return _Skip; }

        public override void DidBecomeActive()
        {
            base.DidBecomeActive();
            Update();
        }

        void Update()
        {
            _List.ItemsSource = _Files.ConvertAll(Path.GetFileName);
            if (Wizard is not { } wizard || wizard.CurrentController != this)
                return;
            wizard.RightButtonText = wizard.NextButtonTitleWithPossibleAction(L10N.Localize("TransferToDevice_UserAction"));
            wizard.RightButtonEnabled = _Files.Count > 0;
        }
    }

    /// <summary>
    /// Starts copying the files to the wizard's device when it first becomes active.
    /// </summary>
    public class QuickTransferWizardProgressViewController : WizardWindowProgressViewController
    {
        readonly List<string> _Files;

        public QuickTransferWizardProgressViewController(List<string> files)
        {
            _Files = files;
        }

        public override void DidBecomeActive()
        {
            base.DidBecomeActive();
            if (Operation != null || Wizard?.iOSDevice is not iOSDevice device)
                return;
            var operation = device.transferFiles(_Files).unsafePointer();
            Operation = operation;
            operation.runASync();
        }
    }
}
