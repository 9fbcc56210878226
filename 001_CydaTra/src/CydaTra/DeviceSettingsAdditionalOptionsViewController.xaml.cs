using System;
using System.CodeDom.Compiler;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using DevKit;
using NORSANEX;
using ViewKit;
using Clipboard = System.Windows.Forms.Clipboard;

namespace CydaTra
{
	public partial class DeviceSettingsAdditionalOptionsViewController : ViewController, IDeviceSetting, ISavable
	{
        /// <summary>
        /// Set while Reset writes device values into the properties, so those writes do not count
        /// as user edits.
        /// </summary>
        bool IgnoreUpdates = false;
        const ushort MinimumLowBatteryNotification = 10;
		const ushort MaximumLowBatteryNotification = 90;
        const ushort DefaultLowBatteryNotification = 20;
		/// <summary>
		/// Holds the last accepted threshold; Reset falls back to the default of 20 when the alert
		/// is off.
		/// </summary>
		ushort LowBatteryNotificationValue;

        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
		public static extern bool MessageBeep(MessageBeepType type);

		public enum MessageBeepType : int
		{
			Default = -1,
			Ok = 0x00,
			Error = 0x10,
			Question = 0x20,
			Warning = 0x30,
			Information = 0x40,
		}
        #region IDeviceSetting Support
		public bool EnableScrolling => true;
        #endregion

        static DeviceSettingsAdditionalOptionsViewController()
		{
			BetterDP.DP.InitializeProperties(typeof(DeviceSettingsAdditionalOptionsViewController));
		}

		public DeviceSettingsAdditionalOptionsViewController(DeviceItem item)
		{
			Item = item;
			InitializeComponent();
		}

		#region Properties
		[BetterDP.DP]
		public DeviceItem Item {
			get { return this.Get<DeviceItem>(); }
			set { this.Set(value); }
		}

		[BetterDP.DP]
		public string Title {
			get { return this.Get<string>(); }
			set { this.Set(value); }
		}

		[BetterDP.DP]
		public bool EnableSaveAndDiscard {
			get { return this.Get(false); }
			set { this.Set(value); }
		}

		[BetterDP.DP]
		public bool EnableLowBatteryNotification {
			get { return this.Get(false); }
			set { this.Set(value); }
		}

		[BetterDP.DP]
		public bool OpenAutomaticallyAtLaunch {
			get { return this.Get(false); }
			set { this.Set(value); }
		}

		[BetterDP.DP]
		public bool LaunchWhenConnectedViaUSB {
			get { return this.Get(false); }
			set { this.Set(value); }
		}
		#endregion

		#region ViewController lifecycle
		protected override void ViewDidAppear()
		{
			base.ViewDidAppear();
            // Reloads from the device every time the page appears, dropping any unsaved edits.
            this.Reset();
		}

		// If one of the properties is getting edited, then update "EnableSaveAndDiscard" to evaluate whether the
		// save and discard buttons should be enabled or not.
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			if (IgnoreUpdates)
				return;

			if (e.Property.Name == nameof(LaunchWhenConnectedViaUSB)
				|| e.Property.Name == nameof(OpenAutomaticallyAtLaunch)
				|| e.Property.Name == nameof(EnableLowBatteryNotification))
			{
				UpdateSaveDiscardButtons();
			}
        }

		private void UpdateSaveDiscardButtons()
		{
            // Only iOSDevice carries these settings; for other devices the buttons keep their
            // current state.
            var device = Item.Device as iOSDevice;
            if (device == null)
				return;

			//The battery notification, open at launch and launch via USB must all match for the EnableSaveAndDiscard to be false.
			EnableSaveAndDiscard = !((EnableLowBatteryNotification == (device.lowBatteryNotification() > 0)
									 && (EnableLowBatteryNotification ? GetLowBatteryNotificationInInt() == device.lowBatteryNotification() : true))
									 && (OpenAutomaticallyAtLaunch == device.isOpenAtLaunchEnabled())
									 && (LaunchWhenConnectedViaUSB == device.launchcydaTraWhenConnectingViaUSB()));
        }

        private void ShowHelp()
        {
            URL.Open("https://help.example/guides/device-options#additional-options");
        }

		#endregion

		#region IDeviceSetting Support

		public void Save()
		{
            var device = Item.Device as iOSDevice;
            
            if (device == null)
				return;

			// A disabled alert, or text that cannot be read, is saved as 0, which turns the alert
			// off.
			var lowBatteryNotification = GetLowBatteryNotificationInInt() ?? 0;

			//Update
			device.setConfig(LaunchWhenConnectedViaUSB, lowBatteryNotification);

			//Turns open at launch on or off accordingly.
			if (OpenAutomaticallyAtLaunch != device.isOpenAtLaunchEnabled())
			{
                if (OpenAutomaticallyAtLaunch)
				    device.enableOpenAtLaunch();
				else
					device.disableOpenAtLaunch();
			}

            //After any updates have been applied, reset the values to match the latest changes.
			Reset();
		}

		public void Reset()
		{	
            var device = Item.Device as iOSDevice;
            if (device == null)
				return;

			IgnoreUpdates = true;

			//Updates UI elements with device's current values.
			LaunchWhenConnectedViaUSB = device.launchcydaTraWhenConnectingViaUSB();
			OpenAutomaticallyAtLaunch = device.isOpenAtLaunchEnabled();

			//Low battery notification
			EnableLowBatteryNotification = device.lowBatteryNotification() > 0;
			//Always reset the LowBatteryNotificationValue to a valid number.
			LowBatteryNotificationValue = EnableLowBatteryNotification ? device.lowBatteryNotification() :  DefaultLowBatteryNotification;
			// The text field is written directly and is not a tracked property, so the buttons are
			// refreshed after IgnoreUpdates is cleared.
			LowBatteryTextField.Text = LowBatteryNotificationValue.ToString() + "%";

			IgnoreUpdates = false;

			UpdateSaveDiscardButtons();
        }

		public DisplayableStatus? GetStatus() => null;

		/// <summary>
		/// Leaving is blocked while there are unsaved differences.
		/// </summary>
		public bool CanLeave() => !this.EnableSaveAndDiscard;
		#endregion

		#region Low Battery and Textfield
		//Get the low battery number if normal.
		ushort? GetLowBatteryNotificationInInt()
		{
			//If the control is set to off, then return no value.
			if (!EnableLowBatteryNotification)
				return null;

			//If the textfield contains a valid ushort value, return it.
			//We are using a regex to account for any whitespace or non numeric characters that may be present due to user error.
			if (Regex.IsMatch(LowBatteryTextField.Text, @"^ *[0-9.]+ *%? *$"))
			{
				// The pattern also allows dots, but only the first run of digits is parsed, so
				// "12.7%" gives 12. Digits that overflow ushort fail the parse.
				if (ushort.TryParse(Regex.Match(LowBatteryTextField.Text, @"\d+").Value, out ushort newValue))
				{
					// Clamped to 10..90, so "5" gives 10 and "95" gives 90.
					return Math.Max(Math.Min(newValue, MaximumLowBatteryNotification), MinimumLowBatteryNotification);
				}
			}

			//If invalid, return the previous text field value.
			//We are using a regex to account for any whitespace or non numeric characters that may be present due to user error.
			if (Regex.IsMatch(PreviousTextFieldValue, @"^ *[0-9.]+ *%? *$"))
			{
				if (ushort.TryParse(Regex.Match(PreviousTextFieldValue, @"\d+").Value, out ushort oldValue))
				{
					return Math.Max(Math.Min(oldValue, MaximumLowBatteryNotification), MinimumLowBatteryNotification);
				}
			}

			//Return no value.
			return null; 
		}
		#endregion

		#region Events
		string PreviousTextFieldValue = "";
		void LowBatteryTextField_GotFocus(object sender, RoutedEventArgs e)
		{
			LowBatteryTextField.SelectAll();
			// Captured on focus so LostFocus can restore it when the entry is rejected.
			PreviousTextFieldValue = LowBatteryTextField.Text;
		}

		void LowBatteryTextField_TextChanged(object sender, TextChangedEventArgs e) => UpdateSaveDiscardButtons();

		void LowBatteryTextField_LostFocus(object sender, RoutedEventArgs e)
		{
			//Check if the value is in valid characters. If invalid, set it the value to the previous text field value. 
			//Then alert the user with a warning sound and update the saveDiscard buttons.
			if (!Regex.IsMatch(LowBatteryTextField.Text, @"^ *[0-9.]+ *%? *$"))
			{
				LowBatteryTextField.Text = PreviousTextFieldValue;
				MessageBeep(MessageBeepType.Warning);
				UpdateSaveDiscardButtons();
				return;
			}

			// Digits too large for ushort fail here, and the previous text is restored.
			var isParsable = ushort.TryParse(Regex.Match(LowBatteryTextField.Text, @"\d+").Value, out ushort value);
			//If the value failed converting, set it to the previous value and restore UI.
			if (!isParsable)
			{
                LowBatteryTextField.Text = PreviousTextFieldValue;
				MessageBeep(MessageBeepType.Warning);
				UpdateSaveDiscardButtons();
				return;
			}

			//Clamp the value
			if (value < MinimumLowBatteryNotification)
			{
				value = MinimumLowBatteryNotification;
				MessageBeep(MessageBeepType.Warning);
			}
			else if (value > MaximumLowBatteryNotification)
			{
				value = MaximumLowBatteryNotification;
				MessageBeep(MessageBeepType.Warning);
			}

			//Add % sign to the ends.
			LowBatteryTextField.Text = value.ToString() + "%";

			LowBatteryNotificationValue = value;

			UpdateSaveDiscardButtons();
		}
        #endregion
    }
}
