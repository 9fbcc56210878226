using System;
using System.Globalization;
using System.Windows.Data;

namespace ValueTransformers
{
    /// <summary>
    /// Shows a date as the short date and time of the culture, in local time.
    /// </summary>
    public class DateTimeToString : IValueConverter
    {
        public string Convert(DateTime date)
        {
            return Convert(date, CultureInfo.CurrentCulture);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is DateTime date ? Convert(date, culture ?? CultureInfo.CurrentCulture) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DateTime.Parse((string)value, culture ?? CultureInfo.CurrentCulture);
        }

        private static string Convert(DateTime date, CultureInfo culture)
        {
            return (date.Kind == DateTimeKind.Utc ? date.ToLocalTime() : date).ToString("g", culture);
        }
    }
}
