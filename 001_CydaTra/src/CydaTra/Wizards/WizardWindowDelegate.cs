using NORSANEX;
using System.Windows.Controls;

namespace CydaTra.Wizards
{
    /// <summary>
    /// A page of a WizardWindowController. The wizard shows it in its frame and calls
    /// WillBecomeActive/DidBecomeActive when it arrives and WillResignActive/DidResignActive when it
    /// leaves; a page may set the wizard's buttons in DidBecomeActive.
    /// </summary>
    public class WizardWindowDelegate : Page
    {
        public enum BehaviorStyle
        {
            Normal,
            Transient
        }

        public WizardWindowController Wizard { get; set; }

        public virtual BehaviorStyle Behavior => BehaviorStyle.Normal;

        public virtual bool ShouldBeSkipped() { return false; }

        public virtual void WillBecomeActive() { }

        public virtual void DidBecomeActive() { }

        public virtual void WillResignActive() { }

        public virtual void DidResignActive() { }

        /// <summary>
        /// The page's help address; by default the wizard's own.
        /// </summary>
        public virtual string HelpURL() { return Wizard?.DefaultHelpURL; }
    }

    /// <summary>
    /// A page made for a screen the toolkit asked for (ProcessScreenData gives it the screen data).
    /// </summary>
    public class WizardWindowScreenDataController : WizardWindowDelegate
    {
        ScreenData _ScreenData;

        public ScreenData ScreenData
        {
            get => _ScreenData;
            set
            {
                _ScreenData = value;
                ScreenDataChanged();
            }
        }

        protected virtual void ScreenDataChanged() { }
    }
}
