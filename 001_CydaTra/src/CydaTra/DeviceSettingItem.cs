/*
 * Wraps one device-setting controller as a sidebar entry and keeps its display values as
 * dependency properties. The constructor gives the controller this entry's title. When the
 * controller is switchable, it registers RefreshStatusIcon so the controller can trigger a status
 * refresh.
 */
using BetterDP;
using ViewKit;

/**
 * Item in sidebar for the various device settings.
 */
namespace CydaTra
{
    class DeviceSettingItem : System.Windows.DependencyObject, IDisplayable
    {
        public IDeviceSetting Controller { get; private set; }
        
        [DP] public string Title { get => this.Get<string>(); set => this.Set(value); }
        [DP] public string Subtitle { get => this.Get<string>(); set => this.Set(value); }
        [DP] public UISymbol Icon { get => this.Get<UISymbol>(); set => this.Set(value); }
        [DP] public UISymbol SelectedIcon { get => this.Get<UISymbol>(); set => this.Set(value); }
        [DP] public UISymbol AccessoryIcon { get => this.Get<UISymbol>(); set => this.Set(value); }
        [DP] public string AccessoryText { get => this.Get<string>(); set => this.Set(value); }
        [DP(DefaultValue = DisplayableStatus.Off)] public DisplayableStatus? Status { get => this.Get<DisplayableStatus?>(); set => this.Set(value); }

        static DeviceSettingItem() { DP.InitializeProperties(typeof(DeviceSettingItem)); }

        public DeviceSettingItem(string title, UISymbol icon, IDeviceSetting controller)
        {
            Title = title;
            Controller = controller;
            Icon = icon;
            // Title is assigned first so the controller gets the same title the sidebar shows; the
            // settings page later uses it in its unsaved-changes prompt.
            Controller.Title = Title;
            if (Controller is ISwitchable switchable) { switchable.OnStatusChanged(RefreshStatusIcon); }
        }

        public void RefreshStatusIcon()
        {
            // Status keeps its default Off until this runs, and a null status from the controller
            // is stored as is.
            if (Controller != null) { Status = Controller.GetStatus(); }
        }
    }
}
