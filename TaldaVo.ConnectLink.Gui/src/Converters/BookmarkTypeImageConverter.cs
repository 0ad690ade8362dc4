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
    /// This converter is used to convert the Bookmark type name into an image for display
    /// </summary>
    [ValueConversion(typeof(Bookmark), typeof(BitmapImage))]
    public class BookmarkTypeImageConverter : IValueConverter
	{
		#region Public Methods

		/// <summary>
		/// Main converter code. converts the bookmark type name to a BitmapImage object <see cref="Convert"/>
		/// </summary>
		/// <param name="value">The (string) bookmark type name to convert to BitmapImage.</param>
		/// <param name="targetType">The type to convert to. This is the standard Uri</param>
		/// <param name="parameter">The optional converter parameter to use (can <see langword="null"/>).</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>A valid BitmapImager object to be plugged into the source object's target property.</returns>
		public object Convert(object value, Type targetType,
			object parameter, System.Globalization.CultureInfo culture)
		{
            // A null, empty or non-string value returns null, so no icon is shown.
            BitmapImage imageSource = null;

            string bookmarkTypeString = value as string;
		    if (string.IsNullOrEmpty(bookmarkTypeString) == false)
		    {
                // Invariant upper-casing makes the match case-insensitive and independent of the
                // current culture, so "Video", "video" and "VIDEO" all hit the VIDEO case.
                bookmarkTypeString = bookmarkTypeString.ToUpperInvariant();
		        switch (bookmarkTypeString)
		        {
                    case "AUDIOIMAGE":
                        {
                            Uri typeUri = new Uri("pack://application:,,,/TaldaVo.ConnectLink.Gui;component/Images/bookmark_photo_talk.png");
                            imageSource = new BitmapImage(typeUri);
		                    break;
                        }
                    case "VIDEO":
                        {
                            Uri typeUri = new Uri("pack://application:,,,/TaldaVo.ConnectLink.Gui;component/Images/bookmark_video.png");
                            imageSource = new BitmapImage(typeUri);
                            break;
                        }
                    case "AUTOLOG":
                        {
                            Uri typeUri = new Uri("pack://application:,,,/TaldaVo.ConnectLink.Gui;component/Images/bookmark_autolog.png");
                            imageSource = new BitmapImage(typeUri);
                            break;
                        }   
                    // Any other non-empty name, including unknown types, gets the plain photo
                    // icon.
                    default:
                        {
                            Uri typeUri = new Uri("pack://application:,,,/TaldaVo.ConnectLink.Gui;component/Images/bookmark_photo.png");
                            imageSource = new BitmapImage(typeUri);
                            break;
                        }    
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
