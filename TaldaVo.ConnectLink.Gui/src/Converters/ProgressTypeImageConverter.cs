using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Common.Locale;
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace TaldaVo.ConnectLink.Gui.Converters
{
    /// <summary>
    /// This converter is used to convert a BookmarkProgressType to an image or string depending on the parameter
    /// </summary>
    [ValueConversion(typeof(Bookmark), typeof(BitmapImage))]
    public class ProgressTypeImageConverter : IValueConverter
    {
        #region Constants

        /// <summary>
        /// These are absolute pack URIs, so the images must be compiled as resources into the
        /// TaldaVo.ConnectLink.Gui assembly.
        /// </summary>
        private const string PendingImage = "pack://application:,,,/TaldaVo.ConnectLink.Gui;component/Images/upload.png";
	    private const string YouTubePendingImage = "pack://application:,,,/TaldaVo.ConnectLink.Gui;component/Images/YouTube-icon-full_color.png";
	    private const string JobUploadPendingImage = "pack://application:,,,/TaldaVo.ConnectLink.Gui;component/Images/job_icon.png";

        #endregion

		#region Public Methods

		/// <summary>
		/// Main converter code. converts the (BookmarkProgressType) value to a BitmapImage object <see cref="Convert"/>
		/// </summary>
		/// <param name="value">The (BookmarkProgressType) value to convert to BitmapImage.</param>
		/// <param name="targetType">The type to convert to. This is the standard Uri</param>
		/// <param name="parameter">The optional converter parameter to use (can <see langword="null"/>).
        /// When not null, return the tooltip string instead of the image</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>A valid BitmapImager object to be plugged into the source object's target property.</returns>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
		    // For null or a non-enum value, image mode returns null and tooltip mode returns an
		    // empty string. The parameter decides the result type even on bad input.
		    if (!(value is BookmarkProgressType))
		    {
                return (parameter == null) ? null : string.Empty;
		    }

		    // Any non-null parameter selects tooltip mode; the parameter's actual value is never
		    // read.
		    switch ((BookmarkProgressType)value)
		    {
                case BookmarkProgressType.YouTube:
                    if (parameter == null)
                    {
                        return new BitmapImage(new Uri(YouTubePendingImage));
                    }
                    return LocaleSelector.GetValue("YouTubeUploadTooltip");
                case BookmarkProgressType.Connect:
                    if (parameter == null)
                    {
                        return new BitmapImage(new Uri(JobUploadPendingImage));
                    }
                    return LocaleSelector.GetValue("UploadingJob");
                // Server uploads share the job icon and the "UploadingJob" tooltip with job
                // uploads.
                case BookmarkProgressType.Dropbox:
                    if (parameter == null)
                    {
                        return new BitmapImage(new Uri(JobUploadPendingImage));
                    }
                    return LocaleSelector.GetValue("UploadingJob");
                case BookmarkProgressType.Generic:
                    if (parameter == null)
                    {
                        return new BitmapImage(new Uri(PendingImage));
                    }
                    return LocaleSelector.GetValue("UploadingGenericTooltip");
		    }

		    // Progress values with no case above get no icon and an empty tooltip.
		    return (parameter == null) ? null : string.Empty;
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
