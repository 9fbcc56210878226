using System;
using System.Windows;
using System.Windows.Controls;
using NORSANEX;
using NORSANEX.Notifications;

namespace CydaTra.Shared
{
    /// <summary>
    /// A header for one device: its picture, name and description, refreshed when the toolkit
    /// reports new device infos. Dispose stops listening.
    /// </summary>
    public class DeviceDetailViewController : UserControl, IDisposable
    {
        readonly Image _Icon = new Image { Width = 48, Height = 48, Margin = new Thickness(0, 0, 12, 0) };
        readonly TextBlock _Name = new TextBlock { FontWeight = FontWeights.SemiBold, TextTrimming = TextTrimming.CharacterEllipsis };
        readonly TextBlock _Description = new TextBlock { Opacity = 0.7, TextTrimming = TextTrimming.CharacterEllipsis };
        readonly GenericObserver _Observer;
        iOSDevice _Device;

        public DeviceDetailViewController()
        {
            var text = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            text.Children.Add(_Name);
            text.Children.Add(_Description);
            var panel = new DockPanel { Margin = new Thickness(12) };
            DockPanel.SetDock(_Icon, Dock.Left);
            panel.Children.Add(_Icon);
            panel.Children.Add(text);
            Content = panel;
            _Observer = new GenericObserver(n => Dispatcher.BeginInvoke(new Action(() =>
            {
                if ((n.Sender as NORSANEX.Device)?.uid() == _Device?.uid())
                    Update();
            })), NORSANEX.Device.NotificationDeviceInfosRefresh);
        }

        public iOSDevice Device
        {
            get => _Device;
            set
            {
                _Device = value;
                Update();
            }
        }

        void Update()
        {
            _Name.Text = _Device?.displayName() ?? "";
            _Description.Text = _Device?.description() ?? "";
            _Icon.Source = _Device == null ? null : DeviceIcon.ModelIcon(_Device);
            if (_Device != null)
                DeviceIcon.Icon(_Device, Dispatcher, image => _Icon.Source = image);
        }

        public void Dispose() => _Observer.Dispose();
    }
}
