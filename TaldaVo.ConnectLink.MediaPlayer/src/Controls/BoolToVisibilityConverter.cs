using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace TaldaVo.ConnectLink.MediaPlayer.Controls
{
    /// <summary>
    /// This converter is used to determine what Visibility value should be used.
    /// The default behavior is for True values to result in Visible.  But the parameter
    /// can be passed as False to reverse that behavior.
    /// </summary>
    public class BoolToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Return Visible (default) or Collapsed
        /// </summary>
        /// <param name="value">Bool</param>
        /// <param name="targetType">Unused</param>
        /// <param name="parameter">Bool indicating the value to return</param>
        /// <param name="culture">Unused</param>
        /// <returns>Visibility</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Default true means True maps to Visible when the parameter is null or neither a
            // string nor a bool.
            bool invert = true;

            if (parameter is string)
            {
                // A string that fails to parse sets invert to false, which reverses the mapping
                // just as "False" does.
                bool.TryParse(parameter as string, out invert);
            }
            else if (parameter is bool)
            {
                invert = (bool)parameter;
            }

            // The value must be a boxed bool; null or any other type throws on this cast.
            bool booleanValue = !(bool)value;
            return (booleanValue == invert) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Always throws a NotSupportedException
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
