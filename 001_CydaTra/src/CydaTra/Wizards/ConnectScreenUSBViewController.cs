using NORSANEX;

namespace CydaTra.Wizards
{
    /// <summary>
    /// The wizard's wait for a device: asks for the device to be connected with its cable;
    /// Refresh asks the toolkit to read the device again.
    /// </summary>
    public class ConnectScreenUSBViewController : ConnectScreenViewController
    {
        public ConnectScreenUSBViewController()
        {
            OnRefresh = () => (Device as iOSDevice)?.refreshDeviceInfosASync(false, false);
        }

        protected override void ViewDidLoad()
        {
            base.ViewDidLoad();
            Subtitle = L10N.Localize("ConnectDeviceUSB_Info");
            ImageName = (Device?.productType() ?? "").Contains("iPad") ? "WizardAttention-iPad" : "WizardAttention-iPhone";
        }
    }
}
