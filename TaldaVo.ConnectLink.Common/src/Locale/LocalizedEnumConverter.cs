using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Data;

namespace TaldaVo.ConnectLink.Common.Locale
{
    /// <summary>
    /// WPF binding converter that shows an enum value as its localized string; one-way only.
    /// </summary>
    public class LocalizedEnumConverter : IValueConverter
    {
        /// <summary>
        /// Shared instance so bindings can reference it statically instead of creating one per use.
        /// </summary>
        public static LocalizedEnumConverter Instance = new LocalizedEnumConverter();

        /// <summary>
        /// Converts a value. 
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or blank input shows the literal text "null" rather than an empty cell.
            if (value == null || string.IsNullOrEmpty(value.ToString()))
            {
                Trace.WriteLine("Trying to convert a null value");
                return "null";
            }

            // A non-enum value makes the cast throw; the catch falls back to the value's own
            // ToString.
            try
            {
                var enumValue = (Enum)value;
                return enumValue.ToString(true);
            }
            catch (Exception e)
            {
                Trace.WriteLine("LocalizedEnumConverter: Failed to convert enum. " + e.Message);
            }
            return value.ToString();
        }

        /// <summary>
        /// Converting back is not supported.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// Never returns.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
