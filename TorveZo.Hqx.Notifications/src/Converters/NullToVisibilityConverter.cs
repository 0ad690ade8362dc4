/*
 * Maps a bound value to Visibility: null or an empty string collapse the control, and any other
 * value shows it.
 */
using System;
using System.Windows;

namespace TorveZo.Hqx.Notifications.Converters
{
    /// <summary>
    /// Converter for turning objects that are null or empty strings into Collapsed Controls 
    /// </summary>
    public class NullToVisibilityConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            if (value == null)
            {
                return Visibility.Collapsed;
            }
            // Only null or "" count as empty here, so a string holding just spaces, or a number
            // like 0, still gives Visible.
            if (value is string && string.IsNullOrEmpty((string) value))
            {
                return Visibility.Collapsed;
            }
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only: a Visibility cannot be turned back into the original object.
            throw new NotSupportedException();
        }


    }
}
