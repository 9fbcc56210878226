using System.Windows;
using System.Windows.Controls;

namespace CydaTra.Wizards
{
    /// <summary>
    /// A screen the toolkit asks for by its scheme: the page shows the scheme's title and text
    /// ("scheme_Title", "scheme_Info"). A temporary screen leaves the wizard once the user has
    /// moved past it.
    /// </summary>
    public class WizardWindowGenericScreenViewController : WizardWindowScreenDataController
    {
        readonly TextBlock _Title = new TextBlock { FontSize = 18, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 12) };
        readonly TextBlock _Info = new TextBlock { TextWrapping = TextWrapping.Wrap };

        public WizardWindowGenericScreenViewController()
        {
            var panel = new StackPanel { Margin = new Thickness(24) };
            panel.Children.Add(_Title);
            panel.Children.Add(_Info);
            Content = panel;
        }

        protected override void ScreenDataChanged()
        {
            var scheme = ScreenData?.scheme();
            Title = _Title.Text = string.IsNullOrEmpty(scheme) ? "" : L10N.Localize(scheme + "_Title");
            _Info.Text = string.IsNullOrEmpty(scheme) ? "" : L10N.Localize(scheme + "_Info");
        }

        public override void DidResignActive()
        {
            base.DidResignActive();
            if (ScreenData?.screenName() == "temporaryGenericScreen" && Wizard is { } wizard && wizard.CurrentController != this)
                wizard.RemoveController(this);
        }
    }
}
