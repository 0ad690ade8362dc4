using TaldaVo.ConnectLink.Common.Jobs;
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Net.NetworkInformation;
using TaldaVo.ConnectLink.Common;

namespace TaldaVo.ConnectLink.Gui.Converters
{
    /// <summary>
    /// This converter is used to convert the bookmark note flag into an image for display
    /// </summary>
    [ValueConversion(typeof(Bookmark), typeof(BitmapImage))]
    public class NoteTypeImageConverter : IValueConverter
	{
		#region Public Methods

		/// <summary>
		/// Main converter code. converts the (bool) note flag to a BitmapImage object <see cref="Convert"/>
		/// </summary>
		/// <param name="value">The (bool) value to convert to BitmapImage.</param>
		/// <param name="targetType">The type to convert to. This is the standard Uri</param>
		/// <param name="parameter">The optional converter parameter to use (can <see langword="null"/>).</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>A valid BitmapImager object to be plugged into the source object's target property.</returns>
		public object Convert(object value, Type targetType,
			object parameter, System.Globalization.CultureInfo culture)
		{
            // Any value that is not a bool returns null, and that includes null itself.
            BitmapImage imageSource = null;

            if (value is bool)
            {
                // True picks the blue pencil; false picks the plain pencil.
                if ((bool)value)
                {
                    Uri noteUri = new Uri("pack://application:,,,/TaldaVo.ConnectLink.Gui;component/Images/bookmark_pencil_blue.png");
                    imageSource = new BitmapImage(noteUri);
                }
                else
                {
                    Uri noteUri = new Uri("pack://application:,,,/TaldaVo.ConnectLink.Gui;component/Images/bookmark_pencil.png");
                    imageSource = new BitmapImage(noteUri);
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
