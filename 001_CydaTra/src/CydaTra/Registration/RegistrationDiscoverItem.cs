/*
 * Builds a fixed catalog of feature entries, each with a kind (free or premium), an identifier, a
 * localized title, an icon and an optional dataset item limit. The catalog is created lazily once,
 * and its instances are shared, so Free, Premium and ItemForDataset hand out the same objects and
 * refresh their limit state through UpdateLimit before returning them. UpdateLimit asks
 * NORSANEX.Config for the remaining item count of a limited entry and stores it in Remaining and
 * LimitText. MessageForItemCount reads that state to choose a localized message for a given
 * selection size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ViewKit;

namespace CydaTra.Registration{
	/// <summary>
	/// Properties marked with the DP attribute are stored through this.Get and this.Set on the
	/// DependencyObject rather than in plain fields.
	/// </summary>
	public class RegistrationDiscoverItem : DependencyObject{

		//============================================================================================================================
		public enum ItemKind{
			/// <summary>
			/// Kind decides which of Free or Premium lists an entry, and which message
			/// MessageForItemCount returns when the entry has no limit.
			/// </summary>
			Free,
			Premium,
		}

		//============================================================================================================================
		static Lazy<List<RegistrationDiscoverItem>> Items = new Lazy<List<RegistrationDiscoverItem>>(() => new List<RegistrationDiscoverItem>{
			new RegistrationDiscoverItem(ItemKind.Free, "QuickTransfer", "QuickTransfer_UserAction", UISymbols.DatasetQuicktransfer),
			new RegistrationDiscoverItem(ItemKind.Free, "UnlimitedBackups", "TrialFeatureUnlimitedBackups_Title", UISymbols.BackupUnlim_Color),
			new RegistrationDiscoverItem(ItemKind.Free, "AutomaticBackup", "AutomaticBackup_Title", UISymbols.BackupTime_Color),
			new RegistrationDiscoverItem(ItemKind.Free, "Ringtones", "Ringtones(App)_Label", UISymbols.DatasetRingtones),
			new RegistrationDiscoverItem(ItemKind.Free, "BatteryDiagnostics", "TrialFeatureBatteryDiagnostics_Title", UISymbols.DatasetBatteryStatus),
			new RegistrationDiscoverItem(ItemKind.Free, "Profiles", "Profiles(Dataset)_Label", UISymbols.DatasetProfiles),
			new RegistrationDiscoverItem(ItemKind.Free, "EraseDevice", "EraseDevice_UserAction", UISymbols.DeviceEraseBatch_Color),
			new RegistrationDiscoverItem(ItemKind.Free, "BrowseContents", "TrialFeatureBrowseContents_Title", UISymbols.DatasetBrowseContent),
			new RegistrationDiscoverItem(ItemKind.Free, "DeviceConsole", "TrialFeatureDeviceConsole_Title", UISymbols.DatasetConsole),
			new RegistrationDiscoverItem(ItemKind.Free, "DeviceInfo", "DeviceInfo_Label", UISymbols.DeviceInfo_Color),
			new RegistrationDiscoverItem(ItemKind.Free, "DetectSpyware", "DetectSpyware_Title", UISymbols.SpydetectDetect_Color),
			new RegistrationDiscoverItem(ItemKind.Premium, "Restore", "RestoreABackup_UserAction", UISymbols.Restore_Color),
			new RegistrationDiscoverItem(ItemKind.Premium, "Transfer", "TransferToDevice_UserAction", UISymbols.Transfer_Color),
			new RegistrationDiscoverItem(ItemKind.Premium, "Photos", "Photos(App)_Label", UISymbols.DatasetPhotos, ("Photos", NORSANEX.NORSANEXToolKit.TRIAL_MODE_MAX_PHOTOS_COPY)),
			new RegistrationDiscoverItem(ItemKind.Premium, "Messages", "Messages(App)_Label", UISymbols.DatasetMessages, ("Messages", NORSANEX.NORSANEXToolKit.TRIAL_MODE_MAX_MESSAGES_COPY)),
			new RegistrationDiscoverItem(ItemKind.Premium, "WhatsApp", "WhatsApp(App)_Label", UISymbols.DatasetWhatsup, ("WhatsApp", NORSANEX.NORSANEXToolKit.TRIAL_MODE_MAX_WHATSAPP_COPY)),
			new RegistrationDiscoverItem(ItemKind.Premium, "Media", "Music(App)_Label", UISymbols.DatasetMusic, ("Media", NORSANEX.NORSANEXToolKit.TRIAL_MODE_MAX_MEDIA_COPY)),
			new RegistrationDiscoverItem(ItemKind.Premium, "Books", "Books(Dataset)_Label", UISymbols.DatasetBooks, ("Books", NORSANEX.NORSANEXToolKit.TRIAL_MODE_MAX_BOOKS_COPY)),
			new RegistrationDiscoverItem(ItemKind.Premium, "VoiceMemos", "VoiceMemos(App)_Label", UISymbols.DatasetVoice, ("VoiceMemos", NORSANEX.NORSANEXToolKit.TRIAL_MODE_MAX_VOICEMEMOS_COPY)),
			new RegistrationDiscoverItem(ItemKind.Premium, "Calendars", "Calendar(App)_Label", UISymbols.DatasetCalendar, ("Calendars", NORSANEX.NORSANEXToolKit.TRIAL_MODE_MAX_CALENDARS_COPY)),
			new RegistrationDiscoverItem(ItemKind.Premium, "Contacts", "Contacts(App)_Label", UISymbols.Appleid2_Color, ("Contacts", NORSANEX.NORSANEXToolKit.TRIAL_MODE_MAX_CONTACTS_COPY)),
			new RegistrationDiscoverItem(ItemKind.Premium, "Safari", "Safari(App)_Label", UISymbols.DatasetSafari, ("Safari", NORSANEX.NORSANEXToolKit.TRIAL_MODE_MAX_SAFARI_COPY)),
			new RegistrationDiscoverItem(ItemKind.Premium, "Notes", "Notes(App)_Label", UISymbols.DatasetNotes, ("Notes", NORSANEX.NORSANEXToolKit.TRIAL_MODE_MAX_NOTES_COPY)),
			new RegistrationDiscoverItem(ItemKind.Premium, "CallHistory", "CallHistory_Title", UISymbols.DatasetPhone, ("CallHistory", NORSANEX.NORSANEXToolKit.TRIAL_MODE_MAX_CALLHISTORY_COPY)),
			new RegistrationDiscoverItem(ItemKind.Premium, "Voicemail", "VoiceMail(PhoneApp)_Label", UISymbols.DatasetVoicemail, ("Voicemail", NORSANEX.NORSANEXToolKit.TRIAL_MODE_MAX_VOICEMAIL_COPY)),
			new RegistrationDiscoverItem(ItemKind.Premium, "Supervision", "Supervision_Title", UISymbols.DatasetSupervision),
			new RegistrationDiscoverItem(ItemKind.Premium, "Configurator", "ConfiguratorMenu_Title", UISymbols.DeviceConfig_Color),
			new RegistrationDiscoverItem(ItemKind.Premium, "Files", "FileTransfer_Label", UISymbols.DatasetFiles, ("Files", NORSANEX.NORSANEXToolKit.TRIAL_MODE_MAX_FILES_COPY)),
			new RegistrationDiscoverItem(ItemKind.Premium, "BackupFiles", "BackupFileTransfer_Label", UISymbols.Export_Color, ("BackupFiles", NORSANEX.NORSANEXToolKit.TRIAL_MODE_MAX_BACKUPFILES_COPY)),
			new RegistrationDiscoverItem(ItemKind.Premium, "ExportAllData", "ExportAllData_UserAction", UISymbols.BackupExport_Color),
			new RegistrationDiscoverItem(ItemKind.Premium, "InstallIPSW", "InstalliOS_Label", UISymbols.OsReinstall_Color),
		});

		/// <summary>
		/// The first call to Free, Premium or ItemForDataset builds the Lazy catalog, which runs
		/// every entry's constructor and so its first limit lookup. Each call then refreshes the
		/// limits of all entries, premium ones included, and returns a new list holding the shared
		/// free instances in catalog order.
		/// </summary>
		public static List<RegistrationDiscoverItem> Free(){
			Items.Value.ForEach(o => o.UpdateLimit());
			return Items.Value.Where(o => o.Kind == ItemKind.Free).ToList();
		}

		/// <summary>
		/// Works like Free but keeps premium entries; because the refresh runs on every call,
		/// remaining counts are read afresh each time.
		/// </summary>
		public static List<RegistrationDiscoverItem> Premium(){
			Items.Value.ForEach(o => o.UpdateLimit());
			return Items.Value.Where(o => o.Kind == ItemKind.Premium).ToList();
		}

		/// <summary>
		/// Matching is an exact, case-sensitive comparison on Identifier, and only the found entry
		/// is refreshed. A null or empty name, or one not in the catalog, yields a new unshared
		/// premium entry with no limit, so its MessageForItemCount returns the paid-feature
		/// message.
		/// </summary>
		public static RegistrationDiscoverItem ItemForDataset(string name){
			// For a null name the lifted comparison null > 0 is false, so null skips the lookup
			// just like an empty string.
			if(name?.Length > 0){
				RegistrationDiscoverItem item = Items.Value.FirstOrDefault(o => o.Identifier == name);
				if(item != null){
					item.UpdateLimit();
					return item;
				}
			}

			return new RegistrationDiscoverItem(ItemKind.Premium, "cydaTra", "RegistrationWelcome_Title", "cydaTra3");
		}

		//============================================================================================================================
		(string Name, int Max)? Limit{ get; set; }
		/// <summary>
		/// The private Limit property above holds the dataset name and maximum passed to the config
		/// lookup; null means the entry has no count limit. Kind falls back to Free when never set.
		/// </summary>
		[DP(DefaultValue = ItemKind.Free)] public ItemKind Kind{ get => this.Get<ItemKind>(); set => this.Set(value); }
		[DP(DefaultValue = "")] public string Identifier{ get => this.Get<string>(); set => this.Set(value); }
		[DP(DefaultValue = "")] public string Title{ get => this.Get<string>(); set => this.Set(value); }
		[DP(DefaultValue = null)] public ImageSource Icon{ get => this.Get<ImageSource>(); set => this.Set(value); }
		/// <summary>
		/// LimitText is null for entries without a limit and after a failed lookup; otherwise it
		/// holds the localized remaining-count label.
		/// </summary>
		[DP(DefaultValue = null)] public string LimitText{ get => this.Get<string>(); set => this.Set(value); }
		/// <summary>
		/// Remaining stays at 0 for entries without a limit, since UpdateLimit never writes it for
		/// them.
		/// </summary>
		[DP(DefaultValue = 0ul)] public ulong Remaining{ get => this.Get<ulong>(); set => this.Set(value); }

		//============================================================================================================================
		public RegistrationDiscoverItem(ItemKind kind, string identifier, string label, string icon, (string Name, int Max)? limit = null) : this(kind, identifier, label, Image.ImageNamed(icon), limit){}
		/// <summary>
		/// Both convenience overloads turn the icon into an ImageSource and chain to the main
		/// constructor; for a UISymbol its Image.Value is read here, at construction.
		/// </summary>
		public RegistrationDiscoverItem(ItemKind kind, string identifier, string label, UISymbol icon, (string Name, int Max)? limit = null) : this(kind, identifier, label, icon.Image.Value, limit){}
		public RegistrationDiscoverItem(ItemKind kind, string identifier, string label, ImageSource icon, (string Name, int Max)? limit = null){
			// InitializeProperties runs before any DP-backed property is assigned.
			this.InitializeProperties();
			Kind = kind;
			Identifier = identifier;
			Title = L10N.Localize(label);
			// Limit has to be assigned before the UpdateLimit call at the end, which reads it.
			Limit = limit;
			// A null icon, from any overload, falls back to the cydaTra3 image.
			Icon = icon ?? Image.ImageNamed("cydaTra3");
			UpdateLimit();
		}

		//============================================================================================================================
		public string MessageForItemCount(ulong count){
			// Checks run in a fixed order: no limit, then nothing left, then selection too large,
			// then the normal case. With Remaining 5, a count of 7 gives the too-large message
			// with "5" filled in, while 5 or 0 gives the will-export message.
			if(Limit == null) return L10N.Localize((Kind == ItemKind.Free) ? "TrialScreenMessage(FreeFeature)_Info" : "TrialScreenMessage(PaidFeature)_Info");
			// A failed lookup also leaves Remaining at 0, so it lands here too.
			if(Remaining == 0) return L10N.Localize("TrialScreenMessage(NoItemsLeft)_Info");
			if(count > Remaining) return L10N.Localize("TrialScreenMessage(SelTooLarge)_Info", "remainingitems", Remaining.ToString());
			return L10N.Localize("TrialScreenMessage(WillExport)_Info");
		}

		//============================================================================================================================
		public void UpdateLimit(){
			// Only limited entries query the config; for the others only LimitText is cleared.
			if(Limit != null){
				try{
					// The int maximum is widened to ulong for the config call, which returns the
					// count still available for that dataset name.
					ulong remaining = NORSANEX.Config.Instance.getDatasetRemainingItems(Limit.Value.Name, (ulong)Limit.Value.Max);
					Remaining = remaining;
					LimitText = L10N.Localize("RegistrationDiscoverFeatureXItemsLeft_Label", "count", remaining.ToString());
				} catch{
					// Any exception from the lookup or localization resets the entry to zero
					// remaining with no label rather than propagating.
					LimitText = null;
					Remaining = 0;
				}
			} else LimitText = null;
		}
	}
}
