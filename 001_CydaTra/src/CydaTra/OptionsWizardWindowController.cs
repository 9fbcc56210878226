/*
 * Opens a single-page settings wizard for one device, so its only Normal options page is both
 * first and last.
 */
using NORSANEX;
using CydaTra.Wizards;

namespace CydaTra
{
    public class OptionsWizardWindowController : WizardWindowController
    {
        public OptionsWizardWindowController(Device device) : base(L10N.Localize("Settings_Title"), device, false)
        {
            AddController(new OptionsWizardViewController(null, DeviceSettingsViewController.Kind.Normal));
        }
    }
}
