namespace ViewKit
{
    /// <summary>
    /// The symbols the interface shows; each is an image of the same name in the main bundle.
    /// </summary>
    public static class UISymbols
    {
        public static readonly UISymbol Appleid2_Color = new UISymbol(nameof(Appleid2_Color));
        public static readonly UISymbol BackupExport_Color = new UISymbol(nameof(BackupExport_Color));
        public static readonly UISymbol BackupNumber_Stroke_Template = new UISymbol(nameof(BackupNumber_Stroke_Template));
        public static readonly UISymbol BackupTime_Color = new UISymbol(nameof(BackupTime_Color));
        public static readonly UISymbol BackupTime_Stroke_Template = new UISymbol(nameof(BackupTime_Stroke_Template));
        public static readonly UISymbol BackupUnlim_Color = new UISymbol(nameof(BackupUnlim_Color));
        public static readonly UISymbol DatasetBatteryStatus = new UISymbol(nameof(DatasetBatteryStatus));
        public static readonly UISymbol DatasetBooks = new UISymbol(nameof(DatasetBooks));
        public static readonly UISymbol DatasetBrowseContent = new UISymbol(nameof(DatasetBrowseContent));
        public static readonly UISymbol DatasetCalendar = new UISymbol(nameof(DatasetCalendar));
        public static readonly UISymbol DatasetConsole = new UISymbol(nameof(DatasetConsole));
        public static readonly UISymbol DatasetFiles = new UISymbol(nameof(DatasetFiles));
        public static readonly UISymbol DatasetMessages = new UISymbol(nameof(DatasetMessages));
        public static readonly UISymbol DatasetMusic = new UISymbol(nameof(DatasetMusic));
        public static readonly UISymbol DatasetNotes = new UISymbol(nameof(DatasetNotes));
        public static readonly UISymbol DatasetPhone = new UISymbol(nameof(DatasetPhone));
        public static readonly UISymbol DatasetPhotos = new UISymbol(nameof(DatasetPhotos));
        public static readonly UISymbol DatasetProfiles = new UISymbol(nameof(DatasetProfiles));
        public static readonly UISymbol DatasetQuicktransfer = new UISymbol(nameof(DatasetQuicktransfer));
        public static readonly UISymbol DatasetRingtones = new UISymbol(nameof(DatasetRingtones));
        public static readonly UISymbol DatasetSafari = new UISymbol(nameof(DatasetSafari));
        public static readonly UISymbol DatasetSupervision = new UISymbol(nameof(DatasetSupervision));
        public static readonly UISymbol DatasetVoice = new UISymbol(nameof(DatasetVoice));
        public static readonly UISymbol DatasetVoicemail = new UISymbol(nameof(DatasetVoicemail));
        public static readonly UISymbol DatasetWhatsup = new UISymbol(nameof(DatasetWhatsup));
        public static readonly UISymbol Datasets_Stroke_Template = new UISymbol(nameof(Datasets_Stroke_Template));
        public static readonly UISymbol DeviceConfig_Color = new UISymbol(nameof(DeviceConfig_Color));
        public static readonly UISymbol DeviceEraseBatch_Color = new UISymbol(nameof(DeviceEraseBatch_Color));
        public static readonly UISymbol DeviceInfo_Color = new UISymbol(nameof(DeviceInfo_Color));
        public static readonly UISymbol DeviceIph14_Stroke_Template = new UISymbol(nameof(DeviceIph14_Stroke_Template));
        public static readonly UISymbol DeviceSingleConfig_Stroke_Template = new UISymbol(nameof(DeviceSingleConfig_Stroke_Template));
        public static readonly UISymbol Encryption_Solid_Template = new UISymbol(nameof(Encryption_Solid_Template));
        public static readonly UISymbol Encryption_Stroke_Template = new UISymbol(nameof(Encryption_Stroke_Template));
        public static readonly UISymbol Export_Color = new UISymbol(nameof(Export_Color));
        public static readonly UISymbol Folder_Stroke_Template = new UISymbol(nameof(Folder_Stroke_Template));
        public static readonly UISymbol Imaizng_Stroke_Template = new UISymbol(nameof(Imaizng_Stroke_Template));
        public static readonly UISymbol OsReinstall_Color = new UISymbol(nameof(OsReinstall_Color));
        public static readonly UISymbol Restore_Color = new UISymbol(nameof(Restore_Color));
        public static readonly UISymbol SettingsAutoback_Stroke_Template = new UISymbol(nameof(SettingsAutoback_Stroke_Template));
        public static readonly UISymbol SettingsBackupArchiving_Stroke_Template = new UISymbol(nameof(SettingsBackupArchiving_Stroke_Template));
        public static readonly UISymbol SettingsBackupLocation_Stroke_Template = new UISymbol(nameof(SettingsBackupLocation_Stroke_Template));
        public static readonly UISymbol SettingsWifiConnection_Stroke_Template = new UISymbol(nameof(SettingsWifiConnection_Stroke_Template));
        public static readonly UISymbol SpydetectDetect_Color = new UISymbol(nameof(SpydetectDetect_Color));
        public static readonly UISymbol Transfer_Color = new UISymbol(nameof(Transfer_Color));
    }
}
