using System;
using System.Globalization;
using System.Windows.Data;

namespace TorveZo.Hqx.Notifications.Converters
{
    public class IsBiggerThanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            var targetValue = System.Convert.ToDouble(parameter);
            // A parameter of "3" and a value of 5 give true, while equal values give false.
            // Binding back is refused.
            return System.Convert.ToDouble(value) > targetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
