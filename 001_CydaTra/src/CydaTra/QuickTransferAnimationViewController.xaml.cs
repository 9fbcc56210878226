/*
 * Provides a quick-transfer animation view. Play and Stop only set the IsAnimating dependency
 * property, and InfoLabel holds text. Both are exposed for bindings to observe.
 */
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
        [DP] public string InfoLabel { get => this.Get<string>(); set => this.Set(value); }
        [DP] public bool IsAnimating { get => this.Get<bool>(); set => this.Set(value); }

        static QuickTransferAnimationViewController()
            => typeof(QuickTransferAnimationViewController).InitializeProperties();

        public QuickTransferAnimationViewController() : base()
                => InitializeComponent();

        public void Play()
            => IsAnimating = true;

        public void Stop()
            => IsAnimating = false;
    }
}
