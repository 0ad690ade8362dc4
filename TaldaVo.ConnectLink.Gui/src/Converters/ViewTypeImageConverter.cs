using TaldaVo.ConnectLink.Common;
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Net.NetworkInformation;

namespace TaldaVo.ConnectLink.Gui.Converters
{
    [ValueConversion(typeof(BookmarkSortType), typeof(BitmapImage))]
    public class ViewTypeImageConverter : IValueConverter
	{
		#region Public Methods

		/// <summary>
		/// Main converter code. converts the view type value to 1 of 3 images based on the value parameter
		/// </summary>
		/// <param name="value">The (ViewType) value to convert to BitmapImage.</param>
		/// <param name="targetType">The type to convert to. This is the standard Uri</param>
		/// <param name="parameter">The optional converter parameter to use (can <see langword="null"/>).</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>A valid BitmapImager object to be plugged into the source object's target property.</returns>
		public object Convert(object value, Type targetType,
			object parameter, System.Globalization.CultureInfo culture)
		{
            // A value that is not a ViewType falls back to default(ViewType), the enum's zero
            // value, and gets whichever image that member maps to below.
            ViewType viewType = value is ViewType ? (ViewType)value : default(ViewType);
		    switch (viewType)
		    {
                case ViewType.Medium:
		    	    {
                        Uri typeUri = new Uri("pack://application:,,,/TaldaVo.ConnectLink.Gui;component/Images/view_medium.png");
                        return new BitmapImage(typeUri);
		    	    }
                case ViewType.Small:
                    {
                        Uri typeUri = new Uri("pack://application:,,,/TaldaVo.ConnectLink.Gui;component/Images/view_small.png");
                        return new BitmapImage(typeUri);
                    }
                // Large, and every ViewType not listed above, shows the large-view icon.
                default:
                    {
                        Uri typeUri = new Uri("pack://application:,,,/TaldaVo.ConnectLink.Gui;component/Images/view_large.png");
                        return new BitmapImage(typeUri);
                    } 
		    }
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
