using System;
using System.Linq;
using System.Globalization;
using System.Windows.Data;
using TaldaVo.ConnectLink.MediaPlayer.Players;

namespace TaldaVo.ConnectLink.MediaPlayer.Controls
{
    /// <summary>
    /// Multi-value converter for bindings that supply the position format first and the media time
    /// second.
    /// </summary>
    public class MediaTimeDisplayConverter : IMultiValueConverter
    {
        #region Methods
        /// <summary>
        /// Converts a value from the Media time into a formatted
        /// string based on the current MediaPositionFormat.
        /// </summary>
        /// <param name="values">The values produced by the binding sources.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value.</returns>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // "0" is shown whenever either value is missing or has the wrong type, for example
            // while bindings are still unset. An array shorter than two entries throws
            // IndexOutOfRangeException at values[1].
            string displayTimeString = "0";
            // The time must be a boxed long: a boxed int fails this test and displays "0".
            if(values[0] is MediaPositionFormat && values[1] is long)
            {
                var format = (MediaPositionFormat)values[0];
                var value = (long)values[1];
                displayTimeString = MediaUtilities.GetMediaPositionString(value, format);
            }
            return displayTimeString;
        }

        /// <summary>
        /// Converting back is not supported.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetTypes">The types of the binding target properties.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>Never returns.</returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // One-way only; two-way bindings using this converter throw.
            throw new NotSupportedException();
        }
        #endregion
    }
}
