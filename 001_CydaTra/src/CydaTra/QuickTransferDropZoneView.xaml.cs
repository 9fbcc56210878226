/*
 * Provides the quick-transfer drop zone. It keeps a private QuickTransferDropZoneOpacity
 * dependency property in step with the Appearance property.
 */
using BetterDP;
using ViewKit;
using System.Windows;
using System.Windows.Controls;

namespace CydaTra
{
    /// <summary>
    /// Interaction logic for QuickTransferDropZoneView.xaml
    /// </summary>
    public partial class QuickTransferDropZoneView : ViewController
    {
        [DP] double QuickTransferDropZoneOpacity { get => this.Get<double>(); set => this.Set(value); }

        static QuickTransferDropZoneView()
            => typeof(QuickTransferDropZoneView).InitializeProperties();

        public QuickTransferDropZoneView()
            : base()
        {
            // The opacity is computed once before the XAML loads, so it has a value even before
            // Appearance changes.
            UpdateOpacity();
            InitializeComponent();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // The property is matched by name, and a change to any other property is ignored.
            if (e.Property.Name == "Appearance")
                UpdateOpacity();
        }

        private void UpdateOpacity()
            => QuickTransferDropZoneOpacity = Appearance == VisualAppearance.Aqua ? 0.05 : 1;
    }
}
