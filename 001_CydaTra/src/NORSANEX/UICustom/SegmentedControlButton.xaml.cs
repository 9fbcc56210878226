/*
 * Radio button used as one segment of a segmented control; SegmentStyle records whether it is the
 * first, a middle or the last segment in its row for styles to read, and the constructor only
 * loads the markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace NORSANEX.UICustom
{
    /// <summary>
    /// Interaction logic for SegmentedControlButton.xaml
    /// </summary>
    public partial class SegmentedControlButton : RadioButton
    {
        #region Public Properties

        /// <summary>
        /// Defaults to Middle, so only end segments need it set.
        /// </summary>
        public static readonly DependencyProperty SegmentStyleProperty =
            DependencyProperty.Register("SegmentStyle",
            typeof(SegmentStyles),
            typeof(SegmentedControlButton),
            new PropertyMetadata(SegmentStyles.Middle));

        public SegmentStyles SegmentStyle
        {
            get
            {
                return (SegmentStyles)GetValue(SegmentStyleProperty);
            }

            set
            {
                SetValue(SegmentStyleProperty, value);
            }
        }

        #endregion // Public Properties

        public SegmentedControlButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The three positions a segment can take in its row.
        /// </summary>
        public enum SegmentStyles
        {
            First,
            Middle,
            Last,
        }
    }
}
