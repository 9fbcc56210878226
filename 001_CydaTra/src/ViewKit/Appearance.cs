using System;
using System.Windows.Media;
using Microsoft.Win32;

namespace ViewKit
{
    /// <summary>
    /// The light (Aqua) and dark (DarkAqua) looks of the interface.
    /// </summary>
    public enum VisualAppearance
    {
        Aqua,
        DarkAqua
    }

    /// <summary>
    /// Follows the Windows "apps use light theme" choice and tells when it changes.
    /// </summary>
    public sealed class Appearance
    {
        private const string PersonalizeKey = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";

        public static Appearance Shared { get; } = new Appearance();

        public event Action CurrentVisualAppearanceChanged;

        public VisualAppearance CurrentVisualAppearance { get; private set; }

        private Appearance()
        {
            CurrentVisualAppearance = SystemAppearance();
            SystemEvents.UserPreferenceChanged += UserPreferenceChanged;
        }

        private void UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            // The theme choice is reported under the General category.
            if (e.Category != UserPreferenceCategory.General)
            {
                return;
            }
            var appearance = SystemAppearance();
            if (appearance == CurrentVisualAppearance)
            {
                return;
            }
            CurrentVisualAppearance = appearance;
            CurrentVisualAppearanceChanged?.Invoke();
        }

        private static VisualAppearance SystemAppearance()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(PersonalizeKey))
            {
                // The value is missing before Windows 10 1809, which has only the light look.
                return key?.GetValue("AppsUseLightTheme") is int light && light == 0 ? VisualAppearance.DarkAqua : VisualAppearance.Aqua;
            }
        }
    }

    /// <summary>
    /// The kit's named colours, each with a light and a dark value.
    /// </summary>
    public static class Colors
    {
        public enum PredefinedColor
        {
            Red,
            Green,
            Blue,
            Label,
            SecondaryLabel,
            WindowBackground
        }

        private static readonly uint[,] Values =
        {
            // light, dark (ARGB)
            { 0xFFFF3B30, 0xFFFF453A },
            { 0xFF34C759, 0xFF30D158 },
            { 0xFF007AFF, 0xFF0A84FF },
            { 0xD9000000, 0xD9FFFFFF },
            { 0x80000000, 0x8CFFFFFF },
            { 0xFFECECEC, 0xFF323232 }
        };

        private static readonly Brush[,] Brushes = new Brush[Values.GetLength(0), 2];

        public static Brush Color(PredefinedColor color, VisualAppearance appearance)
        {
            int row = (int)color;
            int column = appearance == VisualAppearance.DarkAqua ? 1 : 0;
            lock (Brushes)
            {
                if (Brushes[row, column] == null)
                {
                    uint argb = Values[row, column];
                    var brush = new SolidColorBrush(System.Windows.Media.Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb));
                    brush.Freeze();
                    Brushes[row, column] = brush;
                }
                return Brushes[row, column];
            }
        }
    }
}
