using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace CydaTra.Registration
{
    /// <summary>
    /// The registration window: one screen at a time (the discover screen first), with the
    /// screen's buttons in the accessory area at the bottom. Closing only hides it.
    /// </summary>
    public class RegistrationWindowController : Window
    {
        static RegistrationWindowController _Shared;

        public static RegistrationWindowController Shared => _Shared ??= new RegistrationWindowController();

        readonly ContentControl _Screen = new ContentControl();
        readonly ContentControl _Accessory = new ContentControl { Margin = new Thickness(0, 12, 0, 0) };
        readonly Stack<RegistrationContentViewController> _Screens = new Stack<RegistrationContentViewController>();

        RegistrationWindowController()
        {
            Title = L10N.Localize("RegistrationWelcome_Title");
            Width = 560;
            Height = 640;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            var dock = new DockPanel { Margin = new Thickness(16) };
            DockPanel.SetDock(_Accessory, Dock.Bottom);
            dock.Children.Add(_Accessory);
            dock.Children.Add(_Screen);
            Content = dock;
            Closing += (o, e) =>
            {
                e.Cancel = true;
                Hide();
            };
        }

        public UIElement AccessoryView
        {
            get => _Accessory.Content as UIElement;
            set => _Accessory.Content = value;
        }

        public void ShowDiscoverScreen()
        {
            while (_Screens.Count > 0)
                _Screens.Pop().WillBeRemoved();
            Push(new RegistrationDiscoverViewController());
            Show();
            Activate();
        }

        public void ShowEnterLicenseScreen() => Push(new RegistrationEnterLicenseViewController());

        public void ShowStoreScreen() => Push(new RegistrationStoreViewController());

        public void Back()
        {
            if (_Screens.Count < 2)
                return;
            _Screens.Pop().WillBeRemoved();
            Display(_Screens.Peek());
        }

        void Push(RegistrationContentViewController screen)
        {
            if (_Screens.Count > 0)
                _Screens.Peek().WillBeRemoved();
            _Screens.Push(screen);
            Display(screen);
        }

        void Display(RegistrationContentViewController screen)
        {
            _Screen.Content = screen;
            screen.HasBeenDisplayed();
        }
    }
}
