/*
 * Hosts a device's settings pages: a sidebar lists one entry per page, and a content area shows
 * the selected page's controller. The constructor picks which pages exist from the Kind, and
 * ViewDidAppear fills and wires the sidebar. ShowController swaps the content and, when the page
 * is savable, rebinds the save/discard state to it. Before the sidebar selection changes, CanLeave
 * asks the user what to do with unsaved changes on the current page. Save, Reset and the
 * save-state binding act on whichever page is currently shown.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using BetterDP;
using DevKit;
using ViewKit;
using Button = ViewKit.Button;

/**
 * Device settings.
 */
namespace CydaTra
{
    public partial class DeviceSettingsViewController : ViewController, ISavable, IndexedElement
    {
        /// <summary>
        /// Chooses the page set: Normal has seven pages, Backup the first four of them, and Spyware
        /// only encryption and location.
        /// </summary>
        public enum Kind
        {
            Normal,
            Spyware,
            Backup
        }
        
        [DP] public DeviceItem Item { get => this.Get<DeviceItem>(); set => this.Set(value); }
        [DP] public IDeviceSetting ContentViewController { get => this.Get<IDeviceSetting>(); set => this.Set(value); }
        [DP] public UserControl ToolbarController { get => this.Get<UserControl>(); set => this.Set(value); }
        [DP] private bool HasSaveDiscardButtons { get => this.Get<bool>(); set => this.Set(value); }
        /// <summary>
        /// Starts collapsed and is switched to Visible the first time save and discard become
        /// enabled on a savable page; nothing here sets it back to Collapsed.
        /// </summary>
        [DP(DefaultValue = Visibility.Collapsed)] private Visibility SaveDiscardButtonsVisibilityOnFirstTime { get => this.Get<Visibility>(); set => this.Set(value); }
        [DP] private System.Windows.Documents.ListItem SelectedItem { get => this.Get<System.Windows.Documents.ListItem>(); set => this.Set(value); }
        [DP] private ScrollBarVisibility ContentScrollBarVisibility { get => this.Get<ScrollBarVisibility>(); set => this.Set(value); }
        [DP(DefaultValue = true)] public bool ShowToolbar { get => this.Get<bool>(); set => this.Set(value); }
        [DP] public bool ShowButtonsSeparator { get => this.Get<bool>(); set => this.Set(value); }
        /// <summary>
        /// Declared as an explicit DependencyProperty field because ShowController and
        /// ViewDidDisappear need it to set and clear a binding on this property.
        /// </summary>
        public static DependencyProperty EnableSaveAndDiscardProperty = DependencyProperty.Register(nameof(EnableSaveAndDiscard), typeof(bool), typeof(DeviceSettingsViewController), new PropertyMetadata(false));
        public bool EnableSaveAndDiscard { get { return (bool)GetValue(EnableSaveAndDiscardProperty); } set { SetValue(EnableSaveAndDiscardProperty, value); } }

        public IndexPath IndexPath { get; set; } = new IndexPath();
        
        /// <summary>
        /// Built once in the constructor and never empty for any Kind, which ViewDidAppear relies
        /// on when it shows item 0.
        /// </summary>
        private readonly List<DeviceSettingItem> SidebarItems;
        private readonly Kind ViewKind;
        
        static DeviceSettingsViewController() { DP.InitializeProperties(typeof(DeviceSettingsViewController)); }

        public DeviceSettingsViewController(DeviceItem item, Kind kind = Kind.Normal)
        {
            Item = item;
            ViewKind = kind;

            // Only the Backup kind hides the separator between the buttons.
            ShowButtonsSeparator = kind != Kind.Backup;
            
            switch (kind)
            {
                case Kind.Backup:
                    SidebarItems = new List<DeviceSettingItem>
                    {
                        new DeviceSettingItem(L10N.Localize("BackupEncryption(Noun)_Title"), UISymbols.Encryption_Solid_Template, new DeviceSettingsBackupEncryptionViewController(Item)),
                        new DeviceSettingItem(L10N.Localize("BackupLocation_Title"), UISymbols.SettingsBackupLocation_Stroke_Template, new DeviceSettingsBackupLocationViewController(Item, Kind.Normal)),
                        new DeviceSettingItem(L10N.Localize("BackupArchival_Title"), UISymbols.SettingsBackupArchiving_Stroke_Template, new DeviceSettingsArchivingViewController(Item)),
                        new DeviceSettingItem(L10N.Localize("AutomaticBackup_Title"), UISymbols.SettingsAutoback_Stroke_Template, new DeviceSettingsAutomaticBackupViewController(Item))
                    };
                    break;
                case Kind.Spyware:
                    // This is the only kind that hands its own Kind to the location page; the
                    // other lists always pass Kind.Normal.
                    SidebarItems = new List<DeviceSettingItem>
                    {
                        new DeviceSettingItem(L10N.Localize("BackupEncryption(Noun)_Title"), UISymbols.Encryption_Solid_Template, new DeviceSettingsBackupEncryptionViewController(Item)),
                        new DeviceSettingItem(L10N.Localize("BackupLocation_Title"), UISymbols.SettingsBackupLocation_Stroke_Template, new DeviceSettingsBackupLocationViewController(Item, ViewKind))
                    };
                    break;
                default:
                    SidebarItems = new List<DeviceSettingItem>
                    {
                        new DeviceSettingItem(L10N.Localize("BackupEncryption(Noun)_Title"), UISymbols.Encryption_Solid_Template, new DeviceSettingsBackupEncryptionViewController(Item)),
                        new DeviceSettingItem(L10N.Localize("BackupLocation_Title"), UISymbols.SettingsBackupLocation_Stroke_Template, new DeviceSettingsBackupLocationViewController(Item, Kind.Normal)),
                        new DeviceSettingItem(L10N.Localize("BackupArchival_Title"), UISymbols.SettingsBackupArchiving_Stroke_Template, new DeviceSettingsArchivingViewController(Item)),
                        new DeviceSettingItem(L10N.Localize("AutomaticBackup_Title"), UISymbols.SettingsAutoback_Stroke_Template, new DeviceSettingsAutomaticBackupViewController(Item)),
                        new DeviceSettingItem(L10N.Localize("WiFiConnection_Title"), UISymbols.SettingsWifiConnection_Stroke_Template, new DeviceSettingsWiFiViewController(Item)),
                        new DeviceSettingItem(L10N.Localize("DeviceSettings_Title"), UISymbols.DeviceSingleConfig_Stroke_Template, new DeviceSettingsDeviceOptionsViewController(Item)),
                        new DeviceSettingItem(L10N.Localize("cydaTraSettings_Label"), UISymbols.Imaizng_Stroke_Template, new DeviceSettingsAdditionalOptionsViewController(Item))
                    };
                    break;
            }

            InitializeComponent();
        }
        
        #region ViewController

        protected override void ViewDidAppear()
        {
            base.ViewDidAppear();

            SidebarViewController.SetItems(SidebarItems);
            SidebarViewController.SelectFirstItem();
            // The first page is shown directly rather than through OnSelect, which is assigned
            // only afterwards.
            ShowController(SidebarItems[0].Controller);

            // The handler is set on every appearance and cleared on disappearance; selected
            // entries that are not DeviceSettingItem are ignored.
            SidebarViewController.OnSelect = delegate(IDisplayable displayable)
            {
                if (displayable is DeviceSettingItem item) { ShowController(item.Controller); }
            };
            
            // Statuses are refreshed each time the view appears, so changes made while it was
            // hidden show in the sidebar.
            Refresh();
        }

        protected override void ViewDidDisappear()
        {
            base.ViewDidDisappear();
            SidebarViewController.OnSelect = null;
            
            // Drops the link to the current page's save state; the link is rebound when
            // ViewDidAppear shows the first page again.
            BindingOperations.ClearBinding(this, EnableSaveAndDiscardProperty);
        }

        #endregion

        #region UI
        
        private void ShowController(IDeviceSetting controller)
        {
            // Clearing first stops the previous page from driving EnableSaveAndDiscard, and the
            // property falls back to its default false, so a non-savable page leaves it false.
            BindingOperations.ClearBinding(this, EnableSaveAndDiscardProperty);
            
            ContentViewController = controller;
            switch (controller)
            {
                case ISavable savable:
                    HasSaveDiscardButtons = true;
                    // One-way binding to the page's own EnableSaveAndDiscard: the page's value
                    // flows here, never back.
                    BindingOperations.SetBinding(this, EnableSaveAndDiscardProperty, new Binding(nameof(EnableSaveAndDiscard)) { Source = savable, Mode = BindingMode.OneWay });
                    break;
                default:
                    HasSaveDiscardButtons = false;
                    break;
            }

            // Pages that opt out of scrolling get a disabled scroll bar, which constrains their
            // content to the visible area.
            ContentScrollBarVisibility = controller.EnableScrolling ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled;
        }


        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Runs on every change of the bound flag but acts only when the flag has become true
            // while a savable page is shown.
            if (e.Property.Name == nameof(EnableSaveAndDiscard) && ContentViewController is ISavable && EnableSaveAndDiscard)
            {
                SaveDiscardButtonsVisibilityOnFirstTime = Visibility.Visible;
            }
        }

        private void Refresh()
        {
            // Each entry asks its own controller for status, so every sidebar icon is updated, not
            // only the icon of the shown page.
            SidebarItems.ForEach(o => o.RefreshStatusIcon());
        }
        
        private void Save(object sender, RoutedEventArgs e) { Save(); }
        private void Discard(object sender, RoutedEventArgs e) { Reset(); }

        private void ShowHelp() { DevKit.URL.Open("https://help.example/guides/backup-options"); }
        
        #endregion
        
        #region Save
        
        /// <summary>
        /// Returns true at once when the shown page is not savable or says it can be left;
        /// otherwise it asks the user to save, leave without saving, or cancel.
        /// </summary>
        public bool CanLeave()
        {
            if (!(ContentViewController is ISavable savable) || savable.CanLeave()) { return true; }
            var settingName = ContentViewController.Title;
            var title = L10N.Localize("DeviceSettings_Title");
            // The message names the current page by its Title, which DeviceSettingItem copied into
            // the controller.
            var message = L10N.Localize("SaveChangesInDeviceSettings(Message)_Label", new Dictionary<string, string> { { "settingname", settingName } }) + "\n" + L10N.Localize("SaveChangesInDeviceSettings(Info)_Label");
            var choice = UICustom.DialogBox.DialogBoxWindow.ShowDialogBoxWithCustomButtons(
                title,
                message,
                "",
                UICustom.DialogBox.DialogKind.Question,
                new List<UICustom.DialogBox.DialogButton>
                {
                    new UICustom.DialogBox.DialogButton(L10N.Localize("Save_UserConfirmation") , UICustom.DialogBox.DialogButton.Behavior.Default, 2),
                    new UICustom.DialogBox.DialogButton(L10N.Localize("DontSave_UserConfirmation"), UICustom.DialogBox.DialogButton.Behavior.Normal,  1),
                    new UICustom.DialogBox.DialogButton(L10N.Localize("Cancel_UserAction") , UICustom.DialogBox.DialogButton.Behavior.Cancel, 0)
                }
            );
            // Button ids: 2 saves, refreshes statuses and leaves; 1 leaves without saving or
            // resetting; 0 or any other result keeps the user on the page.
            switch (choice)
            {
                case 2:
                    savable.Save();
                    Refresh();
                    break;
                case 1:
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Saves the shown page when it is savable, then refreshes all sidebar statuses because a
        /// saved setting can change them; for other pages only the refresh runs.
        /// </summary>
        public void Save()
        {
            (ContentViewController as ISavable)?.Save();
            Refresh();
        }

        /// <summary>
        /// Calls Reset on the shown page when it is savable; unlike Save, it does not refresh
        /// sidebar statuses.
        /// </summary>
        public void Reset()
        {
            (ContentViewController as ISavable)?.Reset();
        }
        #endregion

        private void SidebarViewController_ShouldSelectItem(object sender, RoutedEventArgs e)
        {
            // Vetoes the sidebar selection change when CanLeave returns false, so a cancelled
            // prompt keeps the current page selected; other event args are left untouched.
            if (e is AdornedTreeView.ShouldSelectItemEventArgs args) { args.AllowSelectionChange = CanLeave(); }
        }
    }
}
