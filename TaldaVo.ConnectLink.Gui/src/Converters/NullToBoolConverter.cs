using System;
using System.Globalization;
using System.Windows.Data;

namespace TaldaVo.ConnectLink.Gui.Converters
{
    /// <summary>
    /// True for a value that is set: not null, and for text not empty.
    /// </summary>
    public class NullToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value as string;
            return text != null ? text.Length > 0 : value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
