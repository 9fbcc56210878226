/*
 * Turns a CFDictionary describing a linked device into a bindable item with a title, subtitle,
 * icon, dates and identifying fields. FromDictionary is the only way to create one, since the
 * constructor is private. It rejects input lacking any of five required string values, fills the
 * optional ones where present, and links a local DeviceItem by UDID when one is known. Display
 * text is derived from the name, model, device class and OS version.
 */
using NORSANEX;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ValueTransformers;
using ViewKit;

namespace CydaTra.Registration{

	/// <summary>
	/// All properties are DP-backed and are filled by FromDictionary, with no defaults given.
	/// </summary>
	public class RegistrationLinkedDeviceItem : DependencyObject{

		//============================================================================================================================
		[DP] public string Title{ get => this.Get<string>(); set => this.Set(value); }
		[DP] public string Subtitle{ get => this.Get<string>(); set => this.Set(value); }
		[DP] public string CydaTraDeviceID{ get => this.Get<string>(); set => this.Set(value); }
		[DP] public string Model{ get => this.Get<string>(); set => this.Set(value); }
		[DP] public string OSVersion{ get => this.Get<string>(); set => this.Set(value); }
		[DP] public string DeviceClass{ get => this.Get<string>(); set => this.Set(value); }
		[DP] public ImageSource Icon{ get => this.Get<ImageSource>(); set => this.Set(value); }
		[DP] public string UDID{ get => this.Get<string>(); set => this.Set(value); }
		[DP] public string Name{ get => this.Get<string>(); set => this.Set(value); }
		[DP] public string SerialNumber{ get => this.Get<string>(); set => this.Set(value); }
		[DP] public DateTime? LastConnectionTime{ get => this.Get<DateTime?>(); set => this.Set(value); }
		[DP] public DateTime? LastBackupTime{ get => this.Get<DateTime?>(); set => this.Set(value); }
		[DP] public CFDictionary Info{ get => this.Get<CFDictionary>(); set => this.Set(value); }
		[DP] public DeviceItem DeviceItem{ get => this.Get<DeviceItem>(); set => this.Set(value); }

		//============================================================================================================================
		public static RegistrationLinkedDeviceItem FromDictionary(CFDictionary dictionary){
			// A null dictionary, or a missing or non-CFString value under any of the five keys
			// below, returns null instead of a partial item.
			if(dictionary == null) return null;

			// require basic info about the device
			if(dictionary.ValueOrNULL<CFString>("cydatra_device_identifier")?.GetValue() is not string id) return null;
			if(dictionary.ValueOrNULL<CFString>("model")?.GetValue() is not string model) return null;
			if(dictionary.ValueOrNULL<CFString>("os_version")?.GetValue() is not string osVersion) return null;
			if(dictionary.ValueOrNULL<CFString>("icon_name")?.GetValue() is not string deviceIconName) return null;
			if(dictionary.ValueOrNULL<CFString>("class")?.GetValue() is not string deviceClass) return null;

			// create item
			var item = new RegistrationLinkedDeviceItem{
				CydaTraDeviceID = id,
				Model = model,
				OSVersion = osVersion,
				DeviceClass = deviceClass,
				UDID = dictionary.ValueOrNULL<CFString>("udid")?.GetValue(),
				Name = dictionary.ValueOrNULL<CFString>("name")?.GetValue(),
				SerialNumber = dictionary.ValueOrNULL<CFString>("serial_number")?.GetValue(),
			};

			// find device item for automatic backup, if matching udid is found
			if(item.UDID is string udid) item.DeviceItem = DeviceItemProvider.Shared.ItemForDeviceUDID(udid);

			// get OS name
			string os;
			// The device class is tested by substring in order, Watch first and then iPad, and any
			// other class gets the default prefix; a class containing both substrings takes the
			// first match.
			if(deviceClass.Contains("Watch")) os = $"watchOS {osVersion}";
			else if(deviceClass.Contains("iPad")) os = $"iPadOS {osVersion}";
			else os = $"iOS {osVersion}";

			// get title and subtitle - name and udid are usually missing, but let's be ready for them
			if(item.Name is string name){
				// With a name, the title is the name and the subtitle joins model and OS label,
				// e.g. "model - OS label".
				item.Title = name;
				item.Subtitle = $"{item.Model} - {os}";
			} else{
				// Without a name, the model becomes the title and the subtitle is the OS label
				// alone.
				item.Title = item.Model;
				item.Subtitle = os;
			}

			// icon
			item.Icon = Image.ImageNamed(deviceIconName);

			// try to get dates from values
			if(dictionary.ValueOrNULL<CFNumber>("last_connection_time")?.GetSignedLongLongValue() is long lct) item.LastConnectionTime = lct.FromUnixTimestamp();
			// Both dates are read as signed 64-bit Unix timestamps and stay null when the key is
			// missing or not a CFNumber.
			if(dictionary.ValueOrNULL<CFNumber>("last_backup_time")?.GetSignedLongLongValue() is long lbt) item.LastBackupTime = lbt.FromUnixTimestamp();

			// info
			item.Info = dictionary.ValueOrNULL<CFDictionary>("info");

			// return
			return item;
		}

		//============================================================================================================================
		RegistrationLinkedDeviceItem(){ this.InitializeProperties(); }
	}
}
