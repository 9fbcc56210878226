using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using BetterDP;
using NORSANEX;
using ViewKit;

namespace CydaTra.Wizards.Options
{
    /// <summary>
    /// Device options: whether the device backs up by itself when it is connected over USB. With
    /// applyOnChange a change goes to the device at once; otherwise it waits for ApplySettings.
    /// </summary>
    public class DeviceSettingsWizardViewController : ViewController
    {
        [DP] public bool BackupWhenConnectedViaUSB { get => this.Get<bool>(); set => this.Set(value); }
        [DP] public bool EnableSaveAndDiscard { get => this.Get<bool>(); set => this.Set(value); }

        private readonly iOSDevice Device;
        private readonly bool ApplyOnChange;
        private bool IgnoreUpdates;

        static DeviceSettingsWizardViewController() { DP.InitializeProperties(typeof(DeviceSettingsWizardViewController)); }

        public DeviceSettingsWizardViewController(iOSDevice device, bool applyOnChange)
        {
            Device = device;
            ApplyOnChange = applyOnChange;
            var checkBox = new CheckBox { Content = "Back up when connected via USB" };
            checkBox.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(BackupWhenConnectedViaUSB)) { Source = this, Mode = BindingMode.TwoWay });
            Content = checkBox;
        }

        private TaskInfo Config() => Device.getAutoBackupConfig()?.unsafePointer();

        /// <summary>
        /// Loads the device's current value, dropping any pending change.
        /// </summary>
        public void WillBecomeActive()
        {
            IgnoreUpdates = true;
            BackupWhenConnectedViaUSB = Config()?.launchTaskWhenConnectingViaUSB() ?? false;
            EnableSaveAndDiscard = false;
            IgnoreUpdates = false;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (IgnoreUpdates || e.Property.Name != nameof(BackupWhenConnectedViaUSB)) { return; }
            if (ApplyOnChange) { ApplySettings(); }
            else { EnableSaveAndDiscard = BackupWhenConnectedViaUSB != (Config()?.launchTaskWhenConnectingViaUSB() ?? false); }
        }

        /// <summary>
        /// Writes the flag into the automatic backup configuration, keeping its schedule; without
        /// one, automatic backup stays off with the default minimum battery of 20%.
        /// </summary>
        public void ApplySettings()
        {
            var info = Config();
            Device.setAutoBackupConfig(info?.frequencyInSeconds() ?? 0, info?.from24Hour() ?? 0, info?.to24Hour() ?? 0, BackupWhenConnectedViaUSB, info?.minBattery() ?? 20);
            EnableSaveAndDiscard = false;
        }
    }
}
