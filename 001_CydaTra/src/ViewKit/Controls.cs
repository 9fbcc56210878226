using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ViewKit
{
    /// <summary>
    /// A push button of the kit's size.
    /// </summary>
    public class Button : System.Windows.Controls.Button
    {
        public Button()
        {
            MinWidth = 80;
            Padding = new Thickness(12, 3, 12, 3);
        }
    }

    /// <summary>
    /// A flat button that shows its frame only while the mouse is over it.
    /// </summary>
    public class RecessedButton : Button
    {
        static RecessedButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RecessedButton), new FrameworkPropertyMetadata(typeof(RecessedButton)));
        }

        public RecessedButton()
        {
            MinWidth = 0;
            Padding = new Thickness(8, 2, 8, 2);
        }
    }

    /// <summary>
    /// A frameless button showing only its content (an image).
    /// </summary>
    public class ImageButton : System.Windows.Controls.Button
    {
        static ImageButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageButton), new FrameworkPropertyMetadata(typeof(ImageButton)));
        }
    }

    /// <summary>
    /// A text box showing Placeholder while empty; Small uses a smaller font, BrightBackground a
    /// white field.
    /// </summary>
    public class TextField : TextBox
    {
        public static readonly DependencyProperty PlaceholderProperty = DependencyProperty.Register(nameof(Placeholder), typeof(string), typeof(TextField), new PropertyMetadata(null));
        public static readonly DependencyProperty SmallProperty = DependencyProperty.Register(nameof(Small), typeof(bool), typeof(TextField), new PropertyMetadata(false));
        public static readonly DependencyProperty BrightBackgroundProperty = DependencyProperty.Register(nameof(BrightBackground), typeof(bool), typeof(TextField), new PropertyMetadata(false));

        static TextField()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TextField), new FrameworkPropertyMetadata(typeof(TextField)));
        }

        public string Placeholder
        {
            get { return (string)GetValue(PlaceholderProperty); }
            set { SetValue(PlaceholderProperty, value); }
        }

        public bool Small
        {
            get { return (bool)GetValue(SmallProperty); }
            set { SetValue(SmallProperty, value); }
        }

        public bool BrightBackground
        {
            get { return (bool)GetValue(BrightBackgroundProperty); }
            set { SetValue(BrightBackgroundProperty, value); }
        }
    }

    /// <summary>
    /// An on/off switch; IsChecked is its state.
    /// </summary>
    public class Switch : ToggleButton
    {
        static Switch()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Switch), new FrameworkPropertyMetadata(typeof(Switch)));
        }
    }

    /// <summary>
    /// A row of segments of which one is selected. SegmentSelected tells when the user picks one.
    /// </summary>
    public class SegmentedControl : ItemsControl
    {
        public event Action<Segment> SegmentSelected;

        static SegmentedControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SegmentedControl), new FrameworkPropertyMetadata(typeof(SegmentedControl)));
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            var template = new ItemsPanelTemplate(panel);
            template.Seal();
            ItemsPanelProperty.OverrideMetadata(typeof(SegmentedControl), new FrameworkPropertyMetadata(template));
        }

        internal void DidSelect(Segment segment)
        {
            foreach (var other in Items.OfType<Segment>().Where(o => o != segment))
            {
                other.IsSelected = false;
            }
        }

        internal void UserDidSelect(Segment segment)
        {
            SegmentSelected?.Invoke(segment);
        }
    }

    /// <summary>
    /// One segment of a SegmentedControl; selecting it deselects the others.
    /// </summary>
    public class Segment : ToggleButton
    {
        static Segment()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Segment), new FrameworkPropertyMetadata(typeof(Segment)));
        }

        public bool IsSelected
        {
            get { return IsChecked == true; }
            set { IsChecked = value; }
        }

        /// <summary>
        /// A click selects; clicking the selected segment keeps it selected.
        /// </summary>
        protected override void OnToggle()
        {
            IsChecked = true;
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            (Parent as SegmentedControl)?.DidSelect(this);
        }

        protected override void OnClick()
        {
            base.OnClick();
            (Parent as SegmentedControl)?.UserDidSelect(this);
        }
    }
}
