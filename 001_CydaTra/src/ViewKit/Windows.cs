using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Effects;

namespace ViewKit
{
    /// <summary>
    /// A window whose title bar, and its background unless the window sets its own, follow the
    /// system appearance.
    /// </summary>
    public class Window : System.Windows.Window
    {
        private const int DwmUseImmersiveDarkMode = 20;
        private const int DwmWindowCornerPreference = 33;

        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr window, int attribute, ref int value, int size);

        private bool PaintsBackground;

        public Window()
        {
            Closed += (sender, e) => ViewKit.Appearance.Shared.CurrentVisualAppearanceChanged -= AppearanceChanged;
        }

        /// <summary>
        /// Corner style asked of the window manager (Windows 11): 0 default, 1 square, 2 round.
        /// </summary>
        protected virtual int CornerPreference => 0;

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            PaintsBackground = ReadLocalValue(BackgroundProperty) == DependencyProperty.UnsetValue;
            SetWindowAttribute(DwmWindowCornerPreference, CornerPreference);
            ViewKit.Appearance.Shared.CurrentVisualAppearanceChanged += AppearanceChanged;
            ApplyAppearance();
        }

        private void AppearanceChanged()
        {
            Dispatcher.BeginInvoke(new Action(ApplyAppearance));
        }

        private void ApplyAppearance()
        {
            var appearance = ViewKit.Appearance.Shared.CurrentVisualAppearance;
            SetWindowAttribute(DwmUseImmersiveDarkMode, appearance == VisualAppearance.DarkAqua ? 1 : 0);
            if (PaintsBackground)
            {
                SetCurrentValue(BackgroundProperty, Colors.Color(Colors.PredefinedColor.WindowBackground, appearance));
                SetCurrentValue(ForegroundProperty, Colors.Color(Colors.PredefinedColor.Label, appearance));
            }
        }

        private void SetWindowAttribute(int attribute, int value)
        {
            // Older systems do not know the attribute and leave the window as it is.
            DwmSetWindowAttribute(new WindowInteropHelper(this).Handle, attribute, ref value, sizeof(int));
        }
    }

    /// <summary>
    /// A resizable window with square corners.
    /// </summary>
    public class SquareWindow : Window
    {
        public SquareWindow()
        {
            ResizeMode = ResizeMode.CanResizeWithGrip;
        }

        protected override int CornerPreference => 1;
    }

    /// <summary>
    /// A small fixed-size window with rounded corners, moved by dragging anywhere.
    /// </summary>
    public class RoundedWindow : Window
    {
        public RoundedWindow()
        {
            ResizeMode = ResizeMode.NoResize;
            WindowStyle = WindowStyle.ToolWindow;
            SizeToContent = SizeToContent.WidthAndHeight;
        }

        protected override int CornerPreference => 2;

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (!e.Handled && e.ButtonState == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
    }

    /// <summary>
    /// A border casting a soft shadow below it, unless shadows are turned off for the program
    /// (Disable, read when the border is made).
    /// </summary>
    public class ShadowAdornedBorder : Border
    {
        public static bool Disable { get; set; }

        public ShadowAdornedBorder()
        {
            if (!Disable)
            {
                Effect = new DropShadowEffect { BlurRadius = 4, ShadowDepth = 1, Direction = 270, Opacity = 0.3 };
            }
        }
    }
}
