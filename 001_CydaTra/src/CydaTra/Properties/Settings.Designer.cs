namespace CydaTra.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator"+
        "", "17.5.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public Settings() {
            this.SettingChanging += this._SettingChanging;
            this.PropertyChanged += this._PropertyChanged;
            this.SettingsLoaded += this._SettingsLoaded;
            this.SettingsSaving += this._SettingsSaving;
        }
        
        private void _SettingChanging(object sender, global::System.Configuration.SettingChangingEventArgs e) {
            if (!global::CydaTra.Helpers.iTunes.Instance.CanUseCoreFoundation()) {
                return;
            }
            if (e.SettingName == "showAllApps") {
                global::NORSANEX.Config.Instance.displayAlliOSApps((bool)e.NewValue);
            } else if (e.SettingName == "dataExportDelimiter" && e.NewValue is int delimiter) {
                global::NORSANEX.Config.Instance.dataExportDelimiter(new string((char)delimiter, 1));
            } else if (e.SettingName == "contactExportAsSingleVCard") {
                global::NORSANEX.Config.Instance.contactExportAsSingleVCard((bool)e.NewValue);
            } else if (e.SettingName == "mediaiTunesMatchingMode") {
                global::NORSANEX.Config.Instance.iTunesLibraryMatchingMode((int)e.NewValue);
            } else if (e.SettingName == "photoExportFormat") {
                global::NORSANEX.Config.Instance.photoExportFormat((global::NORSANEX.Config.PhotoExportFormat)(int)e.NewValue);
            } else if (e.SettingName == "photoExportQuality") {
                global::NORSANEX.Config.Instance.photoExportQuality((uint)e.NewValue);
            } else if (e.SettingName == "videoExportFormat") {
                global::NORSANEX.Config.Instance.videoExportFormat((global::NORSANEX.Config.PhotoExportFormat)(int)e.NewValue);
            } else if (e.SettingName == "videoExportQuality") {
                global::NORSANEX.Config.Instance.videoExportQuality((uint)e.NewValue);
            } else if (e.SettingName == "seriousMode") {
                global::NORSANEX.Config.Instance.seriousMode((bool)e.NewValue);
            } else if (e.SettingName == "maxSimultaneousOperations") {
                global::NORSANEX.Config.Instance.maxSimultaneousOperations((long)e.NewValue);
            } else if (e.SettingName == "minComputerBatteryPercent") {
                global::NORSANEX.Config.Instance.minComputerBatteryPercent((int)e.NewValue);
            } else if (e.SettingName == "disableSuccessfulNotifications") {
                global::NORSANEX.Config.Instance.disableSuccessfulNotifications((bool)e.NewValue);
            } else if (e.SettingName == "clearCacheFolderOnQuit") {
                global::NORSANEX.Config.Instance.clearCacheFolderOnQuit((bool)e.NewValue);
            } else if (e.SettingName == "forgetDevicesAndPairingRecordsOnQuit") {
                global::NORSANEX.Config.Instance.forgetDevicesAndPairingRecordsOnQuit((bool)e.NewValue);
            }
        }
        
        private void _PropertyChanged(object sender, global::System.ComponentModel.PropertyChangedEventArgs e) {
            Default.Save();
        }
        
        private void _SettingsLoaded(object sender, global::System.Configuration.SettingsLoadedEventArgs e) {
        }
        
        private void _SettingsSaving(object sender, global::System.ComponentModel.CancelEventArgs e) {
        }
        
        protected override void OnSettingChanging(object sender, global::System.Configuration.SettingChangingEventArgs e) {
            try {
                base.OnSettingChanging(sender, e);
            } catch {
            }
        }
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Black")]
        public global::System.Drawing.Color consoleBackgroundColor {
            get {
                return ((global::System.Drawing.Color)(this["consoleBackgroundColor"]));
            }
            set {
                this["consoleBackgroundColor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("White")]
        public global::System.Drawing.Color consoleForegroundColor {
            get {
                return ((global::System.Drawing.Color)(this["consoleForegroundColor"]));
            }
            set {
                this["consoleForegroundColor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string interfaceLanguage {
            get {
                return ((string)(this["interfaceLanguage"]));
            }
            set {
                this["interfaceLanguage"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool firstLaunch {
            get {
                return ((bool)(this["firstLaunch"]));
            }
            set {
                this["firstLaunch"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double settingsVersion {
            get {
                return ((double)(this["settingsVersion"]));
            }
            set {
                this["settingsVersion"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DontCheckiTunesVersion {
            get {
                return ((bool)(this["DontCheckiTunesVersion"]));
            }
            set {
                this["DontCheckiTunesVersion"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DontCheckAppleComponentsVersions {
            get {
                return ((bool)(this["DontCheckAppleComponentsVersions"]));
            }
            set {
                this["DontCheckAppleComponentsVersions"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool autoUpdate {
            get {
                return ((bool)(this["autoUpdate"]));
            }
            set {
                this["autoUpdate"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool disableNotifications {
            get {
                return ((bool)(this["disableNotifications"]));
            }
            set {
                this["disableNotifications"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool seriousMode {
            get {
                return ((bool)(this["seriousMode"]));
            }
            set {
                this["seriousMode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool disableSuccessfulNotifications {
            get {
                return ((bool)(this["disableSuccessfulNotifications"]));
            }
            set {
                this["disableSuccessfulNotifications"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public long maxSimultaneousOperations {
            get {
                return ((long)(this["maxSimultaneousOperations"]));
            }
            set {
                this["maxSimultaneousOperations"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20")]
        public int minComputerBatteryPercent {
            get {
                return ((int)(this["minComputerBatteryPercent"]));
            }
            set {
                this["minComputerBatteryPercent"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string iTunesWindowsStore {
            get {
                return ((string)(this["iTunesWindowsStore"]));
            }
            set {
                this["iTunesWindowsStore"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool backupPromptNotificationOnTop {
            get {
                return ((bool)(this["backupPromptNotificationOnTop"]));
            }
            set {
                this["backupPromptNotificationOnTop"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string lastSavePath {
            get {
                return ((string)(this["lastSavePath"]));
            }
            set {
                this["lastSavePath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool disableLottieAnimations {
            get {
                return ((bool)(this["disableLottieAnimations"]));
            }
            set {
                this["disableLottieAnimations"] = value;
            }
        }
    }
}
