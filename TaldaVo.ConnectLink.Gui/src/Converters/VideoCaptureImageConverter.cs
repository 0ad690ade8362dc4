/*
 * Picks a device icon for WPF bindings from a video capture device name: names that
 * VideoCaptureDevice.IsRigidVideoDevice accepts get the reel image, any other non-empty name gets
 * the camera image, and null or empty names give null.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using TaldaVo.ConnectLink.Common.Hardware;

namespace TaldaVo.ConnectLink.Gui.Converters
{
    public class VideoCaptureImageConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            BitmapSource imageSource = null;

            // A non-string value becomes null here and so also returns null.
            string name = value as string;
            if (string.IsNullOrEmpty(name) == false)
            {
                if (VideoCaptureDevice.IsRigidVideoDevice(name) == true)
                {
                    // Pack URIs resolve to image resources compiled into the
                    // TaldaVo.ConnectLink.Gui assembly.
                    Uri imageUncUri = new Uri("pack://application:,,,/TaldaVo.ConnectLink.Gui;component/Images/hardware_reel.png");
                    imageSource = new BitmapImage(imageUncUri);
                }
                else
                {
                    Uri imageUncUri = new Uri("pack://application:,,,/TaldaVo.ConnectLink.Gui;component/Images/video_camera.png");
                    imageSource = new BitmapImage(imageUncUri);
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
            // Only one-way bindings can use this converter; binding back to the source throws
            // here.
            throw new NotImplementedException();
        }
        #endregion
    }
}
