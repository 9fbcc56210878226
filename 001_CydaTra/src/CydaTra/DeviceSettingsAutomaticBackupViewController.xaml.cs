/*
 * Edits a device's automatic backup schedule: whether it runs, how often (a count of days, weeks
 * or months), an optional hour window and a minimum battery level, and saves it to the device's
 * stored auto-backup configuration. Reset loads the stored configuration into the controls and
 * records its frequency as a baseline, with IgnoreUpdates set so the property-change handler stays
 * quiet while fields are assigned. It then recomputes the info text and the Save/Discard state
 * once. After that, property changes and the text field and segment handlers recompute both by
 * comparing the controls against the stored configuration. Save writes the controls back and calls
 * Reset, which clears the unsaved state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using BetterDP;
using NORSANEX;
using DevKit;
using ViewKit;

namespace CydaTra
{
    public partial class DeviceSettingsAutomaticBackupViewController : ViewController, IDeviceSetting, ISavable
    {
        [DllImport("user32.dll", EntryPoint = "MessageBeep", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool MessageBeep(MessageBeepType type);

        /// <summary>
        /// Values are passed unchanged to the native MessageBeep call above; this view only uses
        /// Warning.
        /// </summary>
        public enum MessageBeepType
        {
            Default = -1,
            Ok = 0,
            Error = 16,
            Question = 32,
            Warning = 48,
            Information = 64,
        }

        /// <summary>
        /// Bounds for the number typed in the frequency field, before it is scaled by the selected
        /// unit.
        /// </summary>
        const int MinimumFrequency = 1;
        const int MaximumFrequency = 999;

        [DP] public DeviceItem Item { get => Get<DeviceItem>(); set => Set(value); }
        [DP] public bool EnableAutomaticBackup { get => Get<bool>(); set => Set(value); }

        [DP] public ObservableCollection<SchedulingOptionsFrequencyItem> Frequencies { get => Get<ObservableCollection<SchedulingOptionsFrequencyItem>>(); set => Set(value); }
        [DP] public ObservableCollection<SchedulingOptionsHourItem> Hours { get => Get<ObservableCollection<SchedulingOptionsHourItem>>(); set => Set(value); }
        [DP] public ObservableCollection<BatteryItem> BatteryItems { get => Get<ObservableCollection<BatteryItem>>(); set => Set(value); }

        [DP] public ICollectionView FrequenciesCollection { get => Get<ICollectionView>(); set => Set(value); }
        [DP] public ICollectionView HoursCollection { get => Get<ICollectionView>(); set => Set(value); }
        [DP] public ICollectionView BatteryItemsCollection { get => Get<ICollectionView>(); set => Set(value); }

        [DP] public SchedulingOptionsFrequencyItem SelectedFrequency { get => Get<SchedulingOptionsFrequencyItem>(); set => Set(value); }
        [DP] public SchedulingOptionsHourItem SelectedHour1 { get => Get<SchedulingOptionsHourItem>(); set => Set(value); }
        [DP] public SchedulingOptionsHourItem SelectedHour2 { get => Get<SchedulingOptionsHourItem>(); set => Set(value); }
        [DP] public BatteryItem SelectedBattery { get => Get<BatteryItem>(); set => Set(value); }

        [DP(DefaultValue = false)] public bool AutoBackupCustomTime { get => Get<bool>(); set => Set(value); }

        [DP] public string Title { get => Get<string>(); set => Set(value); }
        [DP] public bool EnableSaveAndDiscard { get => Get<bool>(); set => Set(value); }

        static DeviceSettingsAutomaticBackupViewController() => DP.InitializeProperties(typeof(DeviceSettingsAutomaticBackupViewController));
        public bool EnableScrolling => true;

        /// <summary>
        /// Baseline frequency taken from the controls at the end of Reset, used by
        /// UpdateSaveDiscardButtons to detect an edited frequency; 0 when backup is off or the
        /// device has no configuration.
        /// </summary>
        long CurrentFrequencyInSeconds;
        /// <summary>
        /// Last known good field text, captured on focus; used to restore the field and as a
        /// parsing fallback when the typed text is not an integer.
        /// </summary>
        string PreviousTextFieldValue = "1";
        /// <summary>
        /// True while Reset assigns properties, so OnPropertyChanged does not react to each
        /// assignment; Reset does one refresh at the end instead.
        /// </summary>
        bool IgnoreUpdates;

        public DeviceSettingsAutomaticBackupViewController(DeviceItem item)
        {
            Item = item;

            InitializeComponent();

            Frequencies = new ObservableCollection<SchedulingOptionsFrequencyItem>(SchedulingOptionsFrequencyItem.AvailableItems());
            Hours = new ObservableCollection<SchedulingOptionsHourItem>(SchedulingOptionsHourItem.ItemsFor24Hours());
            BatteryItems = new ObservableCollection<BatteryItem>(BatteryItem.BackupOnlyIfBatteryIs());

            FrequenciesCollection = CollectionViewSource.GetDefaultView(Frequencies);
            HoursCollection = CollectionViewSource.GetDefaultView(Hours);
            BatteryItemsCollection = CollectionViewSource.GetDefaultView(BatteryItems);
        }

        protected override void ViewDidAppear()
        {
            base.ViewDidAppear();
            Reset();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Skipping here lets Reset set several related properties without the Save/Discard
            // state being computed from a half-loaded set of values.
            if (IgnoreUpdates)
            {
                return;
            }

            if (e.Property.Name == nameof(EnableAutomaticBackup))
            {
                UpdateInfoViewText();
            }

            if (e.Property.Name == nameof(EnableAutomaticBackup) ||
                e.Property.Name == nameof(AutoBackupCustomTime) ||
                e.Property.Name == nameof(SelectedHour1) ||
                e.Property.Name == nameof(SelectedHour2) ||
                e.Property.Name == nameof(SelectedBattery))
            {
                UpdateSaveDiscardButtons();
            }
        }

        /// <summary>
        /// Reads the frequency from the controls rather than the stored configuration, so the text
        /// follows unsaved edits.
        /// </summary>
        void UpdateInfoViewText()
        {
            if (!EnableAutomaticBackup)
            {
                InfoViewController.Info = L10N.Localize("WizardAutomaticBackupNone_Info");
                InfoViewController.DisplayStyle = InfoViewController.DisplayStyles.Disabled;
            }
            else
            {
                // Months are checked before weeks, so 210 days, a multiple of both 30 and 7, reads
                // as 7 months rather than 30 weeks; this matches how Reset picks a unit.
                var days = GetFrequencyInSeconds() / 3600 / 24;
                if (days <= 0)
                {
                    InfoViewController.Info = L10N.Localize("WizardAutomaticBackupNone_Info");
                }
                else if (days >= 30 && IsMultipleOf(days, 30))
                {
                    var months = days / 30;
                    var substitution = new Dictionary<string, string> { { "nbmonths", months.ToString() } };
                    // A count of 1 uses the wording without a number, for example 30 days gives
                    // the plain monthly text and 60 days gives the N-months text with nbmonths =
                    // 2.
                    InfoViewController.Info = (months <= 1) ? L10N.Localize("WizardAutomaticBackupEveryMonths_Info") : L10N.Localize("WizardAutomaticBackupEveryNMonths_Info", substitution);
                }
                else if (days >= 7 && IsMultipleOf(days, 7))
                {
                    var weeks = days / 7;
                    var substitution = new Dictionary<string, string> { { "nbweeks", weeks.ToString() } };
                    InfoViewController.Info = (weeks <= 1) ? L10N.Localize("WizardAutomaticBackupEveryWeekly_Info") : L10N.Localize("WizardAutomaticBackupEveryNWeeks_Info", substitution);
                }
                else
                {
                    var substitution = new Dictionary<string, string> { { "nbdays", days.ToString() } };
                    InfoViewController.Info = (days == 1) ? L10N.Localize("WizardAutomaticBackupDaily_Info") : L10N.Localize("WizardAutomaticBackupEveryNDays_Info", substitution);
                }
                InfoViewController.DisplayStyle = InfoViewController.DisplayStyles.Information;
            }
        }

        /// <summary>
        /// Enables Save/Discard when any control differs from the device's stored configuration,
        /// and CanLeave depends on the result.
        /// </summary>
        void UpdateSaveDiscardButtons()
        {
            // With a zero baseline, backup was off when loaded, so turning it on is treated as the
            // only change that needs saving.
            if (CurrentFrequencyInSeconds == 0)
            {
                EnableSaveAndDiscard = EnableAutomaticBackup;
                return;
            }

            var info = (Item.Device as iOSDevice)?.getAutoBackupConfig()?.unsafePointer();
            if (info == null)
            {
                // Without a readable configuration the flag keeps its previous value.
                return;
            }

            // Custom time counts as on when either stored hour is nonzero, which is the same rule
            // Reset uses to set AutoBackupCustomTime.
            EnableSaveAndDiscard =
                GetFrequencyInSeconds() != CurrentFrequencyInSeconds ||
                EnableAutomaticBackup != (info.frequencyInSeconds() != 0) ||
                AutoBackupCustomTime != (info.from24Hour() != 0 || info.to24Hour() != 0) ||
                SelectedHour1 != Hours.FirstOrDefault(o => o.Hour == info.from24Hour()) ||
                SelectedHour2 != Hours.FirstOrDefault(o => o.Hour == info.to24Hour()) ||
                SelectedBattery != BatteryItems.FirstOrDefault(o => o.Value == info.minBattery());
        }

        static bool IsMultipleOf(long x, long n) => (x % n) == 0;

        /// <summary>
        /// Unsigned overload, used by Reset on the frequency in days taken from the stored
        /// configuration.
        /// </summary>
        static bool IsMultipleOf(ulong x, ulong n) => (x % n) == 0;

        /// <summary>
        /// Converts the field text and the selected unit to seconds; returns 0 when backup is
        /// disabled or neither the field text nor the previous value parses.
        /// </summary>
        long GetFrequencyInSeconds()
        {
            if (!EnableAutomaticBackup)
            {
                return 0;
            }

            if (!int.TryParse(FrequencyTextField.Text, out int frequency))
            {
                if (!int.TryParse(PreviousTextFieldValue, out frequency))
                {
                    return 0;
                }
            }

            // A month is treated as 30 days and a week as 7, the same factors Reset uses when it
            // splits stored seconds back into a count and a unit.
            var multiplier = SegmentedControlMonth.IsSelected ? 30 : (SegmentedControlWeek.IsSelected ? 7 : 1);

            // Clamps the typed count to 1..999 before scaling, so out-of-range text still gives a
            // schedule. Example: "3" with weeks selected gives 3 * 7 * 86400 = 1814400 seconds.
            return Math.Max(Math.Min(frequency, MaximumFrequency), MinimumFrequency) * multiplier * 3600L * 24;
        }

        void ShowHelp()
        {
            URL.Open("https://help.example/guides/backup-options?utm_medium=app#automatic-backups");
        }

        /// <summary>
        /// Writes nothing if the device is not an iOSDevice or any hour or battery selection is
        /// missing, but still calls Reset, which drops the unsaved edits.
        /// </summary>
        public void Save()
        {
            var device = Item.Device as iOSDevice;
            if (device != null && SelectedHour1 != null && SelectedHour2 != null && SelectedBattery != null)
            {
                // Hours are written as 0 when custom time is off, and the USB-launch setting is
                // copied from the current configuration (false if none), since this view does not
                // edit it.
                device.setAutoBackupConfig((ulong)GetFrequencyInSeconds(), AutoBackupCustomTime ? SelectedHour1.Hour : (ushort)0, AutoBackupCustomTime ? SelectedHour2.Hour : (ushort)0, device.getAutoBackupConfig()?.unsafePointer()?.launchTaskWhenConnectingViaUSB() ?? false, SelectedBattery.Value);
            }
            Reset();
        }

        public void Reset()
        {
            IgnoreUpdates = true;

            // With no configuration the controls get defaults: backup off, every 1 day, no time
            // window and the battery item whose value is 20.
            var info = (Item.Device as iOSDevice)?.getAutoBackupConfig()?.unsafePointer();
            if (info == null)
            {
                EnableAutomaticBackup = false;
                FrequencyTextField.Text = "1";
                SegmentedControlDay.IsSelected = true;
                AutoBackupCustomTime = false;
                SelectedHour1 = Hours.FirstOrDefault(o => o.Hour == 0);
                SelectedHour2 = Hours.FirstOrDefault(o => o.Hour == 0);
                SelectedBattery = BatteryItems.FirstOrDefault(o => o.Value == 20);

                CurrentFrequencyInSeconds = GetFrequencyInSeconds();

                UpdateInfoViewText();
                UpdateSaveDiscardButtons();

                IgnoreUpdates = false;
                return;
            }

            EnableAutomaticBackup = info.frequencyInSeconds() != 0;

            // Whole days from stored seconds; a unit is picked so the count stays small. Example:
            // 1209600 seconds is 14 days, not a multiple of 30 but a multiple of 7, so the field
            // shows "2" with weeks selected.
            var frequencyInDays = (info.frequencyInSeconds() / 86400);
            if (frequencyInDays <= 0)
            {
                FrequencyTextField.Text = "1";
                SegmentedControlDay.IsSelected = true;
            }
            else if (frequencyInDays >= 30 && IsMultipleOf(frequencyInDays, 30))
            {
                FrequencyTextField.Text = (frequencyInDays / 30).ToString();
                SegmentedControlMonth.IsSelected = true;
            }
            else if (frequencyInDays >= 7 && IsMultipleOf(frequencyInDays, 7))
            {
                FrequencyTextField.Text = (frequencyInDays / 7).ToString();
                SegmentedControlWeek.IsSelected = true;
            }
            else
            {
                FrequencyTextField.Text = frequencyInDays.ToString();
                SegmentedControlDay.IsSelected = true;
            }

            AutoBackupCustomTime = info.from24Hour() != 0 || info.to24Hour() != 0;
            // FirstOrDefault yields null when a stored hour or battery value has no matching item,
            // and Save writes nothing while any of these is null.
            SelectedHour1 = Hours.FirstOrDefault(o => o.Hour == info.from24Hour());
            SelectedHour2 = Hours.FirstOrDefault(o => o.Hour == info.to24Hour());
            SelectedBattery = BatteryItems.FirstOrDefault(o => o.Value == info.minBattery());

            // Taken from the controls after they are filled, so a stored frequency that is not a
            // whole number of days becomes the rounded-down value the controls show.
            CurrentFrequencyInSeconds = GetFrequencyInSeconds();

            UpdateInfoViewText();
            UpdateSaveDiscardButtons();

            IgnoreUpdates = false;
        }

        /// <summary>
        /// Leaving is allowed only while there are no unsaved changes.
        /// </summary>
        public bool CanLeave() => EnableSaveAndDiscard == false;

        public DisplayableStatus? GetStatus()
        {
            var info = (Item.Device as iOSDevice)?.getAutoBackupConfig()?.unsafePointer();
            if (info == null)
            {
                return DisplayableStatus.Off;
            }
            // On means a nonzero stored frequency, the same test Reset uses for
            // EnableAutomaticBackup.
            return info.frequencyInSeconds() > 0 ? DisplayableStatus.On : DisplayableStatus.Off;
        }

        // UI

        void SegmentedControl_SegmentSelected(Segment segment)
        {
            UpdateInfoViewText();
            UpdateSaveDiscardButtons();
        }

        void FrequencyTextField_GotFocus(object sender, RoutedEventArgs e)
        {
            FrequencyTextField.SelectAll();
            // Stores the text present when editing starts, so a bad entry can be rolled back on
            // LostFocus.
            PreviousTextFieldValue = FrequencyTextField.Text;
        }

        void FrequencyTextField_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateInfoViewText();
            UpdateSaveDiscardButtons();
        }

        void FrequencyTextField_LostFocus(object sender, RoutedEventArgs e)
        {
            // Non-integer text is replaced by the value saved on focus, with a warning beep.
            if (!int.TryParse(FrequencyTextField.Text, out int frequency))
            {
                FrequencyTextField.Text = PreviousTextFieldValue;
                MessageBeep(MessageBeepType.Warning);
                UpdateInfoViewText();
                UpdateSaveDiscardButtons();
                return;
            }

            // Out-of-range numbers are clamped with a beep, so "0" becomes "1" and "1500" becomes
            // "999".
            if (frequency < MinimumFrequency)
            {
                frequency = MinimumFrequency;
                MessageBeep(MessageBeepType.Warning);
            }
            if (frequency > MaximumFrequency)
            {
                frequency = MaximumFrequency;
                MessageBeep(MessageBeepType.Warning);
            }

            FrequencyTextField.Text = frequency.ToString();

            UpdateInfoViewText();
            UpdateSaveDiscardButtons();
        }
    }
}
