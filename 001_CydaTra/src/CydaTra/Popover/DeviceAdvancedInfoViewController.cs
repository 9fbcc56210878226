using System.Windows;
using System.Windows.Controls;
using NORSANEX;

namespace CydaTra.Popover
{
    /// <summary>
    /// The device's details shown in the info popover; the values can be selected and copied.
    /// </summary>
    public class DeviceAdvancedInfoViewController : UserControl
    {
        public DeviceAdvancedInfoViewController(iOSDevice device)
        {
            var grid = new Grid { Margin = new Thickness(12) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());

            var battery = device.batteryCurrentCapacity();
            var rows = new (string, string)[]
            {
                ("DeviceName_Label", device.displayName()),
                ("DeviceModel_Label", device.description()),
                ("ProductType_Label", device.productType()),
                ("iOSVersion_Label", device.osVersion()?.getString()),
                ("SerialNumber_Label", device.serialNumber()),
                ("UDID_Label", device.udid()),
                ("BatteryLevel_Label", battery > 0 ? battery + " %" : null),
                ("BackupLocation_Label", device.backupRootPath()),
            };

            foreach (var (key, value) in rows)
            {
                if (string.IsNullOrEmpty(value))
                    continue;
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                var label = new TextBlock { Text = L10N.Localize(key), Margin = new Thickness(0, 2, 12, 2), Opacity = 0.7 };
                var text = new TextBox { Text = value, IsReadOnly = true, BorderThickness = new Thickness(0), Background = null, Margin = new Thickness(0, 2, 0, 2) };
                Grid.SetRow(label, grid.RowDefinitions.Count - 1);
                Grid.SetRow(text, grid.RowDefinitions.Count - 1);
                Grid.SetColumn(text, 1);
                grid.Children.Add(label);
                grid.Children.Add(text);
            }
            Content = grid;
        }
    }
}
