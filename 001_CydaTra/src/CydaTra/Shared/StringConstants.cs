using System.Windows.Controls;

namespace CydaTra.Shared
{
    /// <summary>
    /// Names shared by the popover's views.
    /// </summary>
    public static class StringConstants
    {
    }

    /// <summary>
    /// Value transformers shared by the popover's views (XAML: {x:Static shared:VTConst.…}).
    /// </summary>
    public static class VTConst
    {
        public static readonly BooleanToVisibilityConverter BoolToVisibility = new BooleanToVisibilityConverter();
    }
}
