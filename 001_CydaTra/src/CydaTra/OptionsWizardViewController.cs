/*
 * Provides a wizard page that embeds a DeviceSettingsViewController for the wizard's device. The
 * page title comes from Kind once the view is initialized. WillBecomeActive creates the settings
 * controller the first time a matching DeviceItem exists. DidBecomeActive then sets the wizard's
 * left and right buttons from Behavior, the page's position and ActionTitle. Every navigation
 * action first asks Controller.CanLeave(); while Controller is null, CanLeave is treated as false
 * and the buttons do nothing.
 */
using BetterDP;
using NORSANEX;
using CydaTra.Wizards;
using System;
using System.Windows;
using System.Windows.Controls;

namespace CydaTra
{
    /// <summary>
    /// Interaction logic for OptionsWizardViewController.xaml
    /// </summary>
    public partial class OptionsWizardViewController : WizardWindowDelegate, IDisposable
    {
        /// <summary>
        /// The base Behavior is redirected to the settable OverrideBehavior, so a caller can switch
        /// a page to Transient after construction.
        /// </summary>
        public override WizardWindowDelegate.BehaviorStyle Behavior => OverrideBehavior;
        public WizardWindowDelegate.BehaviorStyle OverrideBehavior { get; set; }

        [DP] public DeviceSettingsViewController Controller { get => this.Get<DeviceSettingsViewController>(); set => this.Set(value); }

        readonly string ActionTitle;
        readonly DeviceSettingsViewController.Kind Kind;
        bool Disposed;

        static OptionsWizardViewController()
            => typeof(OptionsWizardViewController).InitializeProperties();

        public OptionsWizardViewController(
            string actionTitle = null,
            DeviceSettingsViewController.Kind kind = DeviceSettingsViewController.Kind.Normal,
            WizardWindowDelegate.BehaviorStyle behavior = BehaviorStyle.Normal
            ) : base()
        {
            ActionTitle = actionTitle;
            Kind = kind;
            OverrideBehavior = behavior;
            // The handler is attached before InitializeComponent, so it is in place before the
            // view can report Initialized.
            Initialized += ViewDidLoad;
            InitializeComponent();
        }

        private void ViewDidLoad(object sender, EventArgs e)
        {
            // Spyware and Backup share the backup title; any other Kind leaves Title unchanged.
            switch (Kind)
            {
            case DeviceSettingsViewController.Kind.Normal:
                Title = L10N.Localize("Settings_Title");
                break;
            case DeviceSettingsViewController.Kind.Spyware:
                Title = L10N.Localize("BackupOptions_Title");
                break;
            case DeviceSettingsViewController.Kind.Backup:
                Title = L10N.Localize("BackupOptions_Title");
                break;
            }
        }

        public override void WillBecomeActive()
        {
            base.WillBecomeActive();
            Device device = Wizard?.Device;
            // Controller is built once and reused on later activations. If the wizard has no
            // device, or the provider has no item for it, Controller stays null.
            if (device != null && DeviceItemProvider.Shared.ItemForDevice(device) is DeviceItem deviceItem)
                if (Controller == null)
                {
                    Controller = new DeviceSettingsViewController(deviceItem, Kind);
                    Controller.ShowToolbar = false;
                }
        }

        public override void DidBecomeActive()
        {
            base.DidBecomeActive();
            WizardWindowController wizard = Wizard;
            if (wizard == null)
                return;
            // Defaults are set first: right button shown, left button hidden, Previous/Next wired.
            // The branches below only override them.
            wizard.RightButtonVisible = true;
            wizard.LeftButtonVisible = false;
            wizard.LeftButtonCustomAction = Previous;
            wizard.RightButtonCustomAction = Next;
            // A transient page shows only a Back button, and that button also removes the page
            // from the wizard.
            if (Behavior == BehaviorStyle.Transient)
            {
                wizard.LeftButtonText = L10N.Localize("Back(Navigation)_UserAction");
                wizard.LeftButtonCustomAction = TransientBack;
                wizard.RightButtonCustomAction = null;
                wizard.LeftButtonVisible = true;
                wizard.RightButtonVisible = false;
            }
            else
            {
                // A page that is first or last gets the finishing label. The left button appears
                // only when the page is first and not also last. A middle page gets Next and a
                // visible left button.
                if (wizard.IsFirstController(this) || wizard.IsLastController(this))
                {
                    wizard.RightButtonText = ActionTitle ?? L10N.Localize("Done_UserConfirmation");
                    if (wizard.IsFirstController(this) && !Wizard.IsLastController(this))
                        wizard.LeftButtonVisible = true;
                }
                else
                {
                    wizard.RightButtonText = ActionTitle ?? L10N.Localize("Next(Navigation)_UserAction");
                    wizard.LeftButtonVisible = true;
                }
                // Without a custom action title the left button becomes Cancel, replacing
                // Previous, and is shown on the first page even when it is also the last.
                if (ActionTitle == null || ActionTitle?.Length <= 0)
                {
                    wizard.LeftButtonText = L10N.Localize("Cancel_UserAction");
                    wizard.LeftButtonCustomAction = Cancel;
                    if (wizard.IsFirstController(this))
                        wizard.LeftButtonVisible = true;
                }
            }
        }

        /// <summary>
        /// The wizard moves to the previous page before this page is removed from it.
        /// </summary>
        private void TransientBack()
        {
            if (Controller?.CanLeave() ?? false)
            {
                Wizard?.Previous();
                Wizard?.RemoveController(this);
            }
        }

        private void Cancel()
        {
            if (Controller?.CanLeave() ?? false)
                Wizard?.Close();
        }

        private void Previous()
        {
            if (Controller?.CanLeave() ?? false)
                Wizard?.Previous();
        }

        private void Next()
        {
            if (Controller?.CanLeave() ?? false)
                Wizard?.Next();
        }

        /// <summary>
        /// The Disposed flag makes repeated calls do nothing. Disposing clears Controller, which
        /// releases the embedded settings controller held by the dependency property.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (Disposed)
                return;
            Disposed = true;
            if (disposing)
            {
                Controller = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
