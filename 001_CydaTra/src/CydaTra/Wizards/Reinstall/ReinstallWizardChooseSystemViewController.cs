using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using NORSANEX;

namespace CydaTra.Wizards.Reinstall
{
    /// <summary>
    /// The toolkit's "installScreen": the user picks the system file (.ipsw) to install on the
    /// screen's device; the install button stays off until a file is chosen, then hands the file to
    /// the toolkit and shows its operation on a progress page.
    /// </summary>
    public class ReinstallWizardChooseSystemViewController : WizardWindowScreenDataController
    {
        readonly TextBlock _Path = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 12, 0, 0) };

        public ReinstallWizardChooseSystemViewController()
        {
            Title = L10N.Localize("InstalliOS_Label");
            var choose = new Button { Content = L10N.Localize("Choose_UserAction"), HorizontalAlignment = HorizontalAlignment.Left, MinWidth = 90 };
            choose.Click += (o, e) => Choose();
            var panel = new StackPanel { Margin = new Thickness(24) };
            panel.Children.Add(new TextBlock { Text = Title, FontSize = 18, Margin = new Thickness(0, 0, 0, 12) });
            panel.Children.Add(choose);
            panel.Children.Add(_Path);
            Content = panel;
        }

        string _SystemPath;

        public override void DidBecomeActive()
        {
            base.DidBecomeActive();
            Update();
        }

        void Update()
        {
            _Path.Text = _SystemPath ?? "";
            if (Wizard == null)
                return;
            Wizard.RightButtonText = Title;
            Wizard.RightButtonEnabled = _SystemPath != null;
            Wizard.RightButtonCustomAction = Install;
        }

        void Choose()
        {
            var dialog = new OpenFileDialog { Filter = "IPSW (*.ipsw)|*.ipsw" };
            if (dialog.ShowDialog(Window.GetWindow(this)) != true || Wizard == null)
                return;
            _SystemPath = dialog.FileName;
            Update();
        }

        void Install()
        {
            if (Wizard is not { } wizard || ScreenData?.device().unsafePointer()?.ConvertToType<iOSDevice>() is not iOSDevice device)
                return;
            var progress = new WizardWindowProgressViewController();
            wizard.InsertNextController(progress, true);
            var operation = device.installSystem(_SystemPath).unsafePointer();
            progress.Operation = operation;
            operation.runASync();
        }
    }
}
