using System;
using System.Globalization;
using System.Windows.Data;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Jobs;

namespace TaldaVo.ConnectLink.Gui.Converters
{
    /// <summary>
    /// The distance unit shown beside a bookmark's distances ("ft", "m", ...). Mixed precision in
    /// feet carries its own marks (7' 3"), so it gets no unit; anything but a bookmark gets none.
    /// </summary>
    public class BookmarkUnitsDisplayStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var bookmark = value as Bookmark;
            if (bookmark == null)
                return string.Empty;
            if (bookmark.DistanceDisplayPrecision == DecimalPointPrecision.Mixed
                && bookmark.DistanceDisplayUnits == DistanceDisplayUnits.Feet)
                return string.Empty;
            return Utilities.GetUnitsString(bookmark.DistanceDisplayUnits, true).Trim();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
