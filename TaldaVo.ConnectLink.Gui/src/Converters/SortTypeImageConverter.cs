using TaldaVo.ConnectLink.Common;
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Net.NetworkInformation;

namespace TaldaVo.ConnectLink.Gui.Converters
{
    [ValueConversion(typeof(BookmarkSortType), typeof(BitmapImage))]
    public class SortTypeImageConverter : IValueConverter
	{
		#region Public Methods

		/// <summary>
		/// Main converter code. converts the (BookmarkSortType) value to a BitmapImage object <see cref="Convert"/>
		/// </summary>
		/// <param name="value">The (BookmarkSortType) value to convert to BitmapImage.</param>
		/// <param name="targetType">The type to convert to. This is the standard Uri</param>
		/// <param name="parameter">The optional converter parameter to use (can <see langword="null"/>).</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>A valid BitmapImager object to be plugged into the source object's target property.</returns>
		public object Convert(object value, Type targetType,
			object parameter, System.Globalization.CultureInfo culture)
		{
	        BitmapImage imageSource = null;

            // Null gives no icon.
            if (value != null)
            {   
                // The unboxing cast needs a boxed BookmarkSortType or its underlying integer type.
                // Any other non-null type throws InvalidCastException.
                BookmarkSortType sortType = (BookmarkSortType)value;
                // Only DateAccessed shows the tape measure; every other sort type shows the clock.
                if (sortType == BookmarkSortType.DateAccessed)
                {
                    Uri typeUri = new Uri("pack://application:,,,/TaldaVo.ConnectLink.Gui;component/Images/tape_measure.png");
                    imageSource = new BitmapImage(typeUri);
                }
                else
                {
                    Uri typeUri = new Uri("pack://application:,,,/TaldaVo.ConnectLink.Gui;component/Images/clock.png");
                    imageSource = new BitmapImage(typeUri);
                }
            }

            return imageSource;
		}

        /// <summary>
        /// Not Implemented
        /// </summary>
        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
	        throw new NotImplementedException();
        }
        #endregion
    }
}
