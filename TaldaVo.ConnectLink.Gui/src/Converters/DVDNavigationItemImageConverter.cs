using System;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using TaldaVo.ConnectLink.Common.Video;

namespace TaldaVo.ConnectLink.Gui.Converters
{
    /// <summary>
    /// Converter that converts DVDNavigationItem (only - unless you update this code) into a usable bitmap object
    /// </summary>
    [ValueConversion(typeof(DVDNavigationItem), typeof(BitmapImage))]
    public class DVDNavigationItemImageConverter : IValueConverter
    {
        /// <summary>
        /// Returns null for anything that is not a DVDNavigationItem. An empty or missing image
        /// path gives the placeholder. Otherwise a 200-pixel decode is returned and cached on the
        /// item.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // don't bother returning a bitmapimage if we already have one cached
            BitmapSource imageSource = null;

            DVDNavigationItem navigationItem = value as DVDNavigationItem;
            if (navigationItem != null)
            {
                if ((string.IsNullOrEmpty(navigationItem.ImageFilePath) == false) && (File.Exists(navigationItem.ImageFilePath) == true))
                {
                    // Once cached, the source is reused and never refreshed here, even if the
                    // image file changes later.
                    if (navigationItem.ThumbImageFileSource == null)
                    {
                        BitmapImage imageSnapshotBitmap = new BitmapImage();
                        Uri fileUri = new Uri(navigationItem.ImageFilePath);
                        imageSnapshotBitmap.BeginInit();
                        // These are the same decode rules as bookmark thumbnails: 200 pixels wide,
                        // the file read fully and released, and WPF's URI cache bypassed. No thumb
                        // file is written for DVD items.
                        imageSnapshotBitmap.DecodePixelWidth = 200;
                        imageSnapshotBitmap.CacheOption = BitmapCacheOption.OnLoad;
                        imageSnapshotBitmap.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                        imageSnapshotBitmap.UriSource = fileUri;
                        imageSnapshotBitmap.EndInit();
                        imageSource = imageSnapshotBitmap;

                        // this saves memory by only loading the bookmark source until needed, then storing it once for future access until the bookmark is shutdown
                        // this is really for scrolling thru the items in the grid, as each item being displayed will load its needed source and unload it when scrolled off view
                        navigationItem.ThumbImageFileSource = imageSource;
                    }
                    else
                    {
                        // return the media image
                        imageSource = navigationItem.ThumbImageFileSource;
                    }
                }
                else
                {
                    // The placeholder is not cached, so the real image is picked up on a later
                    // conversion once the file exists.
                    Uri imageUncUri = new Uri("pack://application:,,,/TaldaVo.ConnectLink.Gui;component/Images/image_unavailable.jpg");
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
            throw new NotImplementedException();
        }
    }
}
