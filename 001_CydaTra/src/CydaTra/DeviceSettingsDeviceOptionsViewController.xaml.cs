/*
 * Embeds the device options wizard page as one pane of an iOS device's settings. Each appearance
 * calls Reset, which creates a new wizard controller, shows it in a fresh Frame as ContentElement,
 * and binds this view's EnableSaveAndDiscard one-way to the wizard's property of the same name.
 * Save hands off to the wizard's ApplySettings, and CanLeave refuses while the bound flag is true.
 * Disappearing clears the binding.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using BetterDP;
using NORSANEX;
using DevKit;
using ViewKit;

namespace CydaTra
{
    public partial class DeviceSettingsDeviceOptionsViewController : ViewController, IDeviceSetting, ISavable
    {
        public bool EnableScrolling => true;

        [DP]
        public DeviceItem Item { get => this.Get<DeviceItem>(); set => this.Set(value); }

        [DP]
        public string Title { get => this.Get<string>(); set => this.Set(value); }

        [DP]
        public Wizards.Options.DeviceSettingsWizardViewController DeviceSettingsViewController { get => this.Get<Wizards.Options.DeviceSettingsWizardViewController>(); set => this.Set(value); }

        [DP]
        public FrameworkElement ContentElement { get => this.Get<FrameworkElement>(); set => this.Set(value); }

        /// <summary>
        /// A plain WPF dependency property defaulting to false, which BindingOperations binds
        /// below.
        /// </summary>
        public static DependencyProperty EnableSaveAndDiscardProperty = DependencyProperty.Register("EnableSaveAndDiscard", typeof(bool), typeof(DeviceSettingsDeviceOptionsViewController),
                                                                                                    new PropertyMetadata(false));

        public bool EnableSaveAndDiscard
        {
            get { return (bool)GetValue(EnableSaveAndDiscardProperty); }
            set { SetValue(EnableSaveAndDiscardProperty, value); }
        }

        static DeviceSettingsDeviceOptionsViewController()
        {
            DP.InitializeProperties(typeof(DeviceSettingsDeviceOptionsViewController));
        }

        public DeviceSettingsDeviceOptionsViewController(DeviceItem item)
        {
            Item = item;
            InitializeComponent();
        }

        protected override void ViewDidDisappear()
        {
            base.ViewDidDisappear();
            // Clearing the binding returns the flag to its default false, so CanLeave no longer
            // blocks once the view is gone.
            BindingOperations.ClearBinding(this, EnableSaveAndDiscardProperty);
        }

        protected override void ViewDidAppear()
        {
            base.ViewDidAppear();
            Reset();
        }

        #region IDeviceSetting

        /// <summary>
        /// Null means this pane shows no status.
        /// </summary>
        public DisplayableStatus? GetStatus()
        {
            return null;
        }

        #endregion

        #region ISavable

        public void Save()
        {
            DeviceSettingsViewController?.ApplySettings();
        }

        public void Reset()
        {
            // Drops the binding to the previous wizard before a new one is made. For a
            // non-iOSDevice nothing else runs, so the flag stays false and the old content
            // remains.
            BindingOperations.ClearBinding(this, EnableSaveAndDiscardProperty);

            if (Item.Device is iOSDevice device)
            {
                DeviceSettingsViewController = new Wizards.Options.DeviceSettingsWizardViewController(device, false);
                var frame = new Frame();
                ContentElement = frame;
                frame.Navigate(DeviceSettingsViewController);
                DeviceSettingsViewController.WillBecomeActive();
                // One-way only: the wizard drives the flag, and this view never writes back to it.
                BindingOperations.SetBinding(this, EnableSaveAndDiscardProperty, new Binding("EnableSaveAndDiscard")
                {
                    Source = DeviceSettingsViewController,
                    Mode = BindingMode.OneWay
                });
            }
        }

        #endregion

        /// <summary>
        /// Mirrors the wizard's unsaved-changes flag through the binding set in Reset.
        /// </summary>
        public bool CanLeave()
        {
            return !EnableSaveAndDiscard;
        }
    }
}
