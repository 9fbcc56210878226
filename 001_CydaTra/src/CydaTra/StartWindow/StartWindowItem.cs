using System;
using System.Windows;
using System.Windows.Media;
using BetterDP;
using CydaTra.Popover;

namespace CydaTra.StartWindow
{
    /// <summary>
    /// A feature shown on the welcome page.
    /// </summary>
    public class StartWindowItem
    {
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public ImageSource Icon { get; set; }
    }

    /// <summary>
    /// A device row of the start window: its automatic-backup switch (Enabled), the schedule text
    /// and the options button. A change of Enabled raises EnabledChanged.
    /// </summary>
    public class StartWindowDeviceItem : DependencyObject
    {
        static StartWindowDeviceItem()
            => typeof(StartWindowDeviceItem).InitializeProperties();

        [DP] public MiniDeviceItem DeviceItem { get => this.Get<MiniDeviceItem>(); set => this.Set(value); }
        [DP] public string ButtonText { get => this.Get<string>(); set => this.Set(value); }
        [DP] public bool Enabled { get => this.Get<bool>(); set => this.Set(value); }
        [DP] public string Text { get => this.Get<string>(); set => this.Set(value); }

        public event Action<StartWindowDeviceItem> EnabledChanged;

        void DidChangeDependencyProperty(string name, object value)
        {
            if (name == nameof(Enabled))
                EnabledChanged?.Invoke(this);
        }
    }
}
