using BetterDP;
using ViewKit;
using System.Windows;
using System.Windows.Controls;

namespace CydaTra
{
    /// <summary>
    /// Logique d'interaction pour QuickTransferAnimationViewController.xaml
    /// </summary>
    public partial class QuickTransferAnimationViewController : ViewController
    {
        [DP] public string InfoLabel { get; set; }
        [DP] public bool IsAnimating { get; set; }

        static QuickTransferAnimationViewController()
            => typeof(QuickTransferAnimationViewController).InitializeProperties();

        public QuickTransferAnimationViewController() : base()
                => InitializeComponent();

        /// <summary>
        /// Playback is driven only by the IsAnimating flag bound in XAML.
        /// </summary>
        public void Play()
            => IsAnimating = true;

        public void Stop()
            => IsAnimating = false;
    }
}
