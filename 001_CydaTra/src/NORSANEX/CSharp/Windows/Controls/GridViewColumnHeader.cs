/*
 * Extends the stock WPF grid view column header with two boolean dependency properties, IsActive
 * and ShowsMouseVisualFeedback, so that styles, triggers and bindings can read and set them on
 * each header; the class stores these values and adds no other behavior.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace NORSANEX.CSharp.Windows.Controls
{
    public class GridViewColumnHeader : System.Windows.Controls.GridViewColumnHeader
    {
        public bool IsActive
        {
            get
            {
                return (bool)GetValue(IsActiveProperty);
            }

            set
            {
                SetValue(IsActiveProperty, value);
            }
        }

        public bool ShowsMouseVisualFeedback
        {
            get
            {
                return (bool)GetValue(ShowsMouseVisualFeedbackProperty);
            }

            set
            {
                SetValue(ShowsMouseVisualFeedbackProperty, value);
            }
        }

        /// <summary>
        /// Registered with this subclass as owner, so only headers of this type carry it; it starts
        /// false until a style or caller sets it.
        /// </summary>
        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register("IsActive",
            typeof(bool),
            typeof(GridViewColumnHeader),
            new PropertyMetadata(false));

        /// <summary>
        /// Defaults to true, so headers keep their mouse feedback unless it is turned off.
        /// </summary>
        public static readonly DependencyProperty ShowsMouseVisualFeedbackProperty =
            DependencyProperty.Register("ShowsMouseVisualFeedback",
            typeof(bool),
            typeof(GridViewColumnHeader),
            new PropertyMetadata(true));
    }
}
