using System;
using System.Globalization;
using System.Windows.Data;

namespace TaldaVo.ConnectLink.Gui.Converters
{
    /// <summary>
    /// True for a count of more than one (several items selected).
    /// </summary>
    public class CountToBoolConverter : IValueConverter
    {
        public static readonly CountToBoolConverter Instance = new CountToBoolConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && System.Convert.ToInt32(value, culture) > 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
