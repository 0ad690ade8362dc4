using TaldaVo.Common;
using TaldaVo.ConnectLink.Common.Jobs;
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Net.NetworkInformation;
using TaldaVo.ConnectLink.Common;
using System.Globalization;
using System.IO;

namespace TaldaVo.ConnectLink.Gui.Converters
{
    /// <summary>
    /// This converter is used bring any system bitmap image file wrapped in a list of BookmarkMedia objects (Bookmark class) into WPF listbox rowitems
    /// </summary>
    [ValueConversion(typeof(Bookmark), typeof(BitmapImage))]
    public class BookmarkImageConverter : IValueConverter
	{
		#region Public Methods

		/// <summary>
		/// Main converter code. converts the (Bookmark) object to a BitmapImage object <see cref="Convert"/>
		/// </summary>
		/// <param name="value">The (Bookmark) value to convert to BitmapImage.</param>
		/// <param name="targetType">The type to convert to. This is the standard Uri</param>
		/// <param name="parameter">The optional converter parameter to use (can <see langword="null"/>).</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>A valid BitmapImager object to be plugged into the source object's target property.</returns>
		public object Convert(object value, Type targetType,
			object parameter, System.Globalization.CultureInfo culture)
		{
			// value is Photo media and should never be null if this instance is a Bookmark
			Bookmark photoBookmark = value as Bookmark;
			// sanity check
			if (photoBookmark == null)
			{
				// A null or non-Bookmark value yields null, so the bound image shows nothing
				// instead of a placeholder.
				return null;
			}

			// don't bother returning a bitmapimage if we already have one cached
			BitmapSource imageSource;
            // The thumbnail is only used while the full image file still exists. If the full image
            // is missing, the bookmark gets the map or placeholder icon even when a thumb file is
            // on disk.
            if ((string.IsNullOrEmpty(photoBookmark.ImageFilePath) == false) && (File.Exists(photoBookmark.ImageFilePath) == true))
            {
				// load the media item image file as unlocked BitmapImage so it leaves no locks after the BitmapSource has been created
				BitmapImage imageSnapshotBitmap = new BitmapImage();

				// if we haven't cached the system thumb image, recreate it
				if (photoBookmark.ThumbImageFileSource == null)
				{
                    // The thumbnail file is missing, so it is rebuilt from the full image and
                    // written next to it.
                    if (File.Exists(photoBookmark.ThumbImageFilePath) == false)
                    {
                        // step 1, create a bitmap to satisfy the thumb image bitmap if the thumb image doesn't exist for some reason in the expected location
                        FileStream imageSnapshotFileStream = null;

                        try
                        {
                            Uri fileUri = new Uri(photoBookmark.ImageFilePath);
                            imageSnapshotBitmap.BeginInit();
                            // This decodes at 200 pixels wide and scales the height to keep the
                            // aspect ratio, so a 4000x3000 photo becomes 200x150 in memory.
                            imageSnapshotBitmap.DecodePixelWidth = 200;
                            // OnLoad reads the whole file during EndInit and then releases it, so
                            // the image file is not held open. IgnoreImageCache makes WPF reread a
                            // rewritten file at the same URI instead of reusing its cached copy.
                            imageSnapshotBitmap.CacheOption = BitmapCacheOption.OnLoad;
                            imageSnapshotBitmap.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                            imageSnapshotBitmap.UriSource = fileUri;
                            imageSnapshotBitmap.EndInit();

                            // The thumbnail is always re-encoded as JPEG from the 200-pixel
                            // decode, whatever the source format.
                            JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                            encoder.Frames.Add(BitmapFrame.Create(imageSnapshotBitmap));

                            string baseFolderName = Path.GetDirectoryName(photoBookmark.ImageFilePath);
                            string jpgFileName = Path.GetFileName(photoBookmark.ImageFilePath);

                            // GetDirectoryName returns null for a root path. In that case no thumb
                            // file is written, but the decoded bitmap is still returned and
                            // cached.
                            if (baseFolderName != null)
                            {
                                // For C:\Jobs\A\img1.jpg this gives C:\Jobs\A\thumb-img1.jpg.
                                // FileMode.Create overwrites any file already at that path.
                                string imageFilePath = Path.Combine(baseFolderName, "thumb-" + jpgFileName);
                                imageSnapshotFileStream = new FileStream(imageFilePath, FileMode.Create);
                                encoder.Save(imageSnapshotFileStream);

                                // Only the file name is recorded, not the folder.
                                photoBookmark.RelativeThumbImageFilePath = Path.GetFileName(imageFilePath);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure while decoding, encoding or writing is logged and
                            // answered with the placeholder. Nothing is cached, so the next
                            // conversion tries again.
                            ClassLogger logger = new ClassLogger(LoggingLibrary.ConnectLink, "BookmarkImageConverter");
                            logger.CreateLogEntry(ex, "Convert", "Error saving thumbnail image for image " + photoBookmark.ImageFilePath, string.Empty);

                            Uri imageUncUri = new Uri("pack://application:,,,/TaldaVo.ConnectLink.Gui;component/Images/image_unavailable.jpg");
                            
                            if (imageSnapshotFileStream != null)
                            {
                                imageSnapshotFileStream.Close();
                            }
                            return new BitmapImage(imageUncUri);
                        }
                        finally
                        {
                            if (imageSnapshotFileStream != null)
                            {
                                imageSnapshotFileStream.Close();
                            }
                        }

                        // This point is reached only on success. The caller gets the in-memory
                        // decode, not the file that was just written.
                        imageSource = imageSnapshotBitmap;

                        // this saves memory by only loading the bookmark source until needed, then storing it once for future access until the bookmark is shutdown
                        // this is really for scrolling thru the items in the grid, as each item being displayed will load its needed source and unload it when scrolled off view
                        photoBookmark.ThumbImageFileSource = imageSource;
                    }
                    else
                    {
                        // An existing thumb is decoded with the same 200-pixel, no-lock, no-cache
                        // options as a freshly built one.
                        Uri fileUri = new Uri(photoBookmark.ThumbImageFilePath);
                        imageSnapshotBitmap.BeginInit();
                        imageSnapshotBitmap.DecodePixelWidth = 200;
                        imageSnapshotBitmap.CacheOption = BitmapCacheOption.OnLoad;
                        imageSnapshotBitmap.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                        imageSnapshotBitmap.UriSource = fileUri;
                        imageSnapshotBitmap.EndInit();
                        imageSource = imageSnapshotBitmap; 
                        
                        // this saves memory by only loading the bookmark source until needed, then storing it once for future access until the bookmark is shutdown
                        // this is really for scrolling thru the items in the grid, as each item being displayed will load its needed source and unload it when scrolled off view
                        photoBookmark.ThumbImageFileSource = imageSource;
                    }
				}
				else
				{
                    // return the media image
                    imageSource = photoBookmark.ThumbImageFileSource;
				}
			}
            // is the bookmark has a map image associated?
            else if (photoBookmark.IsMapBookmark)
            {
                // A map bookmark with no image file shows the map marker instead of the
                // placeholder.
                Uri imageUncUri = new Uri("pack://application:,,,/TaldaVo.ConnectLink.Gui;component/Images/map_pos.png");
                imageSource = new BitmapImage(imageUncUri);
            }
            // no media image, so show placeholder as replacement
            else
            {
                Uri imageUncUri = new Uri("pack://application:,,,/TaldaVo.ConnectLink.Gui;component/Images/image_unavailable.jpg");
                imageSource = new BitmapImage(imageUncUri);
            }
          
			// return the bitmap
			return imageSource;
		}

        /// <summary>
        /// Not Implemented
        /// </summary>
        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
	        throw new NotImplementedException();
        }
        #endregion
    }
}
