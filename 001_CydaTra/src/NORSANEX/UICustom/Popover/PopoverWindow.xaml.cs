/*
 * Places a popover window beside a target element with an arrow that points at it.
 * ShowRelativeToElement stores the element, hooks key presses and the movement of the element's
 * window, tries to position the popover and shows it; _UpdatePosition runs again once on Loaded
 * and on each move of that window. Positioning first flips the arrow to another side when the
 * popover would cross a screen edge, then sets Top and Left from the chosen arrow's offset inside
 * the popover. A key press from any inner element closes the window, and _Window_OnDeactivated
 * closes it when CloseOnDeactivate is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ViewKit;

namespace NORSANEX.UICustom.Popover
{
    /// <summary>
    /// Base for popover content that needs notice before a close from deactivation; the default
    /// PopoverWillClose does nothing.
    /// </summary>
    public abstract class PopoverWindowContent : UserControl
    {
        public virtual void PopoverWillClose()
        {

        }
    }

    public partial class PopoverWindow : ViewKit.Window
    {
        #region Dependency Properties
        public static readonly DependencyProperty PopoverContentProperty = DependencyProperty.Register("PopoverContent", 
            typeof(UserControl), 
            typeof(PopoverWindow),
            new PropertyMetadata(null));

        public static readonly DependencyProperty VerticalArrowStyleProperty = DependencyProperty.Register("VerticalArrowStyle", 
            typeof(VerticalArrowPosition),
            typeof(PopoverWindow),
            new FrameworkPropertyMetadata(VerticalArrowPosition.Top));

        public static readonly DependencyProperty HorizontalArrowStyleProperty = DependencyProperty.Register("HorizontalArrowStyle", 
            typeof(HorizontalArrowPosition),
            typeof(PopoverWindow),
            new FrameworkPropertyMetadata(HorizontalArrowPosition.Center));

        public static readonly DependencyProperty CloseOnDeactivateProperty = DependencyProperty.Register("CloseOnDeactivate", 
            typeof(bool),
            typeof(PopoverWindow),
            new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Rounded corners default to a radius of 10 on every corner.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius",
            typeof(CornerRadius),
            typeof(PopoverWindow),
            new FrameworkPropertyMetadata(new CornerRadius(10)));
        #endregion

        public enum VerticalArrowPosition
        {
            /// <summary>
            /// TempDeviceInfo is a third vertical mode that edge flipping never changes and that
            /// has its own Top and Left formulas.
            /// </summary>
            Top, Bottom, TempDeviceInfo
        }

        public enum HorizontalArrowPosition
        {
            Left, Center, Right
        }

        #region Protected Properties

        /// <summary>
        /// Element the popover points at; while it is null _UpdatePosition does nothing.
        /// </summary>
        protected FrameworkElement _RelativeElement;

        #endregion // Protected Properties

        public PopoverWindow()
        {
            // Hooked before InitializeComponent; _OnLoaded unhooks itself after one positioning
            // pass.
            Loaded += _OnLoaded;

            InitializeComponent();
        }

        /// <summary>
        /// Must be called before Show. The element's window LocationChanged handler is attached
        /// here, so the popover follows when that window moves, and detached when it closes.
        /// </summary>
        public void ShowRelativeToElement(FrameworkElement element)
        {
            _RelativeElement = element;

            PreviewKeyDown += _PopoverWindow_PreviewKeyDown;

            if (element != null)
            {
                var parentWindow = element.Window();

                if (parentWindow != null)
                {
                    parentWindow.LocationChanged += _OnParentWindowLocationChanged;
                    // The lambda captures parentWindow so the handler comes off the same window
                    // when the popover closes.
                    Closed += (sender, e) => parentWindow.LocationChanged -= _OnParentWindowLocationChanged;
                }
            }

            // If the window is not loaded yet this returns at once, and _OnLoaded does the
            // placement once ActualWidth and ActualHeight are known.
            _UpdatePosition();

            Show();
        }

        protected void _UpdatePosition()
        {
            // ActualWidth and ActualHeight are used below and are not meaningful before load.
            if (!IsLoaded)
            {
                return;
            }

            if (_RelativeElement == null)
            {
                return;
            }

            var win = _RelativeElement.Window();
            if (win == null) { return; }

            var screen = win.Screen();
            if (screen == null) { return; }

            // The element's top-left comes back in device pixels and is converted with the owner
            // window's transform into device-independent units, the units Top and Left use.
            var relativeElementTopLeft = _RelativeElement.PointToScreen(new Point(0, 0));
            relativeElementTopLeft = PresentationSource.FromVisual(_RelativeElement.Window()).CompositionTarget.TransformFromDevice.Transform(relativeElementTopLeft);

            if (VerticalArrowStyle != VerticalArrowPosition.TempDeviceInfo)
            {
                if (VerticalArrowStyle == VerticalArrowPosition.Top)
                {
                    // Example: element at Y 700 and 30 high, popover 300 high, screen bottom 1000;
                    // 700 + 30 + 300 = 1030 reaches the bottom, so the arrow moves to the bottom
                    // and the popover goes above the element.
                    if (relativeElementTopLeft.Y + _RelativeElement.ActualHeight + ActualHeight >= screen.Bounds.Bottom)
                    {
                        VerticalArrowStyle = VerticalArrowPosition.Bottom;
                    }
                }
                else
                {
                    // A bottom arrow flips back to top when the popover would reach above the
                    // screen's top edge.
                    if (relativeElementTopLeft.Y - ActualHeight <= screen.Bounds.Top)
                    {
                        VerticalArrowStyle = VerticalArrowPosition.Top;
                    }
                }
            }

            // Horizontal tests use the element's center; a Left arrow flips to Right when the
            // popover's full width past that center would reach the right edge.
            if (HorizontalArrowStyle == HorizontalArrowPosition.Left)
            {
                if (relativeElementTopLeft.X + _RelativeElement.ActualWidth / 2 + ActualWidth >= screen.Bounds.Right)
                {
                    HorizontalArrowStyle = HorizontalArrowPosition.Right;
                }
            }
            else if (HorizontalArrowStyle == HorizontalArrowPosition.Center)
            {
                // Center checks the right edge first and the left edge second, so when the popover
                // is too wide for both sides it ends up as Left.
                if (relativeElementTopLeft.X + _RelativeElement.ActualWidth / 2 + ActualWidth / 2 >= screen.Bounds.Right)
                {
                    HorizontalArrowStyle = HorizontalArrowPosition.Right;
                }

                if (relativeElementTopLeft.X + _RelativeElement.ActualWidth / 2 - ActualWidth / 2 <= screen.Bounds.Left)
                {
                    HorizontalArrowStyle = HorizontalArrowPosition.Left;
                }
            }
            else if (HorizontalArrowStyle == HorizontalArrowPosition.Right)
            {
                if (relativeElementTopLeft.X + _RelativeElement.ActualWidth / 2 - ActualWidth <= screen.Bounds.Left)
                {
                    HorizontalArrowStyle = HorizontalArrowPosition.Left;
                }
            }

            // Forces a layout pass so the arrow offsets read below reflect any arrow style changed
            // above.
            UpdateLayout();

            FrameworkElement arrow;
            Point relativeElementArrowTopLeft;

            if (VerticalArrowStyle == VerticalArrowPosition.Top)
            {
                arrow = _TopArrow;
                relativeElementArrowTopLeft = arrow.TranslatePoint(new Point(0, 0), this);

                // The top arrow's top edge lands 10 units below the element's bottom, so the
                // popover hangs under the element.
                Top = relativeElementTopLeft.Y + _RelativeElement.ActualHeight - relativeElementArrowTopLeft.Y + 10;
            }
            else if(VerticalArrowStyle == VerticalArrowPosition.TempDeviceInfo)
            {
                arrow = _BottomArrow;
                relativeElementArrowTopLeft = arrow.TranslatePoint(new Point(0, 0), this);
                // Simplifies to element top plus half the popover height minus the arrow's bottom
                // offset and 2.5, so the arrow's bottom edge ends half the popover height below
                // the element's top, less 2.5.
                Top = relativeElementTopLeft.Y - ActualHeight / 2 + (ActualHeight - (relativeElementArrowTopLeft.Y + arrow.ActualHeight)) - 2.5;
            }
            else
            {
                arrow = _BottomArrow;
                relativeElementArrowTopLeft = arrow.TranslatePoint(new Point(0, 0), this);
                // Simplifies to element top minus the arrow's bottom offset minus 10, so the
                // bottom arrow's lower edge sits 10 units above the element.
                Top = relativeElementTopLeft.Y - ActualHeight + (ActualHeight - (relativeElementArrowTopLeft.Y + arrow.ActualHeight)) - 10;
            }

            // The arrow's desired width minus its margins, so the formulas below work from the
            // drawn arrow rather than its margin box.
            var arrowWidth = arrow.DesiredSize.Width - (arrow.Margin.Left + arrow.Margin.Right);

            if (VerticalArrowStyle == VerticalArrowPosition.TempDeviceInfo)
            {
                Left = (relativeElementTopLeft.X + _RelativeElement.ActualWidth / 2) - (ActualWidth - relativeElementArrowTopLeft.X - arrowWidth / 2) - 60; // 60 is a magic number to make space between the arrow and the tray icon
            }
            else if (HorizontalArrowStyle == HorizontalArrowPosition.Left)
            {
                // Puts the left arrow's center over the element's center: the popover's left edge
                // is the element center minus the arrow's x offset and half its width.
                Left = (relativeElementTopLeft.X + _RelativeElement.ActualWidth / 2) - (relativeElementArrowTopLeft.X + arrowWidth / 2);
            }
            else if (HorizontalArrowStyle == HorizontalArrowPosition.Center)
            {
                // Centers the popover itself on the element's center, regardless of where the
                // arrow sits.
                Left = (relativeElementTopLeft.X + _RelativeElement.ActualWidth / 2 - ActualWidth / 2);
            }
            else if (HorizontalArrowStyle == HorizontalArrowPosition.Right)
            {
                Left = (relativeElementTopLeft.X + _RelativeElement.ActualWidth / 2) - (ActualWidth - relativeElementArrowTopLeft.X - arrowWidth / 2);
            }
        }

        protected void _OnLoaded(object sender, RoutedEventArgs e)
        {
            _UpdatePosition();
            // Removed after the first pass so any later Loaded event does not reposition the
            // popover.
            Loaded -= _OnLoaded;
        }

        private void _PopoverWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keys whose original source is the window itself are ignored; any other key closes it
            // after the deactivation handler is detached, so this close does not go through
            // _Window_OnDeactivated or PopoverWillClose.
            if (e.OriginalSource == this) { return; }

            Deactivated -= _Window_OnDeactivated;
            Close();
        }

        #region PopoverAttached Properties
        public UserControl PopoverContent
        {
            get
            {
                return (UserControl)GetValue(PopoverContentProperty);
            }

            set
            {
                SetValue(PopoverContentProperty, value);
            }
        }

        public VerticalArrowPosition VerticalArrowStyle
        {
            get
            {
                return (VerticalArrowPosition)GetValue(VerticalArrowStyleProperty);
            }

            set
            {
                SetValue(VerticalArrowStyleProperty, value);
            }
        }

        public HorizontalArrowPosition HorizontalArrowStyle
        {
            get
            {
                return (HorizontalArrowPosition)GetValue(HorizontalArrowStyleProperty);
            }

            set
            {
                SetValue(HorizontalArrowStyleProperty, value);
            }
        }

        public bool CloseOnDeactivate
        {
            get
            {
                return (bool)GetValue(CloseOnDeactivateProperty);
            }

            set
            {
                SetValue(CloseOnDeactivateProperty, value);
            }
        }
        #endregion // Popover Attached Properties

        public CornerRadius CornerRadius
        {
            get
            {
                return (CornerRadius)GetValue(CornerRadiusProperty);
            }

            set
            {
                SetValue(CornerRadiusProperty, value);
            }
        }

        private void _Window_OnDeactivated(object sender, EventArgs e)
        {
            if (CloseOnDeactivate)
            {
                // Only content derived from PopoverWindowContent gets PopoverWillClose, and it
                // runs before Close.
                if (PopoverContent is PopoverWindowContent)
                {
                    ((PopoverWindowContent)PopoverContent).PopoverWillClose();
                }

                // Any exception Close throws is caught and dropped.
                try
                {
                    Close();
                }
                catch { }
            }
        }

        private void _OnParentWindowLocationChanged(object sender, EventArgs e)
        {
            // Each move of the element's window recomputes the position, which may flip arrow
            // sides again.
            _UpdatePosition();
        }
    }
}
