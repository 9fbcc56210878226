using System.Windows;
using System.Windows.Controls;
using LicenseServer;

namespace CydaTra.Registration
{
    /// <summary>
    /// A screen of the registration window. The window tells it when it is displayed and when it
    /// is about to be removed; Back returns to the previous screen.
    /// </summary>
    public class RegistrationContentViewController : UserControl
    {
        public virtual void HasBeenDisplayed() { }

        public virtual void WillBeRemoved() { }

        protected void Back(object sender, RoutedEventArgs e)
            => RegistrationWindowController.Shared.Back();

        /// <summary>
        /// A plain screen: a back button, a title, the given controls and a message line.
        /// </summary>
        protected TextBlock Layout(string title, params UIElement[] controls)
        {
            var back = new Button { Content = "‹", MinWidth = 28, HorizontalAlignment = HorizontalAlignment.Left };
            back.Click += Back;
            var message = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 12, 0, 0) };
            var panel = new StackPanel();
            panel.Children.Add(back);
            panel.Children.Add(new TextBlock { Text = title, FontSize = 18, Margin = new Thickness(0, 12, 0, 12) });
            foreach (var control in controls)
                panel.Children.Add(control);
            panel.Children.Add(message);
            Content = panel;
            return message;
        }
    }

    /// <summary>
    /// Licence entry: the key is sent to the licence server and its answer is shown.
    /// </summary>
    public class RegistrationEnterLicenseViewController : RegistrationContentViewController
    {
        public RegistrationEnterLicenseViewController()
        {
            var key = new TextBox { Margin = new Thickness(0, 0, 0, 8) };
            var activate = new Button { Content = L10N.Localize("EnterLicense_UserAction"), HorizontalAlignment = HorizontalAlignment.Right, MinWidth = 90 };
            var message = Layout(L10N.Localize("EnterLicense_UserAction"), key, activate);
            activate.Click += (o, e) =>
                message.Text = LicenseService.Activate(key.Text.Trim(), NORSANEX.Config.Instance.uuid()).Message;
        }
    }

    /// <summary>
    /// The store: buying opens the online store; the payment check asks the store server whether
    /// this computer's purchase was paid.
    /// </summary>
    public class RegistrationStoreViewController : RegistrationContentViewController
    {
        const string ProductID = "cydaTra";

        public RegistrationStoreViewController()
        {
            var buy = new Button { Content = L10N.Localize("BuyNow_UserAction"), HorizontalAlignment = HorizontalAlignment.Left, MinWidth = 90 };
            var check = new Button { Content = L10N.Localize("CheckPayment_UserAction"), HorizontalAlignment = HorizontalAlignment.Left, MinWidth = 90, Margin = new Thickness(0, 8, 0, 0) };
            var message = Layout(L10N.Localize("BuyNow_UserAction"), buy, check);
            buy.Click += (o, e) => NORSANEX.Helpers.URL.OpenInBrowser("https://store.example/buy?utm_medium=app");
            check.Click += (o, e) =>
                message.Text = L10N.Localize(StoreService.PaymentStatus(ProductID, NORSANEX.Config.Instance.uuid()) == PaymentStatus.Paid ? "PaymentReceived_Info" : "PaymentNotReceived_Info");
        }
    }
}
