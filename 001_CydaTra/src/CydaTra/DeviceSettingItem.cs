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
        
        [DP] public string Title { get; set; }
        [DP] public string Subtitle { get; set; }
        [DP] public UISymbol Icon { get; set; }
        [DP] public UISymbol SelectedIcon { get; set; }
        [DP] public UISymbol AccessoryIcon { get; set; }
        [DP] public string AccessoryText { get; set; }
        [DP(DefaultValue = DisplayableStatus.Off)] public DisplayableStatus? Status { get; set; }

        static DeviceSettingItem() { DP.InitializeProperties(typeof(DeviceSettingItem)); }

        /// <summary>
        /// The sidebar title also becomes the page's Title, which the leave prompt uses.
        /// </summary>
        public DeviceSettingItem(string title, UISymbol icon, IDeviceSetting controller)
        {
            Title = title;
            Controller = controller;
            Icon = icon;
            Controller.Title = Title;
            // Switchable pages refresh this item's status icon whenever their state changes.
            if (Controller is ISwitchable switchable) { switchable.OnStatusChanged(RefreshStatusIcon); }
        }

        public void RefreshStatusIcon()
        {
            if (Controller != null) { Status = Controller.GetStatus(); }
        }
    }
}
